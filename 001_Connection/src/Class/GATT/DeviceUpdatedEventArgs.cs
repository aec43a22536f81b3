/*
 * Converts the watcher's device-updated event, wrapping its device in a WatcherDevice.
 */
namespace Connection.Class.GATT
{
    public class DeviceUpdatedEventArgs
    {
        public DeviceUpdatedEventArgs(Bluetooth.GATT.Events.DeviceUpdatedEventArgs e)
        {
            Device = new WatcherDevice(e.Device);
        }

        public WatcherDevice Device { get; set; }
    }
}

/*
 * Converts the watcher's device-removed event, wrapping its device in a WatcherDevice.
 */
namespace Connection.Class.GATT
{
    public class DeviceRemovedEventArgs
    {
        public DeviceRemovedEventArgs(Bluetooth.GATT.Events.DeviceRemovedEventArgs e)
        {
            Device = new WatcherDevice(e.Device);
        }

        public WatcherDevice Device { get; set; }
    }
}

/*
 * Converts the watcher's device-added event into this library's type by building a WatcherDevice
 * from the library device.
 */
namespace Connection.Class.GATT
{
    public class DeviceAddedEventArgs
    {
        public DeviceAddedEventArgs()
        {
        }

        public DeviceAddedEventArgs(Bluetooth.GATT.Events.DeviceAddedEventArgs e)
        {
            Device = new WatcherDevice(e.Device);
        }

        public WatcherDevice Device { get; set; }
    }
}

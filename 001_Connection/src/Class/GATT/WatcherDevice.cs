namespace Connection.Class.GATT
{
    /// <summary>
    /// Copy of the library's watcher device so callers need no reference to Bluetooth.GATT.Schema.
    /// </summary>
    public class WatcherDevice
    {
        public WatcherDevice(Bluetooth.GATT.Schema.WatcherDevice device)
        {
            Id = device.Id;
            Name = device.Name;
        }

        public string Id { get; set; }
        public string Name { get; set; }
    }
}

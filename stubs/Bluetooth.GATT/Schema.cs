// Stand-in for the Bluetooth.GATT library's schema and event types (Windows-only, on no
// registry): the members that Connection reads.
namespace Bluetooth.GATT.Schema
{
    public enum DeviceSelector
    {
        ExcludeAssociationEndpointsWithProtocol
    }

    public class WatcherDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ConnectionResult
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public bool IsConnected { get; set; }
        public bool? IsPaired { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class PairResult
    {
        public string Status { get; set; }
    }
}

namespace Bluetooth.GATT.Events
{
    using Bluetooth.GATT.Schema;

    public class ConnectionStatusChangedEventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class DeviceAddedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }

    public class DeviceRemovedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }

    public class DeviceUpdatedEventArgs
    {
        public WatcherDevice Device { get; set; }
    }
}

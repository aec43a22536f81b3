/*
 * Keeps one shared BLE device watcher for the whole process and passes its events on to this
 * library's callers. InitScan has to run before StartScan. Each call to InitScan detaches its
 * handlers from the previous watcher, disposes that watcher, and then builds and wires a new one.
 * The public static events belong to the class rather than to a watcher, so subscribers stay
 * attached across re-initialisation. Device events are re-wrapped in this library's
 * WatcherDevice-based argument types, while signal-strength and enumeration events pass through
 * unchanged.
 */
using Bluetooth.GATT;
using Bluetooth.GATT.Schema;
using Connection.Class.GATT;
using System;

namespace Connection
{
    public class BLE_Scanner
    {
        #region Properties
        /// <summary>
        /// The single watcher shared by every caller. It stays null until the first InitScan, and
        /// Connection.Dispose stops it through StopScan.
        /// </summary>
        internal static BLEDeviceWatcher BLEDeviceWatcher { get; set; }
        #endregion

        #region EventHandlers
        public static event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public static event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        /// <summary>
        /// Payload is the watcher's signal-strength map keyed by ulong, forwarded without change.
        /// </summary>
        public static event EventHandler<System.Collections.Generic.Dictionary<ulong, int>> SignalStrengthUpdated;
        public static event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;
        public static event EventHandler<object> DeviceEnumerationCompleted;
        public static event EventHandler<object> DeviceEnumerationStopped;
        #endregion

        #region Init
        /// <summary>
        /// The filter and SignalStrengthInterval go straight to the new watcher.
        /// SignalStrengthInterval defaults to 500, in whatever unit the watcher uses.
        /// </summary>
        public static void InitScan(System.Collections.Generic.List<string> filter = null, uint SignalStrengthInterval = 500)
        {
            // The old handlers are removed before disposal so that a disposed watcher cannot still
            // raise into the static events.
            if (BLEDeviceWatcher != null)
            {
                BLEDeviceWatcher.DeviceAdded -= BLEDeviceWatcher_DeviceAdded;
                BLEDeviceWatcher.DeviceRemoved -= BLEDeviceWatcher_DeviceRemoved;
                BLEDeviceWatcher.DeviceUpdated -= BLEDeviceWatcher_DeviceUpdated;
                BLEDeviceWatcher.DeviceEnumerationCompleted -= BLEDeviceWatcher_DeviceEnumerationCompleted;
                BLEDeviceWatcher.DeviceEnumerationStopped -= BLEDeviceWatcher_DeviceEnumerationStopped;
                BLEDeviceWatcher.SignalStrengthUpdated -= BLEDeviceWatcher_SignalStrengthUpdated;
                BLEDeviceWatcher.Dispose();
            }
            // Handlers are attached only after construction, so any events the watcher raises
            // inside its constructor are not forwarded.
            BLEDeviceWatcher = new BLEDeviceWatcher(DeviceSelector.ExcludeAssociationEndpointsWithProtocol, filter, SignalStrengthInterval);
            BLEDeviceWatcher.DeviceAdded += BLEDeviceWatcher_DeviceAdded;
            BLEDeviceWatcher.DeviceRemoved += BLEDeviceWatcher_DeviceRemoved;
            BLEDeviceWatcher.DeviceUpdated += BLEDeviceWatcher_DeviceUpdated;
            BLEDeviceWatcher.DeviceEnumerationCompleted += BLEDeviceWatcher_DeviceEnumerationCompleted;
            BLEDeviceWatcher.DeviceEnumerationStopped += BLEDeviceWatcher_DeviceEnumerationStopped;
            BLEDeviceWatcher.SignalStrengthUpdated += BLEDeviceWatcher_SignalStrengthUpdated;
        }

        private static void BLEDeviceWatcher_SignalStrengthUpdated(object sender, System.Collections.Generic.Dictionary<ulong, int> e)
        {
            SignalStrengthUpdated?.Invoke(sender, e);
        }

        private static void BLEDeviceWatcher_DeviceRemoved(object sender, Bluetooth.GATT.Events.DeviceRemovedEventArgs e)
        {
            // Each removal is wrapped in the local DeviceRemovedEventArgs, which builds a new
            // WatcherDevice from the library device.
            DeviceRemoved?.Invoke(sender, new DeviceRemovedEventArgs(e));
        }

        private static void BLEDeviceWatcher_DeviceAdded(object sender, Bluetooth.GATT.Events.DeviceAddedEventArgs e)
        {
            DeviceAdded?.Invoke(sender, new Class.GATT.DeviceAddedEventArgs(e));
        }
        private static void BLEDeviceWatcher_DeviceUpdated(object sender, Bluetooth.GATT.Events.DeviceUpdatedEventArgs e)
        {
            DeviceUpdated?.Invoke(sender, new DeviceUpdatedEventArgs(e));
        }
        private static void BLEDeviceWatcher_DeviceEnumerationStopped(object sender, object e)
        {
            DeviceEnumerationStopped?.Invoke(sender, e);
        }
        private static void BLEDeviceWatcher_DeviceEnumerationCompleted(object sender, object e)
        {
            DeviceEnumerationCompleted?.Invoke(sender, e);
        }
        #endregion
        #region Scan

        public static void StartScan()
        {
            if (BLEDeviceWatcher == null)
            {
                // Calling StartScan before any InitScan throws, with the message set to the name
                // InitScan.
                throw new NotImplementedException(nameof(InitScan));
            }

            // Start is skipped while the watcher reports Running, so repeated StartScan calls do
            // not restart a scan that is already in progress.
            if (!BLEDeviceWatcher.Running)
            {
                BLEDeviceWatcher.Start();
            }
        }

        public static void StopScan()
        {
            // The message is printed even when no watcher exists. In that case the
            // null-conditional Stop call does nothing.
            System.Console.WriteLine("BLEDeviceWatcher is stoped.");
            BLEDeviceWatcher?.Stop();
        }
        #endregion
    }
}

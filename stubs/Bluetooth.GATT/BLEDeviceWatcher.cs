// Stand-in for Bluetooth.GATT.BLEDeviceWatcher (Windows-only, on no registry): while running it
// reports the devices plugged into BleRadio whose name starts with a filter entry (any name when
// the filter is null), their comings and goings, pairing changes and signal strength.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bluetooth.GATT.Events;
using Bluetooth.GATT.Schema;

namespace Bluetooth.GATT
{
    public class BLEDeviceWatcher : IDisposable
    {
        private readonly List<string> filter;
        private readonly uint signalStrengthInterval;
        private Timer timer;

        public BLEDeviceWatcher(DeviceSelector deviceSelector, List<string> filter, uint signalStrengthInterval)
        {
            this.filter = filter;
            this.signalStrengthInterval = signalStrengthInterval;
        }

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;
        public event EventHandler<object> DeviceEnumerationCompleted;
        public event EventHandler<object> DeviceEnumerationStopped;
        public event EventHandler<Dictionary<ulong, int>> SignalStrengthUpdated;

        public bool Running { get; private set; }

        private bool Passes(WatcherDevice device) => filter == null || filter.Any(f => device.Name.StartsWith(f));

        public void Start()
        {
            Running = true;
            BleRadio.Changed += Radio_Changed;
            foreach (var device in BleRadio.Devices.Where(Passes))
            {
                DeviceAdded?.Invoke(this, new DeviceAddedEventArgs { Device = device });
            }
            DeviceEnumerationCompleted?.Invoke(this, null);
            timer = new Timer(_ => SignalStrengthUpdated?.Invoke(this, BleRadio.Devices.Where(Passes).ToDictionary(d => d.Address, d => d.SignalStrength)),
                null, signalStrengthInterval, signalStrengthInterval);
        }

        public void Stop()
        {
            if (!Running)
            {
                return;
            }
            Running = false;
            BleRadio.Changed -= Radio_Changed;
            timer.Dispose();
            DeviceEnumerationStopped?.Invoke(this, null);
        }

        private void Radio_Changed(BleDevice device, RadioChange change)
        {
            if (!Passes(device))
            {
                return;
            }
            switch (change)
            {
                case RadioChange.Added:
                    DeviceAdded?.Invoke(this, new DeviceAddedEventArgs { Device = device });
                    break;
                case RadioChange.Removed:
                    DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs { Device = device });
                    break;
                default:
                    DeviceUpdated?.Invoke(this, new DeviceUpdatedEventArgs { Device = device });
                    break;
            }
        }

        public void Dispose() => Stop();
    }
}

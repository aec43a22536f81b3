// Stand-in for Bluetooth.GATT.DataMonitor (Windows-only, on no registry): a GATT link to a device
// plugged into BleRadio. Packets written go to the device's function; the packets it answers
// with come back through OnDataReceived. Unplugging the device drops the link.
using System;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth.GATT.Events;
using Bluetooth.GATT.Schema;

namespace Bluetooth.GATT
{
    public class DataMonitor : IDisposable
    {
        public const string Unreachable = "Device is unreachable (i.e. out of range or shutoff)";
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim(false);
        private BleDevice device;

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
        public event Action<byte[]> OnDataReceived;

        public bool IsConnected => device != null;
        public string DeviceID { get; private set; }

        public Task<ConnectionResult> ConnectAsync(string deviceId, string service, string characteristicListen, bool tryToPair)
        {
            var found = BleRadio.Find(deviceId);
            if (found == null)
            {
                return Task.FromResult(new ConnectionResult { DeviceId = deviceId, HasError = true, ErrorMessage = Unreachable });
            }
            if (tryToPair)
            {
                BleRadio.SetPaired(deviceId, true);
            }
            DeviceID = deviceId;
            device = found;
            BleRadio.Changed += Radio_Changed;
            connected.Set();
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs { IsConnected = true });
            return Task.FromResult(new ConnectionResult { DeviceId = deviceId, Name = found.Name, IsConnected = true, IsPaired = BleRadio.IsPaired(deviceId) });
        }

        /// <summary>
        /// Drops the link; the status event is raised only when the device has not already reported
        /// the loss itself. False when there was no link.
        /// </summary>
        public Task<bool> DisconnectAsync(bool deviceHasDisconnected)
        {
            if (device == null)
            {
                return Task.FromResult(false);
            }
            device = null;
            connected.Reset();
            BleRadio.Changed -= Radio_Changed;
            if (!deviceHasDisconnected)
            {
                ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs { IsConnected = false });
            }
            return Task.FromResult(true);
        }

        public void WaitForConnected() => connected.Wait();

        public Task WriteDeviceInfoAsync(string service, string characteristic, byte[] data)
        {
            var target = device ?? throw new InvalidOperationException(Unreachable);
            foreach (var packet in target.Answer(data))
            {
                OnDataReceived?.Invoke(packet);
            }
            return Task.CompletedTask;
        }

        private void Radio_Changed(BleDevice changed, RadioChange change)
        {
            if (change == RadioChange.Removed && changed == device)
            {
                DisconnectAsync(false);
            }
        }

        /// <summary>
        /// The wait handle is left to the collector: the keep-alive loop may still be waiting on it.
        /// </summary>
        public void Dispose()
        {
            BleRadio.Changed -= Radio_Changed;
        }
    }
}

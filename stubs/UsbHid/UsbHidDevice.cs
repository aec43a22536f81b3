// Stand-in for UsbHid.UsbHidDevice (Windows-only, on no registry): an open handle on a device
// plugged into HidBus. Reports written to it go to the device's function; the reports it
// answers with come back through DataReceived.
using System;
using UsbHid.USB.Classes.Messaging;

namespace UsbHid
{
    public class UsbHidDevice : IDisposable
    {
        private bool disposed;

        public UsbHidDevice(string devicePath)
        {
            DevicePath = devicePath;
            HidBus.Changed += Bus_Changed;
        }

        public event Action OnConnected;
        public event Action OnDisConnected;
        public event Action<byte[]> DataReceived;

        public string DevicePath { get; }
        public int InputReportByteLength => 64;
        public bool IsDeviceConnected => !disposed && HidBus.Find(DevicePath) != null;

        public bool IsConnect() => IsDeviceConnected;

        /// <summary>Sets the bridge's UART baud rate; the enum's value is the rate.</summary>
        public void SetFeature(System.Enum baudRate)
        {
            var device = HidBus.Find(DevicePath);
            if (device != null)
            {
                device.BaudRate = Convert.ToInt32(baudRate);
            }
        }

        public void SendMessage(CommandMessage message)
        {
            var device = disposed ? null : HidBus.Find(DevicePath);
            if (device == null)
            {
                return;
            }
            foreach (var report in device.Answer(message.Report))
            {
                DataReceived?.Invoke(report);
            }
        }

        private void Bus_Changed(string path, bool plugged)
        {
            if (path != DevicePath || disposed)
            {
                return;
            }
            if (plugged)
            {
                OnConnected?.Invoke();
            }
            else
            {
                OnDisConnected?.Invoke();
            }
        }

        public void Dispose()
        {
            disposed = true;
            HidBus.Changed -= Bus_Changed;
        }
    }
}

namespace UsbHid.USB.Classes.Messaging
{
    /// <summary>
    /// One output report: [report id 0][count][count data bytes][zero padding] to the report length.
    /// </summary>
    public class CommandMessage
    {
        public CommandMessage(byte count, byte[] data, int reportLength)
        {
            Report = new byte[reportLength];
            Report[1] = count;
            Array.Copy(data, 0, Report, 2, Math.Min(count, data.Length));
        }

        internal byte[] Report { get; }
    }
}

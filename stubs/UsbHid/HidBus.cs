// Stand-in for the USB bus behind the UsbHid library (Windows-only, on no registry): a caller
// plugs in a stand-in HID device by path and VID/PID, with a function that answers each report
// written to it. Every reply comes from that function.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UsbHid
{
    public class PluggedHidDevice
    {
        internal PluggedHidDevice(string path, uint vid, uint pid, Func<byte[], IEnumerable<byte[]>> answer)
        {
            Path = path;
            Vid = vid;
            Pid = pid;
            Answer = answer;
        }

        public string Path { get; }
        public uint Vid { get; }
        public uint Pid { get; }
        internal Func<byte[], IEnumerable<byte[]>> Answer { get; }
        /// <summary>The baud rate last set by SetFeature; 0 until then.</summary>
        public int BaudRate { get; internal set; }
    }

    public static class HidBus
    {
        private static readonly ConcurrentDictionary<string, PluggedHidDevice> devices = new ConcurrentDictionary<string, PluggedHidDevice>();
        internal static event Action<string, bool> Changed;
        internal static IEnumerable<PluggedHidDevice> Devices => devices.Values;

        public static PluggedHidDevice Plug(string path, uint vid, uint pid, Func<byte[], IEnumerable<byte[]>> answer)
        {
            var device = devices[path] = new PluggedHidDevice(path, vid, pid, answer);
            Changed?.Invoke(path, true);
            return device;
        }

        public static void Unplug(string path)
        {
            if (devices.TryRemove(path, out _))
            {
                Changed?.Invoke(path, false);
            }
        }

        internal static PluggedHidDevice Find(string path) => devices.TryGetValue(path, out var device) ? device : null;
    }

    public class VidPidMatcher
    {
        private readonly uint vid;
        private readonly uint pid;

        public VidPidMatcher(uint vid, uint pid)
        {
            this.vid = vid;
            this.pid = pid;
        }

        internal bool Matches(PluggedHidDevice device) => device.Vid == vid && device.Pid == pid;
    }
}

namespace UsbHid.USB.Classes
{
    using System.Linq;

    public static class DeviceDiscovery
    {
        /// <summary>The plugged devices that the matcher accepts, keyed by device path.</summary>
        public static List<KeyValuePair<string, PluggedHidDevice>> FindHidDevices(VidPidMatcher matcher)
        {
            return HidBus.Devices.Where(matcher.Matches).Select(d => new KeyValuePair<string, PluggedHidDevice>(d.Path, d)).ToList();
        }
    }
}

// Stand-in for the BLE radio behind the Bluetooth.GATT library (Windows-only, on no registry): a
// caller plugs in a stand-in device by id and name, with a function that answers each packet
// written to it. The radio remembers which ids are paired, as the PC does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Bluetooth.GATT
{
    public class BleDevice : Schema.WatcherDevice
    {
        internal Func<byte[], IEnumerable<byte[]>> Answer { get; set; }
        public ulong Address { get; internal set; }
        public int SignalStrength { get; internal set; } = -60;
    }

    internal enum RadioChange { Added, Removed, Updated }

    public static class BleRadio
    {
        private static readonly ConcurrentDictionary<string, BleDevice> devices = new ConcurrentDictionary<string, BleDevice>();
        private static readonly ConcurrentDictionary<string, bool> paired = new ConcurrentDictionary<string, bool>();
        private static ulong nextAddress = 0x0000AC0000000001;
        internal static event Action<BleDevice, RadioChange> Changed;
        internal static IEnumerable<BleDevice> Devices => devices.Values;

        public static BleDevice Plug(string id, string name, Func<byte[], IEnumerable<byte[]>> answer)
        {
            var device = devices[id] = new BleDevice { Id = id, Name = name, Answer = answer, Address = nextAddress++ };
            Changed?.Invoke(device, RadioChange.Added);
            return device;
        }

        public static void Unplug(string id)
        {
            if (devices.TryRemove(id, out var device))
            {
                Changed?.Invoke(device, RadioChange.Removed);
            }
        }

        internal static BleDevice Find(string id) => id != null && devices.TryGetValue(id, out var device) ? device : null;

        internal static bool IsPaired(string id) => paired.ContainsKey(id);

        /// <summary>Returns false when the pairing was already in that state.</summary>
        internal static bool SetPaired(string id, bool value)
        {
            bool changed = value ? paired.TryAdd(id, true) : paired.TryRemove(id, out _);
            var device = Find(id);
            if (changed && device != null)
            {
                Changed?.Invoke(device, RadioChange.Updated);
            }
            return changed;
        }
    }

    public static class PublicFunction
    {
        /// <summary>The WinRT Bluetooth API needs Windows 10 1803 (build 17134) or later.</summary>
        public static bool WinRT_API_Support => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17134);
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth.GATT;
using Connection.Class;
using UsbHid;
using Xunit;

// The stand-in bus and radio are shared by all tests, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// No key passes CheckKey here, so a WBP_O3 is made without its constructor: the fields get
    /// their initialisers' values, then what the constructor runs after the key check runs.
    /// </summary>
    static class TestO3
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static WBP_O3.WBP_O3 Hid() => Create(ble: false);

        public static WBP_O3.WBP_O3 Ble() => Create(ble: true);

        /// <summary>
        /// A HID WBP_O3 that has raised OnConnected for the plugged device, as a caller waits for
        /// it (Connected turns true before WaitConnect subscribes to the device's reports).
        /// </summary>
        public static WBP_O3.WBP_O3 ConnectedHid()
        {
            var connected = new ManualResetEventSlim(false);
            var o3 = Create(ble: false, o => o.OnConnected += connected.Set);
            Assert.True(connected.Wait(3000));
            return o3;
        }

        static WBP_O3.WBP_O3 Create(bool ble, Action<WBP_O3.WBP_O3> subscribe = null)
        {
            var o3 = (WBP_O3.WBP_O3)RuntimeHelpers.GetUninitializedObject(typeof(WBP_O3.WBP_O3));
            Set(o3, "messageReceiced", new List<byte>());
            Set(o3, "stopwatch", new Stopwatch());
            Set(o3, "CancellationTokenSource", new CancellationTokenSource());
            Set(o3, "ManualResetEventSlim", new ManualResetEventSlim(false));
            Set(o3, "Log", new StringBuilder());
            Set(o3, "Stopwatch", new Stopwatch());
            Set(o3, "ConnectionKeep", new ConnectionKeep(TimeSpan.MaxValue, null));
            Set(o3, "LastCommandSend", new Stopwatch());
            Get<Stopwatch>(o3, "Stopwatch").Start();
            subscribe?.Invoke(o3);
            if (ble)
            {
                Set(o3, "ConnectionType", (byte)1);
                Call(o3, "InitBLE");
            }
            else
            {
                Task.Factory.StartNew(() => Call(o3, "WaitConnect"));
            }
            return o3;
        }

        public static void Set(object o3, string name, object value)
        {
            var type = typeof(Connection.Connection);
            var field = type.GetField(name, Any);
            if (field != null) field.SetValue(o3, value);
            else type.GetProperty(name, Any).SetValue(o3, value);
        }

        public static T Get<T>(object o3, string name) => (T)typeof(Connection.Connection).GetProperty(name, Any).GetValue(o3);

        public static void Call(object o3, string name) => typeof(Connection.Connection).GetMethod(name, Any).Invoke(o3, null);

        public static byte[] Hex(string hex) => hex.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();

        public static bool Within(Func<bool> condition, int ms = 3000) => SpinWait.SpinUntil(condition, ms);
    }

    /// <summary>
    /// A stand-in O3 plugged into the HID bus or the BLE radio: it joins the packets written to it
    /// into request frames and answers each whole one with the reply pieces given, as written.
    /// </summary>
    sealed class FakeO3 : IDisposable
    {
        public const string Path = @"\\?\hid#vid_10c4&pid_ea80#o3";
        readonly bool hid;
        readonly string id;
        readonly byte[][] reply;
        readonly List<byte> pending = new List<byte>();
        public readonly List<byte[]> Packets = new List<byte[]>();
        public readonly List<byte[]> Requests = new List<byte[]>();
        public PluggedHidDevice HidDevice;

        FakeO3(bool hid, string id, string[] reply)
        {
            this.hid = hid;
            this.id = id;
            this.reply = reply.Select(TestO3.Hex).ToArray();
        }

        public static FakeO3 PlugHid(params string[] reply)
        {
            var o3 = new FakeO3(true, Path, reply);
            o3.HidDevice = HidBus.Plug(Path, 0x10C4, 0xEA80, o3.Answer);
            return o3;
        }

        public static FakeO3 PlugBle(string id, params string[] reply)
        {
            var o3 = new FakeO3(false, id, reply);
            BleRadio.Plug(id, "WBP O3 " + id, o3.Answer);
            return o3;
        }

        IEnumerable<byte[]> Answer(byte[] packet)
        {
            Packets.Add(packet);
            pending.AddRange(hid ? packet.Skip(2).Take(packet[1]) : packet);
            if (pending.Count < 4 || pending.Count < (pending[2] << 8 | pending[3]) + 4)
            {
                return Array.Empty<byte[]>();
            }
            Requests.Add(pending.Take((pending[2] << 8 | pending[3]) + 4).ToArray());
            pending.Clear();
            // A HID reply travels as [report id][count][bytes][padding to 64].
            return reply.Select(p => hid ? new byte[] { 0, (byte)p.Length }.Concat(p).Concat(new byte[62 - p.Length]).ToArray() : p);
        }

        public void Dispose()
        {
            if (hid) HidBus.Unplug(id);
            else BleRadio.Unplug(id);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BleRadio = Bluetooth.GATT.BleRadio;
using Connection;
using Connection.Class;
using Connection.Class.GATT;
using WBP_O3;
using Xunit;

namespace Tests
{
    public class BleTests
    {
        /// <summary>
        /// A whole 14-byte time reply, the length 0x0A plus the four header bytes; 18 05 11 0D 2D
        /// 1E are the 2024-05-17 13:45:30 that the time tests assert.
        /// </summary>
        const string TimeReply = "4D 41 00 0A 0C 01 18 05 11 0D 2D 1E 01 2B";

        /// <summary>
        /// Fails the calling test at once if the result is not connected, so later assertions never
        /// run on a dead link.
        /// </summary>
        static async Task<WBP_O3.WBP_O3> Connected(string id)
        {
            var o3 = TestO3.Ble();
            Assert.True((await o3.ConnectWithBLE(id)).IsConnected);
            return o3;
        }

        [Fact]
        public async Task ScanReportsTheDevicesThatPassTheFilterWhileRunning()
        {
            var added = new List<string>();
            var removed = new List<string>();
            var updated = new List<string>();
            var strengths = new List<Dictionary<ulong, int>>();
            int completed = 0, stopped = 0;
            EventHandler<DeviceAddedEventArgs> onAdded = (s, e) => added.Add(e.Device.Id);
            EventHandler<DeviceRemovedEventArgs> onRemoved = (s, e) => removed.Add(e.Device.Id);
            EventHandler<DeviceUpdatedEventArgs> onUpdated = (s, e) => updated.Add(e.Device.Name);
            // Strength reports can arrive on another thread while the test polls, so they are
            // added and counted under the same lock.
            EventHandler<Dictionary<ulong, int>> onStrength = (s, e) => { lock (strengths) strengths.Add(e); };
            EventHandler<object> onCompleted = (s, e) => completed++, onStopped = (s, e) => stopped++;
            BLE_Scanner.DeviceAdded += onAdded;
            BLE_Scanner.DeviceRemoved += onRemoved;
            BLE_Scanner.DeviceUpdated += onUpdated;
            BLE_Scanner.SignalStrengthUpdated += onStrength;
            BLE_Scanner.DeviceEnumerationCompleted += onCompleted;
            BLE_Scanner.DeviceEnumerationStopped += onStopped;
            // A second radio device whose name lacks "WBP O3"; the single "scan-1" in added shows
            // the filter keeps it out.
            BleRadio.Plug("band", "Other band", _ => Array.Empty<byte[]>());
            try
            {
                // The device is plugged after InitScan but before StartScan, and added and
                // completed are checked right after StartScan without waiting, so both events are
                // expected within that call.
                BLE_Scanner.InitScan(new List<string> { "WBP O3" }, 50);
                var device = FakeO3.PlugBle("scan-1");
                BLE_Scanner.StartScan();
                Assert.Equal(new[] { "scan-1" }, added);
                Assert.Equal(1, completed);

                // Pairing and then unpairing must each raise DeviceUpdated once, carrying the
                // advertised name "WBP O3 " plus the id.
                await PairingHelper.PairDeviceAsync("scan-1");
                await PairingHelper.UnpairDeviceAsync("scan-1");
                Assert.Equal(new[] { "WBP O3 scan-1", "WBP O3 scan-1" }, updated);
                // Strength reports come later, so the test polls up to three seconds; the first
                // report must hold exactly one entry although two devices are plugged.
                Assert.True(TestO3.Within(() => { lock (strengths) return strengths.Count > 0; }));
                Assert.Single(strengths[0]);

                // Unplugging while the scan runs must raise DeviceRemoved with the device's id.
                device.Dispose();
                Assert.Equal(new[] { "scan-1" }, removed);
                BLE_Scanner.StopScan();
                Assert.Equal(1, stopped);
            }
            finally
            {
                // Stopping again covers a test that failed mid-scan, and the static handlers are
                // removed so later tests do not feed these lists.
                BLE_Scanner.StopScan();
                BleRadio.Unplug("band");
                BLE_Scanner.DeviceAdded -= onAdded;
                BLE_Scanner.DeviceRemoved -= onRemoved;
                BLE_Scanner.DeviceUpdated -= onUpdated;
                BLE_Scanner.SignalStrengthUpdated -= onStrength;
                BLE_Scanner.DeviceEnumerationCompleted -= onCompleted;
                BLE_Scanner.DeviceEnumerationStopped -= onStopped;
            }
        }

        [Fact]
        public async Task ConnectingToAnUnknownIdGivesTheUnreachableText()
        {
            using var o3 = TestO3.Ble();

            ConnectionResult result = await o3.ConnectWithBLE("nowhere");

            Assert.False(result.IsConnected);
            // The exact text is compared, so any change to the message wording breaks this test.
            Assert.Equal("Device is unreachable (i.e. out of range or shutoff)", result.ErrorMessage);
            Assert.False(o3.Connected);
        }

        [Fact]
        public async Task ConnectAndPairIsRememberedUntilUnpaired()
        {
            using var device = FakeO3.PlugBle("pair-1");
            using var o3 = TestO3.Ble();
            int connected = 0;
            o3.OnConnected += () => connected++;

            // One call connects and pairs; OnConnected must fire once and DevicePath must take the
            // BLE id.
            ConnectionResult result = await o3.Connect_And_PairWithBLE("pair-1");

            Assert.True(result.IsConnected);
            Assert.True(result.IsPaired);
            Assert.Equal(1, connected);
            Assert.Equal("pair-1", o3.DevicePath);
            Assert.True(await PairingHelper.IsPair("pair-1"));
            // The pairing stays recorded after the call and goes only once UnpairDeviceAsync
            // reports Unpaired.
            Assert.Equal("Unpaired", (await PairingHelper.UnpairDeviceAsync("pair-1")).Status);
            Assert.False(await PairingHelper.IsPair("pair-1"));
        }

        [Fact]
        public async Task TimeReadTravelsInTwentyBytePieces()
        {
            // The 14-byte time reply arrives as a 10-byte and a 4-byte notification, which must be
            // joined into one frame.
            using var device = FakeO3.PlugBle("time-1", "4D 41 00 0A 0C 01 18 05 11 0D", "2D 1E 01 2B");
            using var o3 = await Connected("time-1");

            Command reply = await o3.SendMessageAsync(SendMessage.ToCommand.timeRead());

            // The 7-byte request goes out as one 20-byte packet; FakeO3 takes the first 3 + 4
            // bytes by the length field and ignores the rest.
            Assert.Equal(20, Assert.Single(device.Packets).Length);
            Assert.Equal(TestO3.Hex("4D FF 00 03 0C 01 5B"), device.Requests[0]);
            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), reply.Data);
        }

        [Fact]
        public async Task KeepAliveReadsTheTimeAfterAnIdlePeriodUntilDisposed()
        {
            using var device = FakeO3.PlugBle("keep-1", TimeReply);
            using var o3 = await Connected("keep-1");
            // InitBLE's keep-alive method with a short period, so the test need not idle 10 s.
            var keep = TestO3.Get<ConnectionKeep>(o3, "ConnectionKeep");
            // InitBLE must have installed a method; the replacement wraps it to count pings and
            // runs it every 200 ms, and KeepConnect is called only after the swap so the loop uses
            // the short period.
            Assert.NotNull(keep.KeepConnectMethod);
            int pings = 0;
            TestO3.Set(o3, "ConnectionKeep", new ConnectionKeep(TimeSpan.FromMilliseconds(200), () => { pings++; return keep.KeepConnectMethod(); }));
            TestO3.Call(o3, "KeepConnect");

            // No request goes out when the loop starts; after the explicit time read, a second
            // request must come from the keep-alive method and be the same time read frame.
            Assert.Empty(device.Requests);
            await o3.SendMessageAsync(SendMessage.ToCommand.timeRead());
            Assert.True(TestO3.Within(() => device.Requests.Count >= 2));
            Assert.Equal(TestO3.Hex("4D FF 00 03 0C 01 5B"), device.Requests[1]);

            // A ping in flight may still finish after Dispose, so the count is taken after 500 ms
            // and must not grow over the next 600 ms, three more periods.
            o3.Dispose();
            await Task.Delay(500);
            int afterDispose = pings;
            await Task.Delay(600);
            Assert.Equal(afterDispose, pings);
        }

        [Fact]
        public void KeepAliveWithTheDefaultSettingsEndsAtOnce()
        {
            using var o3 = TestO3.Ble();
            // The base class's default: an infinite period and no method, as when InitBLE is not
            // overridden.
            TestO3.Set(o3, "ConnectionKeep", new ConnectionKeep(TimeSpan.MaxValue, null));

            // Runs on the test thread, so with no method and an infinite period it must return
            // rather than block for the test to finish.
            TestO3.Call(o3, "KeepConnect");
        }

        [Fact]
        public async Task DisconnectDropsTheLinkAndRaisesOnDisConnected()
        {
            using var device = FakeO3.PlugBle("drop-1", TimeReply);
            using var o3 = await Connected("drop-1");
            int disconnected = 0;
            o3.OnDisConnected += () => disconnected++;

            // The first disconnect reports true and raises OnDisConnected once; a second one on
            // the dropped link reports false.
            Assert.True(await o3.DisconnectWithBLE());

            Assert.Equal(1, disconnected);
            Assert.False(o3.Connected);
            Assert.False(await o3.DisconnectWithBLE());
            // A command after the disconnect gives null without anything reaching the device.
            Assert.Null(await o3.SendMessageAsync(SendMessage.ToCommand.timeRead()));
            Assert.Empty(device.Requests);
        }
    }
}

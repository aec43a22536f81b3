/*
 * Exercises the HID path of WBP_O3 against FakeO3 on the shared HidBus: opening the device in
 * WaitConnect, a time read with logging, a reply split over reports, bad or missing replies, a
 * NACK and unplugging. Requests leave as 64-byte reports, and FakeO3 wraps each reply piece as
 * [0][count][bytes][zero padding].
 */
using System;
using Connection.Class;
using UsbHid;
using WBP_O3;
using Xunit;

namespace Tests
{
    public class HidTests
    {
        const string TimeReply = "4D 41 00 0A 0C 01 18 05 11 0D 2D 1E 01 2B";

        [Fact]
        public void WaitConnectOpensTheDeviceWithTheO3VidPidAndSetsTheBaudRate()
        {
            // Same vendor id 0x10C4 but product 0x0001; the connection must go to the 0xEA80
            // device at FakeO3.Path instead.
            HidBus.Plug("other", 0x10C4, 0x0001, _ => Array.Empty<byte[]>());
            try
            {
                using var o3 = TestO3.Hid();
                int connected = 0;
                o3.OnConnected += () => connected++;
                // Plugged after the WBP_O3 starts waiting, so OnConnected is polled for;
                // SetFeature must then have set 115200 on the bus device.
                using var device = FakeO3.PlugHid();
                Assert.True(TestO3.Within(() => connected == 1));
                Assert.True(o3.Connected);
                Assert.Equal(FakeO3.Path, o3.DevicePath);
                Assert.Equal(115200, device.HidDevice.BaudRate);
            }
            finally
            {
                HidBus.Unplug("other");
            }
        }

        [Fact]
        public void TimeReadRoundTripSendsTheFrameAndParsesTheReply()
        {
            using var device = FakeO3.PlugHid(TimeReply);
            using var o3 = TestO3.ConnectedHid();
            o3.Debug_Print_Send = o3.Debug_Print_Received = o3.Debug_Print_ToStreamBuilder = true;
            Command received = null;
            o3.OnReceived += c => received = c;

            Command reply = o3.SendMessage(SendMessage.ToCommand.timeRead());

            Assert.Equal(TestO3.Hex("4D FF 00 03 0C 01 5B"), device.Requests[0]);
            Assert.Equal(64, device.Packets[0].Length);
            Assert.Equal(0x0C, reply.CMD);
            Assert.Equal(0x41, reply.Device);
            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), reply.Data);
            Assert.Same(reply, received);
            // With the debug flags on, the log holds the sent frame and the received report as it
            // came, starting with report id 00 and count 0x0E = 14.
            Assert.Contains("Send: 4D,FF,00,03,0C,01,5B", o3.Log.ToString());
            Assert.Contains("Received: 00,0E,4D,41", o3.Log.ToString());
        }

        [Fact]
        public void ReplySplitOverTwoReportsIsJoined()
        {
            // The 14-byte reply comes as two 7-byte reports, and the count at byte 1 of each lets
            // the parts be joined.
            using var device = FakeO3.PlugHid("4D 41 00 0A 0C 01 18", "05 11 0D 2D 1E 01 2B");
            using var o3 = TestO3.ConnectedHid();

            Assert.Equal(new DateTime(2024, 5, 17, 13, 45, 30), o3.SendMessage(SendMessage.ToCommand.timeRead()).Data);
        }

        [Fact]
        public void BadChecksumOrSilentDeviceGivesNull()
        {
            using (var device = FakeO3.PlugHid("4D 41 00 0A 0C 01 18 05 11 0D 2D 1E 01 2C"))
            using (var o3 = TestO3.ConnectedHid())
            {
                // Checksum 01 2C is one above the sum 0x12B of the bytes before it, so the reply
                // is refused and null comes back with 300 passed as the wait.
                Assert.Null(o3.SendMessage(SendMessage.ToCommand.timeRead(), 300));
            }
            using (var device = FakeO3.PlugHid())
            using (var o3 = TestO3.ConnectedHid())
            {
                Assert.Null(o3.SendMessage(SendMessage.ToCommand.timeRead(), 300));
                // A device that never answers also gives null, and the single request shows the
                // command is not resent.
                Assert.Single(device.Requests);
            }
        }

        [Fact]
        public void NackReplyGivesNackCommand()
        {
            using var device = FakeO3.PlugHid("4D 41 00 04 0C 91 01 2F");
            using var o3 = TestO3.ConnectedHid();

            Command reply = o3.SendMessage(SendMessage.ToCommand.timeRead());

            // This 8-byte reply, checksum 0x012F, parses as NACK and carries no data.
            Assert.Equal((byte)CommandList.NACK, reply.CMD);
            Assert.Null(reply.Data);
        }

        [Fact]
        public void UnpluggingRaisesOnDisConnected()
        {
            var device = FakeO3.PlugHid();
            using var o3 = TestO3.ConnectedHid();
            int disconnected = 0;
            o3.OnDisConnected += () => disconnected++;

            // OnDisConnected is asserted right after the unplug, without polling; then the link
            // reports not connected and commands give null.
            device.Dispose();

            Assert.Equal(1, disconnected);
            Assert.False(o3.Connected);
            Assert.Null(o3.SendMessage(SendMessage.ToCommand.timeRead(), 300));
        }
    }
}

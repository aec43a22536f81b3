/*
 * Checks each command's request bytes and reply parsing through a HID WBP_O3. Frames read as
 * [4D][FF in requests, 41 in replies][two-byte length][command][data][two-byte checksum]. The
 * length counts the bytes after its own field, and the checksum equals the 16-bit sum of every
 * byte before it; for the time read request 4D+FF+00+03+0C = 0x015B, sent as 01 5B.
 */
using System;
using System.Collections.Generic;
using Connection.Class;
using WBP_O3;
using Xunit;
using D = WBP_O3.Class;

namespace Tests
{
    /// <summary>
    /// Each command through SendMessage to a plugged O3 that answers with a hand-made frame.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Plugs, connects and disposes a fresh device and WBP_O3 per call, so each test sees only
        /// its own request; the first request is turned from BitConverter's dashed form into the
        /// space-separated form the tests compare.
        /// </summary>
        static (Command Reply, string Request) Exchange(Message message, string reply)
        {
            using var device = FakeO3.PlugHid(reply);
            using var o3 = TestO3.ConnectedHid();
            Command command = o3.SendMessage(message);
            return (command, BitConverter.ToString(device.Requests[0]).Replace('-', ' '));
        }

        [Fact]
        public void DataReadAllListsTheRecordsByPosition()
        {
            // Length 0x28 gives a 44-byte frame holding two records, the second with zero
            // condition and CSBP.
            var (reply, request) = Exchange(SendMessage.ToCommand.dataReadAll(),
                "4D 41 00 28 00 00 00 02 00 00 00 00 01 78 50 46 00 00 00 00 5D 00 5D 04 B0 71 28 00 76 4E 42 00 00 00 00 5B 00 00 00 00 00 00 05 2F");

            Assert.Equal("4D FF 00 03 00 01 4F", request);
            var records = Assert.IsType<List<D.MData>>(reply.Data);
            Assert.Equal(2, records.Count);
            Assert.Equal((1, (byte)WBP_O3.Enum.DataCondition.Measured_Anded, 0x71), (records[0].Index, records[0].Condition, records[0].CSBP));
            Assert.Equal((2, (byte)0, 0), (records[1].Index, records[1].Condition, records[1].CSBP));
        }

        [Fact]
        public void DataReadSkipsFFGroupsAndSplitsCbpFromCalCbpAtTheEndGroup()
        {
            // The FF FF FF FF group is skipped, the two-byte values 0x0064 to 0x0067 give CBP 100
            // to 103, the values after the 15 FE 0A 0D group, 0x00C8 and 0x00C9, give CalCBP 200
            // and 201, and the trailing zeros add to neither list.
            var (reply, request) = Exchange(SendMessage.ToCommand.dataRead(2, WBP_O3.Enum.DataFormat.FullCBPRaw),
                "4D 41 00 1C 01 03 00 64 00 65 FF FF FF FF 00 66 00 67 15 FE 0A 0D 00 C8 00 C9 00 00 00 00 08 FB");

            Assert.Equal("4D FF 00 06 01 00 02 03 01 58", request);
            var data = Assert.IsType<D.Data>(reply.Data);
            Assert.Equal(WBP_O3.Enum.DataFormat.FullCBPRaw, data.Format);
            Assert.Equal(new[] { 100, 101, 102, 103 }, data.CBP);
            Assert.Equal(new[] { 200, 201 }, data.CalCBP);
        }

        [Fact]
        public void DataClearIsTakenWhenNotNacked()
        {
            // The reply has 00 after the command and checksum 0x0095; the parsed command stays
            // DataClear instead of NACK.
            var (reply, request) = Exchange(SendMessage.ToCommand.DataClear(), "4D 41 00 04 03 00 00 95");

            Assert.Equal("4D FF 00 03 03 01 52", request);
            Assert.Equal((byte)CommandList.DataClear, reply.CMD);
        }

        [Fact]
        public void UserInfoReadParsesUserAndVersion()
        {
            // The user id field is zero-padded ASCII whose padding is dropped to give "PATIENT01",
            // and 4F 33 41 reads as "O3A".
            var (reply, request) = Exchange(SendMessage.ToCommand.userInfoRead(),
                "4D 41 00 2E 05 50 41 54 49 45 4E 54 30 31 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 4F 33 41 18 03 0F 01 C8 05 1F 01 02 02 05 16");

            Assert.Equal("4D FF 00 03 05 01 54", request);
            var ui = Assert.IsType<D.UserInfo>(reply.Data);
            Assert.Equal("PATIENT01", ui.UserID);
            Assert.Equal("O3A", ui.FMVersion);
            Assert.Equal(new DateTime(2024, 3, 15), ui.FMDate);
            Assert.Equal(200, ui.MaxMemory);
            Assert.Equal((true, false, true), (ui.IHB, ui.Afib, ui.CBP));
            Assert.Equal(3.1, ui.BatteryVoltage);
            Assert.Equal(258, ui.ProtocolID);
            Assert.Equal(WBP_O3.Enum.arrhythmiaDisplay.PAD, ui.arrhythmiaDisplay);
        }

        [Fact]
        public void UserIdWriteSendsThirtyPaddedBytesAndReadsAsAck()
        {
            // Length 0x21 = 33 is the command byte, 30 id bytes (nine ASCII, 21 zeros) and the
            // checksum 03 EA; the four-byte reply parses as ACK rather than 06.
            var (reply, request) = Exchange(SendMessage.ToCommand.userIDWrite("PATIENT02"), "4D 41 00 04 06 00 00 98");

            Assert.Equal("4D FF 00 21 06 50 41 54 49 45 4E 54 30 32 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 03 EA", request);
            Assert.Equal((byte)CommandList.ACK, reply.CMD);
        }

        [Fact]
        public void SettingReadAbpmParsesValuesAndFlagBits()
        {
            // 07 16 1E 3C give 7, 22, 30 and 60, 00 B4 gives 180, 0F 1E give 15 and 30, and the
            // flag byte 0A holds zone2 off and silent.
            var (reply, _) = Exchange(SendMessage.ToCommand.settingRead_ABPM(), "4D 41 00 12 07 07 16 1E 3C 00 B4 0A 0F 1E 00 00 00 00 00 00 02 09");

            var s = Assert.IsType<D.Setting_ABPM>(reply.Data);
            Assert.Equal((7, 22, 30, 60, 180, 15, 30), (s.ABPMStart_1, s.ABPMEnd_1, s.ABPMInt_1, s.ABPMInt_2, s.HI_infPressure, s.CBPInt_1, s.CBPInt_2));
            Assert.Equal((true, false, true, false), (s.CBP_zone2_meas_off, s.CBP_zone1_meas_off, s.SW_SEL_silent, s.SW_checkhide));
        }

        [Fact]
        public void SettingWriteAbpmPacksValuesAndTheOtherFlagBits()
        {
            var setting = new D.Setting_ABPM
            {
                ABPMStart_1 = 7, ABPMEnd_1 = 22, ABPMInt_1 = 30, ABPMInt_2 = 60, HI_infPressure = 180, CBPInt_1 = 15, CBPInt_2 = 30,
                CBP_zone1_meas_off = true, SW_checkhide = true
            };

            var (reply, request) = Exchange(SendMessage.ToCommand.settingWrite_ABPM(setting), "4D 41 00 04 08 00 00 9A");

            // The flag byte is 05 against 0A in the read test, the other two flags, so the four
            // flags together span 0x0F; the rest matches the read reply byte for byte.
            Assert.Equal("4D FF 00 12 08 07 16 1E 3C 00 B4 05 0F 1E 00 00 00 00 00 00 02 C3", request);
            Assert.Equal(8, reply.CMD);
        }

        [Fact]
        public void DeviceIdReadParsesIdTypeCountAndErrorSlots()
        {
            // The six bytes 01 23 45 67 89 AB come out as the hex text "0123456789AB", 01 2C as
            // 300, and error counts land by slot, 5 in slot 1 and 2 in slot 10.
            var (reply, _) = Exchange(SendMessage.ToCommand.deviceIDRead(), "4D 41 00 15 0B 00 01 23 45 67 89 AB 42 00 00 01 2C 01 00 05 41 00 02 03 6A");

            var info = Assert.IsType<D.DeviceID_and_Info>(reply.Data);
            Assert.Equal(("0123456789AB", "Bluetooth", 300), (info.DeviceID, info.ConnectType, info.MeasurementCount));
            Assert.Equal(5, info.ErrorCount[1]);
            Assert.Equal(2, info.ErrorCount[10]);
        }

        [Fact]
        public void TimeWriteSendsTheDateAndTimeBytes()
        {
            // One byte each for year, month, day, hour, minute and second: 0x18 = 24 for 2024,
            // 0x11 = 17, 0x2D = 45; length 9 and checksum 0x01E8 follow.
            var (reply, request) = Exchange(SendMessage.ToCommand.timeWrite(new DateTime(2024, 5, 17, 13, 45, 30)), "4D 41 00 04 0D 00 00 9F");

            Assert.Equal("4D FF 00 09 0D 18 05 11 0D 2D 1E 01 E8", request);
            Assert.Equal(13, reply.CMD);
        }

        [Fact]
        public void SettingReadBpmFunctionParsesTheEightBits()
        {
            // The single data byte 0xA5 = 1010 0101 sets four of the eight flags, asserted as
            // AFib, AMPM, Bluetooth and RS232.
            var (reply, _) = Exchange(SendMessage.ToCommand.settingRead_BPM_Function(), "4D 41 00 04 10 A5 01 47");

            var f = Assert.IsType<D.Setting_BPM_Function>(reply.Data);
            Assert.Equal((true, false, true, false), (f.AFib, f.CBP_algo, f.AMPM, f.CBP_CL));
            Assert.Equal((false, true, false, true), (f.AutoTest, f.Bluetooth, f.UnitKpa, f.RS232));
        }

        [Fact]
        public void BluetoothNameReadGivesTheText()
        {
            // The eleven ASCII bytes give the name as is, inner spaces kept.
            var (reply, _) = Exchange(SendMessage.ToCommand.bluetoothnameRead(), "4D 41 00 0E 13 57 42 50 20 4F 33 20 31 32 33 34 03 24");

            Assert.Equal("WBP O3 1234", reply.Data);
        }

        [Fact]
        public void DecryptSendsTheKeyAndGivesTheUnlockedFeatures()
        {
            // The key "ABC" goes as its ASCII bytes 41 42 43, and reply byte 13 must parse as
            // AFIB_AND_CBP.
            var (reply, request) = Exchange(SendMessage.ToCommand.devicDecrypt("ABC"), "4D 41 00 04 11 13 00 B6");

            Assert.Equal("4D FF 00 06 11 41 42 43 02 29", request);
            Assert.Equal(WBP_O3.Enum.Decrypt.AFIB_AND_CBP, reply.Data);
        }
    }
}

using Connection;
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace WBP_O3
{
    /// <summary>
    /// The O3 on a Connection: its identifiers, its frame format and its reply parsing.
    /// </summary>
    public class WBP_O3 : Connection.Connection
    {
        #region Variable
        private static readonly Variable variable = new Variable(Connection.Enum.BaudRate._115200, 0x10C4, 0xEA80,
            new Variable.BLE_Information("WBP O3", "65520", "65521", "65522"));
        public override Variable Variable => variable;
        #endregion

        #region ctor
        /// <summary>
        /// USB HID: waits for the O3 on the bus.
        /// </summary>
        public WBP_O3(string key) : base(key)
        {
        }
        /// <summary>
        /// BLE: connect with ConnectWithBLE afterwards.
        /// </summary>
        public WBP_O3(string key, bool KeepConnection) : base(key, KeepConnection)
        {
        }
        #endregion

        #region KeepConnect
        /// <summary>
        /// After 10 s without a command, a time read keeps the BLE link alive.
        /// </summary>
        protected override void InitBLE()
        {
            ConnectionKeep = new ConnectionKeep(TimeSpan.FromSeconds(10), async () => { await SendMessageAsync(global::WBP_O3.SendMessage.ToCommand.timeRead()); });
        }
        #endregion

        #region Resolve
        /// <summary>
        /// HID report: [report id][count][count bytes][padding]; a BLE packet is used as it is.
        /// </summary>
        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            if (ConnectionType == (byte)Connection.Enum.ConnectionType.HID)
            {
                return Bytes.Skip(2).Take(Bytes[1]).ToArray();
            }
            return Bytes;
        }

        /// <summary>
        /// Joins packets until the frame (length + 4 bytes) is whole; a frame whose checksum fails is
        /// dropped. A data section of the single byte 0x91 is a NACK.
        /// </summary>
        protected override void Resolve(byte[] Bytes)
        {
            messageReceiced.AddRange(Bytes);
            if (messageReceiced.Count < 4)
            {
                return;
            }
            messageLength = (messageReceiced[2] << 8 | messageReceiced[3]) + 4;
            if (messageReceiced.Count < messageLength)
            {
                return;
            }
            byte[] frame = messageReceiced.Take(messageLength).ToArray();
            messageReceiced.Clear();
            if (Checksum(frame.Take(messageLength - 2)) != UInt16(frame, messageLength - 2))
            {
                return;
            }
            byte[] data = frame.Skip(5).Take(messageLength - 7).ToArray();
            bool nack = data.Length == 1 && data[0] == (byte)CommandList.NACK;
            command = new Command
            {
                Device = frame[1],
                CMD = nack ? (byte)CommandList.NACK : frame[4],
                Data = nack ? null : Parse((CommandList)frame[4], data)
            };
            SuccessResolve = true;
            CallOnReceived(command);
        }

        /// <summary>
        /// The reply's data as the type the caller casts it to; null for the replies to writes.
        /// </summary>
        private static object Parse(CommandList code, byte[] data)
        {
            switch (code)
            {
                case CommandList.dataReadAll:
                    // A 7-byte header, then 15-byte records.
                    List<Class.MData> records = new List<Class.MData>();
                    for (int i = 7; i + 15 <= data.Length; i += 15)
                    {
                        records.Add(new Class.MData { Index = records.Count + 1, Condition = data[i], CSBP = data[i + 13] });
                    }
                    return records;
                case CommandList.dataRead:
                    return ParseData(data);
                case CommandList.userInfoRead:
                    return new Class.UserInfo
                    {
                        UserID = Encoding.ASCII.GetString(data, 0, 30).TrimEnd('\0'),
                        FMVersion = Encoding.ASCII.GetString(data, 30, 3),
                        FMDate = new DateTime(2000 + data[33], data[34], data[35]),
                        MaxMemory = data[37],
                        IHB = Bit(data[38], 0),
                        Afib = Bit(data[38], 1),
                        CBP = Bit(data[38], 2),
                        BatteryVoltage = data[39] / 10.0,
                        ProtocolID = UInt16(data, 40),
                        arrhythmiaDisplay = (Enum.arrhythmiaDisplay)data[42]
                    };
                case CommandList.settingRead_ABPM:
                    return new Class.Setting_ABPM
                    {
                        ABPMStart_1 = data[0],
                        ABPMEnd_1 = data[1],
                        ABPMInt_1 = data[2],
                        ABPMInt_2 = data[3],
                        HI_infPressure = UInt16(data, 4),
                        CBP_zone2_meas_off = Bit(data[6], 3),
                        CBP_zone1_meas_off = Bit(data[6], 2),
                        SW_SEL_silent = Bit(data[6], 1),
                        SW_checkhide = Bit(data[6], 0),
                        CBPInt_1 = data[7],
                        CBPInt_2 = data[8]
                    };
                case CommandList.deviceIDRead:
                    Class.DeviceID_and_Info info = new Class.DeviceID_and_Info
                    {
                        DeviceID = GlobalFunction.ByteToHexString(data.Skip(1).Take(6).ToArray(), ""),
                        ConnectType = data[7] == 0x42 ? "Bluetooth" : "USB",
                        MeasurementCount = data[9] << 16 | UInt16(data, 10)
                    };
                    // [error number][count]; 0x41-0x46 stand for errors 10-15.
                    for (int i = 12; i + 3 <= data.Length; i += 3)
                    {
                        int error = data[i] >= 0x41 && data[i] <= 0x46 ? data[i] - 0x41 + 10 : data[i];
                        if (error < info.ErrorCount.Length)
                        {
                            info.ErrorCount[error] = UInt16(data, i + 1);
                        }
                    }
                    return info;
                case CommandList.timeRead:
                    return new DateTime(2000 + data[1], data[2], data[3], data[4], data[5], data[6]);
                case CommandList.settingRead_BPM_Function:
                    return new Class.Setting_BPM_Function
                    {
                        AFib = Bit(data[0], 0),
                        CBP_algo = Bit(data[0], 1),
                        AMPM = Bit(data[0], 2),
                        CBP_CL = Bit(data[0], 3),
                        AutoTest = Bit(data[0], 4),
                        Bluetooth = Bit(data[0], 5),
                        UnitKpa = Bit(data[0], 6),
                        RS232 = Bit(data[0], 7)
                    };
                case CommandList.bluetoothnameRead:
                    return Encoding.ASCII.GetString(data);
                case CommandList.devicDecrypt:
                    return (Enum.Decrypt)data[0];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Byte 0 the format; then 4-byte groups of two samples into CBP (FF FF FF FF groups skipped)
        /// until the group 15 FE 0A 0D; the groups after it, while more than 4 bytes remain, into
        /// CalCBP.
        /// </summary>
        private static Class.Data ParseData(byte[] data)
        {
            Class.Data result = new Class.Data { Format = (Enum.DataFormat)data[0] };
            int i = 1;
            for (; i + 4 <= data.Length; i += 4)
            {
                if (data[i] == 0x15 && data[i + 1] == 0xFE && data[i + 2] == 0x0A && data[i + 3] == 0x0D)
                {
                    i += 4;
                    break;
                }
                if (data.Skip(i).Take(4).All(x => x == 0xFF))
                {
                    continue;
                }
                result.CBP.Add(UInt16(data, i));
                result.CBP.Add(UInt16(data, i + 2));
            }
            for (; data.Length - i > 4; i += 4)
            {
                result.CalCBP.Add(UInt16(data, i));
                result.CalCBP.Add(UInt16(data, i + 2));
            }
            return result;
        }

        /// <summary>
        /// The frame checksum: the sum of the bytes, kept to 16 bits.
        /// </summary>
        internal static int Checksum(IEnumerable<byte> bytes) => bytes.Sum(x => x) & 0xFFFF;

        private static int UInt16(byte[] data, int index) => data[index] << 8 | data[index + 1];

        private static bool Bit(byte value, int bit) => (value >> bit & 1) == 1;
        #endregion
    }
}

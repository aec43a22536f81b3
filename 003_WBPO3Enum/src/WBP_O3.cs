using Connection;
using Connection.Class;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace WBP_O3
{
    /// <summary>
    /// The WatchBP O3 on a Connection: its identifiers, its frame format and its reply parsing.
    /// </summary>
    public class WBP_O3 : Connection.Connection
    {
        #region Variable
        private static readonly Variable variable = new Variable(Connection.Enum.BaudRate._115200, 0x10C4, 0xEA80,
            new Variable.BLE_Information("WatchBP O3", "65520", "65521", "65522"));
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
            int sum = frame.Take(messageLength - 2).Sum(x => x) & 0xFFFF;
            if (sum != (frame[messageLength - 2] << 8 | frame[messageLength - 1]))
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

        private static object Parse(CommandList code, byte[] data)
        {
            switch (code)
            {
                case CommandList.timeRead:
                    return new DateTime(2000 + data[1], data[2], data[3], data[4], data[5], data[6]);
                default:
                    return null;
            }
        }
        #endregion
    }
}

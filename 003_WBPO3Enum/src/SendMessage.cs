using Connection.Class;
using System.Collections.Generic;
using System.Linq;

namespace WBP_O3
{
    public static class SendMessage
    {
        /// <summary>
        /// Builders of the request frames: 0x4D, 0xFF (from the host), length (command + data +
        /// checksum, big-endian), command, data, and the 16-bit sum of every byte before it.
        /// </summary>
        public static class ToCommand
        {
            #region Frame
            private static Message Frame(CommandList command, params byte[] data)
            {
                int length = 1 + data.Length + 2;
                List<byte> frame = new List<byte> { 0x4D, 0xFF, (byte)(length >> 8), (byte)length, (byte)command };
                frame.AddRange(data);
                int sum = frame.Sum(x => x);
                frame.Add((byte)(sum >> 8));
                frame.Add((byte)sum);
                return new Message((byte)command, frame.ToArray());
            }
            #endregion

            #region Time
            public static Message timeRead() => Frame(CommandList.timeRead);
            #endregion
        }
    }
}

/*
 * Builds the request frames that the host sends to the O3, one builder per command. Each builder
 * turns its arguments into data bytes and passes them to Frame. Frame adds the header, length and
 * checksum and wraps the result in a Message tagged with the command code. The checksum comes from
 * WBP_O3.Checksum, the same sum that the reply parser checks.
 */
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Text;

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
                // The length counts the command byte, the data and the two checksum bytes, but not
                // the four header and length bytes. For example, dataRead has 3 data bytes, so the
                // length is 6 and the frame is 10 bytes long.
                int length = 1 + data.Length + 2;
                List<byte> frame = new List<byte> { 0x4D, 0xFF, (byte)(length >> 8), (byte)length, (byte)command };
                frame.AddRange(data);
                // The sum covers everything so far, header included. For dataReadAll: 0x4D + 0xFF
                // + 0x00 + 0x03 + 0x00 = 0x014F, so the frame ends with 01 4F.
                int sum = WBP_O3.Checksum(frame);
                frame.Add((byte)(sum >> 8));
                frame.Add((byte)sum);
                return new Message((byte)command, frame.ToArray());
            }
            #endregion

            #region Data
            public static Message dataReadAll() => Frame(CommandList.dataReadAll);
            /// <summary>
            /// The 1-based MData.Index is sent big-endian in two bytes, so 300 becomes 01 2C.
            /// Values above 65535 lose their high bits.
            /// </summary>
            public static Message dataRead(int index, Enum.DataFormat format) => Frame(CommandList.dataRead, (byte)(index >> 8), (byte)index, (byte)format);
            public static Message DataClear() => Frame(CommandList.DataClear);
            #endregion

            #region User
            public static Message userInfoRead() => Frame(CommandList.userInfoRead);
            /// <summary>
            /// The ID's ASCII codes in 30 bytes, padded with 0x00.
            /// </summary>
            public static Message userIDWrite(string id)
            {
                byte[] bytes = new byte[30];
                // Encoding.ASCII turns non-ASCII characters into '?', and a null id throws here.
                byte[] ascii = Encoding.ASCII.GetBytes(id);
                // IDs longer than 30 bytes are cut to 30; shorter ones keep the zero padding.
                Array.Copy(ascii, bytes, Math.Min(ascii.Length, bytes.Length));
                return Frame(CommandList.userIDWrite, bytes);
            }
            #endregion

            #region Setting
            public static Message settingRead_ABPM() => Frame(CommandList.settingRead_ABPM);
            /// <summary>
            /// 15 bytes: start, end, interval 1 and 2, inflation pressure (2 bytes), flag bits, CBP
            /// interval 1 and 2, then six zeros.
            /// </summary>
            public static Message settingWrite_ABPM(Class.Setting_ABPM setting)
            {
                // The bit positions match the Bit(data[6], n) calls in Parse, so a setting that
                // was read and written back keeps its flags. For example, zone1 off plus silent
                // gives 4 | 2 = 0x06.
                byte flags = (byte)((setting.CBP_zone2_meas_off ? 8 : 0) | (setting.CBP_zone1_meas_off ? 4 : 0) | (setting.SW_SEL_silent ? 2 : 0) | (setting.SW_checkhide ? 1 : 0));
                // HI_infPressure is split big-endian, so 300 becomes 01 2C. The other values keep
                // only their low byte.
                return Frame(CommandList.settingWrite_ABPM, (byte)setting.ABPMStart_1, (byte)setting.ABPMEnd_1, (byte)setting.ABPMInt_1, (byte)setting.ABPMInt_2,
                    (byte)(setting.HI_infPressure >> 8), (byte)setting.HI_infPressure, flags, (byte)setting.CBPInt_1, (byte)setting.CBPInt_2, 0, 0, 0, 0, 0, 0);
            }
            public static Message settingRead_BPM_Function() => Frame(CommandList.settingRead_BPM_Function);
            #endregion

            #region Device
            public static Message deviceIDRead() => Frame(CommandList.deviceIDRead);
            public static Message bluetoothnameRead() => Frame(CommandList.bluetoothnameRead);
            /// <summary>
            /// The key goes out as raw ASCII with no padding, so the frame length follows the key's
            /// length.
            /// </summary>
            public static Message devicDecrypt(string key) => Frame(CommandList.devicDecrypt, Encoding.ASCII.GetBytes(key));
            #endregion

            #region Time
            public static Message timeRead() => Frame(CommandList.timeRead);
            /// <summary>
            /// Only the year's last two digits are sent. The timeRead parser adds 2000 back, so
            /// only years 2000 to 2099 survive a round trip.
            /// </summary>
            public static Message timeWrite(DateTime time) => Frame(CommandList.timeWrite, (byte)(time.Year % 100), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second);
            #endregion
        }
    }
}

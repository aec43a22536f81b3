/*
 * Static helpers used by the connection code and its subclasses: bit-array packing, hex formatting
 * for the send and receive logs, byte-pattern search, and reading reply fields encoded as ASCII
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connection
{
    public class GlobalFunction
    {
        /// <summary>
        /// Passes through the BLE library's report of whether the WinRT API is available.
        /// </summary>
        public static bool WinRT_API_Support => Bluetooth.GATT.PublicFunction.WinRT_API_Support;
        #region Bits to byte
        /// <summary>
        /// Index 0 is the most significant bit. For example, bits true,false,true give 1&lt;&lt;2 |
        /// 1&lt;&lt;0 = 5. Beyond 32 bits, C# masks the shift count to its low five bits, so high
        /// positions wrap around.
        /// </summary>
        public static int BitArrayToNumeral(BitArray binary)
        {
            int result = 0;
            int resLenth = binary.Length;
            for (int i = 0; i < resLenth; i++)
            {
                if (binary[i])
                    result |= 1 << resLenth - i - 1;
            }
            return result;
        }
        #endregion
        #region Byte
        /// <summary>
        /// A null array gives an empty string. For example, bytes 0x0A and 0xFF with "," give
        /// "0A,FF", with no delimiter after the last byte.
        /// </summary>
        public static string ByteToHexString(byte[] bytes, string Delimiter)
        {
            string returnStr = "";
            if (bytes != null)
            {
                StringBuilder stringBuilder = new StringBuilder(bytes.Length * 3);

                for (int i = 0; i < bytes.Length; i++)
                {
                    stringBuilder.Append(bytes[i].ToString("X2").PadLeft(2, '0'));
                    if (i != bytes.Length - 1)
                    {
                        stringBuilder.Append(Delimiter);
                    }
                }
                returnStr = stringBuilder.ToString();
            }
            return returnStr;
        }
        /// <summary>
        /// Searches by hex text: each byte takes 3 characters ("XX,"), so the character index
        /// divided by 3 is the byte index. A miss gives -1.
        /// </summary>
        public static int SearchArrayByArray(byte[] bigarray, byte[] littlearray)
        {
            // Matches can only land on byte boundaries, because every comma in the pattern must
            // line up with a comma in the searched text. An empty pattern matches at index 0.
            string BigArrayMD = GlobalFunction.ByteToHexString(bigarray, ",");
            string SmallArrayMD = GlobalFunction.ByteToHexString(littlearray, ",");
            int index = BigArrayMD.IndexOf(SmallArrayMD);
            if (index != -1)
                return index / 3;
            else
                return -1;
        }
        /// <summary>
        /// Reads two bytes at index as ASCII hex digits, so "3F" gives 63 and "Er" gives -1. Any
        /// other non-hex text makes Convert.ToInt32 throw.
        /// </summary>
        public static int TwoByte_ToASCII_As_HEX_To_Int(List<byte> bytes, int index)
        {
            string value = Encoding.ASCII.GetString(bytes.Skip(index).Take(2).ToArray());
            if (value == "Er")
            {
                return -1;
            }
            else
            {
                return Convert.ToInt32(value, 16);
            }
        }
        /// <summary>
        /// Same as the List overload, for arrays.
        /// </summary>
        public static int TwoByte_ToASCII_As_HEX_To_Int(byte[] bytes, int index)
        {
            string value = Encoding.ASCII.GetString(bytes.Skip(index).Take(2).ToArray());
            if (value == "Er")
            {
                return -1;
            }
            else
            {
                return Convert.ToInt32(value, 16);
            }
        }
        /// <summary>
        /// Returns up to four ASCII characters starting at index, and fewer when the data ends
        /// sooner.
        /// </summary>
        public static string FourByte_ToASCII(List<byte> bytes, int index)
        {
            string value = Encoding.ASCII.GetString(bytes.Skip(index).Take(4).ToArray());
            return value;
        }
        public static string FourByte_ToASCII(byte[] bytes, int index)
        {
            string value = Encoding.ASCII.GetString(bytes.Skip(index).Take(4).ToArray());
            return value;
        }
        #endregion
    }
}

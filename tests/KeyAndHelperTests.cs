/*
 * Checks that both public constructors reject a key CheckKey does not pass, and pins the small
 * GlobalFunction helpers on fixed inputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Connection;
using Xunit;

namespace Tests
{
    public class KeyAndHelperTests
    {
        [Fact]
        public void EveryConstructorRefusesAKeyThatCheckKeyDoesNotPass()
        {
            // Both overloads throw a plain Exception reading "Key Fail!", which is why TestO3
            // builds instances without a constructor.
            Assert.Equal("Key Fail!", Assert.Throws<Exception>(() => new WBP_O3.WBP_O3("any key")).Message);
            Assert.Equal("Key Fail!", Assert.Throws<Exception>(() => new WBP_O3.WBP_O3("any key", true)).Message);
        }

        [Fact]
        public void GlobalFunctionHelpersKeepTheirDocumentedCases()
        {
            // The bits true, false, true give 5, binary 101.
            Assert.Equal(5, GlobalFunction.BitArrayToNumeral(new BitArray(new[] { true, false, true })));

            Assert.Equal("0A,FF", GlobalFunction.ByteToHexString(new byte[] { 0x0A, 0xFF }, ","));
            Assert.Equal("", GlobalFunction.ByteToHexString(null, ","));

            Assert.Equal(2, GlobalFunction.SearchArrayByArray(new byte[] { 1, 2, 3, 4 }, new byte[] { 3, 4 }));
            Assert.Equal(-1, GlobalFunction.SearchArrayByArray(new byte[] { 1, 2, 3, 4 }, new byte[] { 9 }));

            var ascii = new List<byte>(System.Text.Encoding.ASCII.GetBytes("x1FErZZ"));
            // From index 1 "1F" reads as hex 31; the array overload gives -1 for "Er" at index 3,
            // and the list overload throws FormatException for "ZZ" at index 5.
            Assert.Equal(31, GlobalFunction.TwoByte_ToASCII_As_HEX_To_Int(ascii, 1));
            Assert.Equal(-1, GlobalFunction.TwoByte_ToASCII_As_HEX_To_Int(ascii.ToArray(), 3));
            Assert.Throws<FormatException>(() => GlobalFunction.TwoByte_ToASCII_As_HEX_To_Int(ascii, 5));

            // Four characters from index 1 give "1FEr"; from index 5 only two remain, and "ZZ"
            // comes back short instead of throwing.
            Assert.Equal("1FEr", GlobalFunction.FourByte_ToASCII(ascii, 1));
            Assert.Equal("ZZ", GlobalFunction.FourByte_ToASCII(ascii.ToArray(), 5));
        }
    }
}

/*
 * Holds shared constants for transfer sizes, an address scan range, a scan register and default
 * static and dynamic addresses, plus helpers that convert between bytes and hex text. ByteToHex
 * formats a buffer for display, HexToByte reads one byte from a short hex string, and
 * HexStringtoByteArray fills a caller-supplied array from a longer hex string and returns how many
 * bytes it wrote.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using I3CHub.Communication;

namespace I3CHub
{
    static class GeneralConfigurations
    {
        public const int MAX_BYTES_TOSEND = 150;
        public const int MAX_BYTES_TORECEIVE = 150;
        public const int SCAN_ADDR_START = 0x40;
        public const int SCAN_ADDR_STOP = 0x77;
        public const int SCAN_REGISTER = 0x0F;
        public const int DEF_STATIC_ADDR = 0x5C;
        public const int DEF_DYNAMIC_ADDR = 0x30;
        public static string HexPrefix = "0x";
        public static String ByteToHex(byte[] buffer, int len)
        {
            if (len <= 0)
                return "";
            String result = "";
            for (int i = 0; i < len; i++)
            {
                // Each byte becomes two uppercase digits and a space, so {0x0A, 0xFF} with len 2
                // gives "0A FF "; a len beyond the buffer length throws.
                result += buffer[i].ToString("X2") + " ";
            }

            return result;
        }
        public static bool HexToByte(String _stringHex, ref byte _byteOut)
        {
            if (_stringHex == null || _stringHex.Length < 1)
                return false;

            String rev = Regex.Replace(_stringHex, @"\s+", "");
            if (rev.Length > 2)
            {
                // Only the first two characters are kept, so " 1 2 3" becomes "123", then "12",
                // giving 0x12; "0x5C" keeps "0x" and fails to parse.
                rev = rev.Substring(0, 2);
            }
            uint temp;
            if (!UInt32.TryParse(rev, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out temp))
            {
                _byteOut = 0;
                return false;
            }
            // At most two hex digits are parsed, so temp is at most 0xFF and the cast loses
            // nothing.
            _byteOut = (Byte)temp;
            return true;
        }
        public static int HexStringtoByteArray(String _stringHex, ref Byte [] result)
        {
            // Every "0x" is dropped, so "0x12 0x34" gives 0x12, 0x34.
            String rev = _stringHex.Replace(HexPrefix, "").Replace(" ", "");
            rev = Regex.Replace(rev, @"\s+", "");

            // An odd digit count is padded at the front, so "123" becomes "0123" and yields 0x01,
            // 0x23.
            if (rev.Length % 2 == 1)
                rev = "0" + rev;
            int i = 0;
            for ( ; i < (rev.Length /2); i++)
            {
                int lengtoParse = 2;
                if ((2 * i + 2) > rev.Length)
                    lengtoParse = 1;
                
                uint temp;
                // A pair that is not valid hex fails the whole text with 0; result must hold at
                // least half the digit count.
                if (!UInt32.TryParse(rev.Substring(2*i, lengtoParse), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out temp))
                {
                    // Bytes already written for earlier pairs stay in result.
                    return 0;
                }
                else
                {
                    result[i] = (Byte)temp;
                }
            }
            // Empty or all-whitespace text also returns 0, the same value as a parse failure.
            return i;
        }
    }
}

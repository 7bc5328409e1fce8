/*
 * Turns a textual client address specification into the first and last address of the range it
 * covers, as byte arrays with their leading zero bytes removed. Parse picks the form by checking,
 * in order, for a slash (address plus prefix length), a colon (one IPv6 address) and a hyphen (two
 * IPv4 addresses). Anything else is a single IPv4 address that may use * in place of an octet.
 * Prefix ranges are computed by MinValue and MaxValue through Mask.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Obrotro.GroupPolicy.Utilities
{
    public static class IPRange
    {
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#"),
         SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        public static void Parse(string range, out byte[] start, out byte[] end)
        {
            #region Sanity checks

            // Null or empty input fails here with the resource message, before any parsing.
            if (String.IsNullOrEmpty(range))
            {
                throw new ArgumentException(Properties.Resources.ClientIPErrorEmptyString);
            }

            #endregion

            int iMaskSplit = range.IndexOf('/');

            #region IPv6

            // Any input with a slash takes this branch, whether the address before it is IPv4 or
            // IPv6; a non-numeric prefix length makes Int32.Parse throw a FormatException.
            if (iMaskSplit != -1)
            {
                int mask = Int32.Parse(range.Substring(iMaskSplit + 1), CultureInfo.CurrentCulture);
                byte[] address = IPAddress.Parse(range.Substring(0, iMaskSplit)).GetAddressBytes();
                start = IPRange.MinValue(address, mask);
                end = IPRange.MaxValue(address, mask);
            }
            else if (range.Contains(':') == true)
            {
                // A colon without a slash means a single address, so start and end share one
                // array.
                start = end = IPRange.ToBytes(range);
            }

            #endregion

            #region Range
            else if ((iMaskSplit = range.IndexOf('-')) != -1)
            {
                // Splits at the first hyphen; each side must be four plain dotted numbers, with no
                // wildcard allowed.
                string addr1 = range.Substring(0, iMaskSplit);
                string addr2 = range.Substring(iMaskSplit + 1);

                IPRange.ValidateIPv4(addr1, false);
                IPRange.ValidateIPv4(addr2, false);

                start = IPRange.ToBytes(addr1);
                end = IPRange.ToBytes(addr2);
            }
            #endregion
            #region IPv4
            else
            {
                // The regex checks only the shape, one to three digits or * per octet; values
                // above 255 pass it and are left to IPAddress.Parse in ToBytes.
                IPRange.ValidateIPv4(range, true);

                if (range.Contains('*'))
                {
                    // Looks at everything from the first * onward, so 10.1.*.* passes this check
                    // while 10.*.3.4 does not.
                    if (range.SkipWhile(c => c != '*').Any(Char.IsDigit))
                    {
                        // A digit after a wildcard is not a valid address pattern.
                        IPAddress.Parse(range); // this will throw an exception
                    }
                    start = IPRange.ToBytes(range.Replace('*', '0'));
                    end = IPRange.ToBytes(range.Replace("*", "255"));
                }
                else
                {
                    start = end = IPRange.ToBytes(range);
                }
            }
        }
        #endregion

        private static void ValidateIPv4(string ip, bool allowWildcard)
        {
            string p;
            if (allowWildcard)
            {
                p = @"^([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)\.([0-9]{1,3}|\*)$";
            }
            else
            {
                p = @"^([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})\.([0-9]{1,3})$";
            }

            if (!Regex.IsMatch(ip, p))
            {
                throw new ArgumentException(Properties.Resources.ClientIPErrorInvalid);
            }
        }

        private static byte[] ToBytes(string address)
        {
            // This will strip off 0 prefixes, so we let empty arrays through here...

            return IPAddress.Parse(address).GetAddressBytes().SkipWhile(b => b == 0).ToArray();
        }

        private static byte[] MinValue(byte[] address, int mask)
        {
            return Mask(address, mask/8, b => b & (0xff << (8 - (mask%8))), 0x00);
        }

        private static byte[] MaxValue(byte[] address, int mask)
        {
            return Mask(address, mask/8, b => b | (0xff >> (mask%8)), 0xff);
        }

        /// <summary>
        /// The first wholeBytes bytes are copied unchanged. If the mask covers the whole array,
        /// nothing else is touched. Leading zero bytes are dropped from the result, as ToBytes
        /// drops them.
        /// </summary>
        private static byte[] Mask(byte[] address, int wholeBytes, Func<byte, int> maskMiddle, byte fill)
        {
            var result = new byte[address.Length];

            Array.Copy(address, result, wholeBytes);

            if (wholeBytes < result.Length)
            {
                // maskMiddle works on int, so the cast back to byte keeps only the low eight bits.
                result[wholeBytes] = (byte) maskMiddle(address[wholeBytes]);

                for (int i = wholeBytes + 1; i < result.Length; ++i)
                {
                    result[i] = fill;
                }
            }

            return result.SkipWhile(b => b == 0).ToArray();
        }
    }
}

/*
 * Checks that IPRange.Parse turns CIDR, single-address, dash-range and wildcard notation into
 * start and end bytes, compared as hyphenated hex. It also checks the exceptions raised for bad
 * notation.
 */
using System;
using Xunit;

namespace Obrotro.GroupPolicy.Utilities.Tests
{
    public class IPRangeTests
    {
        [Theory]
        [InlineData("192.168.1.77/24", "C0-A8-01-00", "C0-A8-01-FF")]
        [InlineData("0.0.1.0/24", "01-00", "01-FF")]
        [InlineData("::1", "01", "01")]
        [InlineData("10.0.0.1-10.0.1.9", "0A-00-00-01", "0A-00-01-09")]
        [InlineData("10.1.*.*", "0A-01-00-00", "0A-01-FF-FF")]
        [InlineData("0.0.1.2", "01-02", "01-02")]
        public void ParseGivesStartAndEnd(string range, string expectedStart, string expectedEnd)
        {
            byte[] start, end;
            IPRange.Parse(range, out start, out end);

            Assert.Equal(expectedStart, BitConverter.ToString(start));
            Assert.Equal(expectedEnd, BitConverter.ToString(end));
        }

        /// <summary>
        /// A dash range ending in a wildcard is rejected as not valid. A three-part address throws
        /// ArgumentException, while a wildcard before a number or an octet over 255 throws
        /// FormatException.
        /// </summary>
        [Fact]
        public void ParseRejectsBadNotation()
        {
            byte[] start, end;
            Assert.Equal("The client IP address is empty.",
                Assert.Throws<ArgumentException>(() => IPRange.Parse("", out start, out end)).Message);
            Assert.Equal("The client IP address is not valid.",
                Assert.Throws<ArgumentException>(() => IPRange.Parse("10.0.0.1-10.0.0.*", out start, out end)).Message);
            Assert.Throws<ArgumentException>(() => IPRange.Parse("10.0.0", out start, out end));
            Assert.Throws<FormatException>(() => IPRange.Parse("10.*.0.1", out start, out end));
            Assert.Throws<FormatException>(() => IPRange.Parse("10.0.0.256", out start, out end));
        }
    }
}

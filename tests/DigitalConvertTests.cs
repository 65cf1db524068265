/*
 * Checks that DigitalConvert's ToInt and ToString return the given fallback for null, empty,
 * non-numeric or NaN input, and convert plain values.
 */
using Solredex.CC.DigitalHelper;
using Xunit;

namespace Solredex.CC.Tests
{
    public class DigitalConvertTests
    {
        [Fact]
        public void WhatDoesNotConvertGivesTheFallback()
        {
            Assert.Equal(3, DigitalConvert.ToInt("3", 0));
            // A double is expected to be truncated, so 120.4 gives 120.
            Assert.Equal(120, DigitalConvert.ToInt(120.4, 0));
            Assert.Equal(0, DigitalConvert.ToInt("", 0));
            Assert.Equal(-1, DigitalConvert.ToInt("页", -1));
            Assert.Equal(-1, DigitalConvert.ToInt(double.NaN, -1));
            Assert.Equal(-1, DigitalConvert.ToInt(null, -1));
            Assert.Equal("", DigitalConvert.ToString(null, ""));
            Assert.Equal("3", DigitalConvert.ToString(3, ""));
        }
    }
}

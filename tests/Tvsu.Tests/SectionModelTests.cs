/*
 * Checks how SectionModel parses model strings: NT, an optional architecture, then up to four
 * dot-separated fields for major, minor, product type and suite mask, with -1 for any that are
 * absent or empty. A bad prefix, an unknown architecture or an unreadable number stops the parse,
 * leaving the remaining fields at -1. The parameterless constructor is compared with this
 * machine's OS.
 */
using System;
using System.Runtime.InteropServices;
using Tvsu.GenericPackageInstaller;
using Xunit;

namespace Tvsu.Tests
{
    public class SectionModelTests
    {
        [Theory]
        [InlineData("NT", "", -1, -1, -1, -1)]
        [InlineData("NTx86", "x86", -1, -1, -1, -1)]
        [InlineData("ntAMD64.6.1", "AMD64", 6, 1, -1, -1)]
        [InlineData("NT.10.0.0x3.0x110", "", 10, 0, 3, 0x110)]
        [InlineData("NTia64.5.2.3.272", "ia64", 5, 2, 3, 272)]
        [InlineData("NT..1", "", -1, 1, -1, -1)]
        [InlineData("NT.6..1", "", 6, -1, 1, -1)]
        public void ParsesModelStrings(string model, string arch, int major, int minor, int productType, int suiteMask)
        {
            var section = new SectionModel(model);
            Assert.Equal(arch, section.Architecture);
            Assert.Equal(major, section.MajorVersion);
            Assert.Equal(minor, section.MinorVersion);
            Assert.Equal(productType, section.ProductType);
            Assert.Equal(suiteMask, section.SuiteMask);
        }

        [Theory]
        [InlineData("XP.5", "", -1)]
        [InlineData("NTarm.6", "arm", -1)]
        [InlineData("NT.six.1", "", -1)]
        [InlineData("NTx86.6.1.0xZZ", "x86", 6)]
        public void BadValuesStopTheParse(string model, string arch, int major)
        {
            var section = new SectionModel(model);
            Assert.Equal(arch, section.Architecture);
            Assert.Equal(major, section.MajorVersion);
            Assert.Equal(-1, section.ProductType);
            Assert.Equal(-1, section.SuiteMask);
        }

        [Fact]
        public void DescribesThisPC()
        {
            var section = new SectionModel();
            // The machine's own architecture is lower-case amd64 or x86, chosen from the 64-bit OS
            // flag.
            Assert.Equal(System.Environment.Is64BitOperatingSystem ? "amd64" : "x86", section.Architecture);
            Assert.Equal(System.Environment.OSVersion.Version.Major, section.MajorVersion);
            Assert.Equal(System.Environment.OSVersion.Version.Minor, section.MinorVersion);
            Assert.Equal(1, section.ProductType);
        }
    }
}

/*
 * Checks that Edid.Parse reads a hand-built 128-byte block and turns down null, short or
 * headerless input. Block() gives the baseline, and each test zeroes a few of its bytes to reach
 * one case.
 */
using BririDor.Hardware.Windows;
using Xunit;

namespace BririDor.Hardware.Tests
{
    public class EdidTests
    {
        /// <summary>
        /// "DEL", 1920×1080 with 280/45 blanking at 148.5 MHz (60 Hz), 344×194 mm, 34×19 cm.
        /// </summary>
        private static byte[] Block()
        {
            var b = new byte[128];
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }.CopyTo(b, 0);
            b[8] = 0x10; b[9] = 0xAC;
            // The centimetre size, used only once the millimetre size from the timing descriptor
            // is zeroed.
            b[21] = 34; b[22] = 19;
            new byte[] { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40 }.CopyTo(b, 54);
            b[66] = 0x58; b[67] = 0xC2; b[68] = 0x10;
            return b;
        }

        [Fact]
        public void ParsesVendorTimingAndSize()
        {
            var e = Edid.Parse(Block());
            Assert.Equal("DEL", e.VendorPnpId);
            Assert.Equal(1920, e.HActive);
            Assert.Equal(1080, e.VActive);
            // The named timing gives 148,500,000 / (2200 × 1125) = 60 exactly, so an exact double
            // comparison holds.
            Assert.Equal(60.0, e.RefreshHz);
            Assert.Equal(344, e.WidthMm);
            Assert.Equal(194, e.HeightMm);
        }

        [Fact]
        public void SizeFallsBackToCentimetresThenToNone()
        {
            var b = Block();
            b[66] = b[67] = b[68] = 0;
            // With the millimetre bytes zeroed, 34 cm becomes 340 mm.
            Assert.Equal(340, Edid.Parse(b).WidthMm);
            Assert.Equal(190, Edid.Parse(b).HeightMm);

            // With both size sources zero, the size is null, not 0.
            b[21] = b[22] = 0;
            Assert.Null(Edid.Parse(b).WidthMm);
            Assert.Null(Edid.Parse(b).HeightMm);
        }

        [Fact]
        public void RejectsMissingShortOrHeaderlessData()
        {
            Assert.Null(Edid.Parse(null));
            // Any block shorter than 128 bytes gives null.
            Assert.Null(Edid.Parse(new byte[100]));
            var b = Block();
            b[1] = 0;
            Assert.Null(Edid.Parse(b));
        }
    }
}

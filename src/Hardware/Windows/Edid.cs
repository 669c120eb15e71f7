using System;

namespace BririDor.Hardware.Windows
{
    /// <summary>
    /// The parts of a 128-byte EDID base block the display collector uses.
    /// </summary>
    internal sealed class Edid
    {
        private static readonly byte[] Header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
        private const int FirstTiming = 54;

        public string VendorPnpId;
        public int HActive, VActive;
        public double? RefreshHz;
        public int? WidthMm, HeightMm;

        /// <summary>
        /// Null for null, short or headerless data.
        /// </summary>
        public static Edid Parse(byte[] b)
        {
            if (b == null || b.Length < 128) return null;
            for (int i = 0; i < Header.Length; i++)
                if (b[i] != Header[i]) return null;

            // Three 5-bit letters, big-endian, 1 = 'A'.
            int id = b[8] << 8 | b[9];
            var e = new Edid
            {
                VendorPnpId = new string(new[] { Letter(id >> 10), Letter(id >> 5), Letter(id) }),
            };

            // A zero pixel clock means the first descriptor is not a detailed timing.
            int t = FirstTiming;
            int pixelClock10kHz = b[t] | b[t + 1] << 8;
            if (pixelClock10kHz > 0)
            {
                e.HActive = b[t + 2] | (b[t + 4] & 0xF0) << 4;
                int hBlank = b[t + 3] | (b[t + 4] & 0x0F) << 8;
                e.VActive = b[t + 5] | (b[t + 7] & 0xF0) << 4;
                int vBlank = b[t + 6] | (b[t + 7] & 0x0F) << 8;
                long total = (long)(e.HActive + hBlank) * (e.VActive + vBlank);
                if (total > 0) e.RefreshHz = Math.Round(pixelClock10kHz * 10000.0 / total, 2);

                int w = b[t + 12] | (b[t + 14] & 0xF0) << 4;
                int h = b[t + 13] | (b[t + 14] & 0x0F) << 8;
                if (w > 0 && h > 0) { e.WidthMm = w; e.HeightMm = h; }
            }
            // Otherwise the screen size in whole centimetres from the basic parameters.
            if (e.WidthMm == null && b[21] > 0 && b[22] > 0)
            {
                e.WidthMm = b[21] * 10;
                e.HeightMm = b[22] * 10;
            }
            return e;
        }

        private static char Letter(int v) => (char)('A' - 1 + (v & 0x1F));
    }
}

/*
 * Checks that FITS.read rejects files it cannot show with set messages, opens a file another
 * process holds open for reading, and parses a decimal BZERO under any thread culture. WriteFits,
 * shared with LoadImagesTests, builds each file as one 2880-byte header block followed by
 * big-endian 16-bit samples.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace AstroBlinker.Tests
{
    public class FITSTests
    {
        /*
         * A 16-bit FITS image with BZERO 32768: discs of radius 5 at full scale on a ground at zero
         */
        internal static void WriteFits(string fileName, int width, int height, IEnumerable<Point> discs,
            int bitpix = 16, int naxis = 2, bool end = true, int missingBytes = 0, string bzero = "32768")
        {
            // Keywords take 8 characters, and values are right-aligned in 20 after '= ', ending at
            // column 30 of each 80-character card.
            var cards = new List<string> { "SIMPLE  =                    T", "BITPIX  = " + bitpix.ToString().PadLeft(20),
                "NAXIS   = " + naxis.ToString().PadLeft(20), "NAXIS1  = " + width.ToString().PadLeft(20),
                "NAXIS2  = " + height.ToString().PadLeft(20), "BZERO   = " + bzero.PadLeft(20) };
            if (end)
                cards.Add("END");
            // PadRight only lengthens, so the data starts at byte 2880 only while the cards fit
            // one block, which holds at most 36.
            var bytes = new List<byte>(Encoding.ASCII.GetBytes(string.Concat(cards.Select(c => c.PadRight(80))).PadRight(2880)));
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    bool lit = discs.Any(d => (d.X - x) * (d.X - x) + (d.Y - y) * (d.Y - y) <= 25);
                    // Big-endian 0x7FFF is 32767, and adding BZERO 32768 gives 65535; 0x8000 is
                    // -32768, giving 0.
                    bytes.AddRange(lit ? new byte[] { 0x7F, 0xFF } : new byte[] { 0x80, 0x00 });
                }
            // missingBytes cuts the data short to trip the size check.
            File.WriteAllBytes(fileName, bytes.Take(bytes.Count - missingBytes).ToArray());
        }

        [Theory]
        [InlineData(8, 2, true, 0, "BITPIX must be 16")]
        [InlineData(16, 3, true, 0, "NAXIS must be 2")]
        [InlineData(16, 2, false, 0, "END keyword not found before end of file")]
        [InlineData(16, 2, true, 2, "Data size given by NAXIS1 and NAXIS2 exceeds file length")]
        public void ReadRejectsWhatItCannotShow(int bitpix, int naxis, bool end, int missingBytes, string message)
        {
            string fileName = Path.GetTempFileName();
            // Each row breaks one rule on a 40x30 image; the last drops two bytes, which is one
            // sample.
            WriteFits(fileName, 40, 30, new Point[0], bitpix, naxis, end, missingBytes);

            Exception e = Assert.Throws<Exception>(() => new FITS().read(fileName));
            Assert.Equal(message, e.Message);
            File.Delete(fileName);
        }

        [Fact]
        public void ReadNeedsNoWriteAccess()
        {
            string fileName = Path.GetTempFileName();
            WriteFits(fileName, 40, 30, new Point[0]);

            // Another program holds the file open and lets others only read it.
            using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                new FITS().read(fileName);
            File.Delete(fileName);
        }

        [Fact]
        public void ADecimalBzeroIsReadWithItsPeriodInAnyCulture()
        {
            string fileName = Path.GetTempFileName();
            WriteFits(fileName, 40, 30, new[] { new Point(20, 15) }, bzero: "32768.0");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so '32768.0' must be parsed
            // without the thread culture for the disc to come out as 255 and the ground as 0.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                FITS fits = new FITS();
                fits.read(fileName);
                using (Bitmap bitmap = fits.CreateBitmap())
                    Assert.Equal("255 0", bitmap.GetPixel(20, 15).R + " " + bitmap.GetPixel(0, 0).R);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(fileName);
            }
        }
    }
}

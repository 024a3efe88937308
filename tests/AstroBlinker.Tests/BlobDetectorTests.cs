using System.Drawing;
using System.Linq;
using Xunit;

namespace AstroBlinker.Tests
{
    public class BlobDetectorTests
    {
        [Theory]
        // Lone pixels on every other row and column each take a label; the one in a corner is left out.
        [InlineData("#.#.#.|......|#.#.#.|......|#.#.#.|......", "1,1,1,1,1,1,1,1")]
        // One blob, whose second label is joined to the first and later reached again through the third.
        [InlineData(".........|.......#.|.#...#.#.|.#.##.#..|..###.##.|.........", "13")]
        public void EachBlobOfLitPixelsIsFoundOnce(string rows, string pixelCounts)
        {
            string[] lines = rows.Split('|');
            using (Bitmap bitmap = new Bitmap(lines[0].Length, lines.Length))
            {
                for (int y = 0; y < lines.Length; y++)
                    for (int x = 0; x < lines[y].Length; x++)
                        bitmap.SetPixel(x, y, lines[y][x] == '#' ? Color.White : Color.Black);

                var blobs = BlobDetector.detectBlobs(bitmap, 0.5, 1, -1, 1);
                Assert.Equal(pixelCounts, string.Join(",", blobs.Select(b => b.pixelCount)));
            }
        }
    }
}

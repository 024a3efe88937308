/*
 * Checks the two save buttons: after a match, the GIF holds image A then the composite and loops
 * forever, and the PNG equals the composite; before any match, the GIF button writes nothing and
 * shows a message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace AstroBlinker.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveGifWritesImageAThenTheCompositeLooping()
        {
            using (FormDriver driver = new FormDriver())
            {
                Assert.True(driver.MatchTurnedPair(FormDriver.StarField(40)));
                string fileName = Path.Combine(driver.Dir, "pair.gif");
                driver.Paths.Enqueue(fileName);

                driver.Call("buttonSaveGif_Click", null, EventArgs.Empty);

                Bitmap imageA = (Bitmap)driver.View("imageViewA").getImage();
                Bitmap composite = (Bitmap)FormDriver.Field(driver.Form, "transformedBitmap");
                using (Image gif = Image.FromFile(fileName))
                {
                    Assert.Equal(2, gif.GetFrameCount(FrameDimension.Time));
                    gif.SelectActiveFrame(FrameDimension.Time, 0);
                    // The first frame matches image A within the tolerance of 40 per channel.
                    Assert.Equal(0, FormDriver.Differences(new Bitmap(gif), imageA));
                    gif.SelectActiveFrame(FrameDimension.Time, 1);
                    int differences = FormDriver.Differences(new Bitmap(gif), composite);
                    // GIF frames hold at most 256 colours, so the composite may still differ from
                    // its frame, but in under a tenth of the pixels where it differs from image A.
                    Assert.True(differences < FormDriver.Differences(imageA, composite) / 10, differences + " pixels differ");
                }
                string bytes = BitConverter.ToString(File.ReadAllBytes(fileName));
                // After NETSCAPE2.0 come sub-block length 3, index 1 and a loop count of 0, low
                // byte first.
                Assert.Contains("4E-45-54-53-43-41-50-45-32-2E-30-03-01-00-00", bytes); // NETSCAPE2.0, loop forever
                // A graphic control extension whose delay byte is 0x21, which is 33; the encoder
                // divides milliseconds by 10.
                Assert.Contains("21-F9-04-00-21-00", bytes); // 33 hundredths of a second
            }
        }

        [Fact]
        public void SaveGifBeforeAMatchWritesNothing()
        {
            using (FormDriver driver = new FormDriver())
            {
                driver.Call("buttonSaveGif_Click", null, EventArgs.Empty);

                Assert.Equal(new[] { "Transformed bitmap is null" }, driver.Messages);
                Assert.Empty(Directory.GetFiles(driver.Dir));
            }
        }

        [Fact]
        public void SaveTransformedBWritesTheComposite()
        {
            using (FormDriver driver = new FormDriver())
            {
                Assert.True(driver.MatchTurnedPair(FormDriver.StarField(40)));
                string fileName = Path.Combine(driver.Dir, "composite.png");
                driver.Paths.Enqueue(fileName);

                driver.Call("buttonSaveTransformed_Click", null, EventArgs.Empty);

                using (Bitmap saved = new Bitmap(fileName))
                    Assert.Equal(0, FormDriver.Differences(saved, (Bitmap)FormDriver.Field(driver.Form, "transformedBitmap")));
            }
        }
    }
}

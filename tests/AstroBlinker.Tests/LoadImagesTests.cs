/*
 * Drives Form1 end to end through FormDriver: AutoMatch on a star field and its copy turned by 4
 * degrees, AutoMatch with a starless Image B, and LoadImages on FITS files chosen through the file
 * dialogs.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace AstroBlinker.Tests
{
    public class LoadImagesTests
    {
        [Fact]
        public void TurnedPairIsAlignedOntoImageAAndBlinked()
        {
            using (FormDriver driver = new FormDriver())
            {
                var stars = FormDriver.StarField(40);
                Assert.True(driver.MatchTurnedPair(stars));

                Bitmap composite = (Bitmap)FormDriver.Field(driver.Form, "transformedBitmap");
                Bitmap imageB = (Bitmap)driver.View("imageViewB").getImage();
                // Every star of A lies on a bright pixel of the composite, while fewer than 10 do
                // in the unaligned B, so the composite is B mapped onto A.
                Assert.All(stars, s => Assert.True(composite.GetPixel((int)s.X, (int)s.Y).R > 200));
                Assert.True(stars.Count(s => imageB.GetPixel((int)s.X, (int)s.Y).R > 200) < 10);

                ImageView blink = driver.View("imageViewBlink");
                // The blink view holds image A and the composite as its two images.
                Assert.Same(driver.View("imageViewA").getImage(), FormDriver.Field(blink, "image"));
                Assert.Same(composite, FormDriver.Field(blink, "image2"));
                // The rotation is read from the log in the current culture's number format; Turned
                // rotates by 4 degrees, so 3.8 to 4.2 is accepted.
                string theta = Regex.Match(driver.Log, @"Ideal transformation: (\S+)° rotation").Groups[1].Value;
                Assert.InRange(double.Parse(theta, CultureInfo.CurrentCulture), 3.8, 4.2);
            }
        }

        [Fact]
        public void BlackImageBStopsBeforeMatching()
        {
            using (FormDriver driver = new FormDriver())
            {
                driver.View("imageViewA").setImage(FormDriver.DrawStars(640, 480, FormDriver.StarField(40)));
                driver.View("imageViewB").setImage(FormDriver.DrawStars(640, 480, new PointF[0]));

                // A black Image B has no blobs: AutoMatch returns false, shows one message and
                // leaves transformedBitmap null.
                Assert.False((bool)driver.Call("AutoMatch"));
                Assert.Equal(new[] { "No stars detected in Image B" }, driver.Messages);
                Assert.Null(FormDriver.Field(driver.Form, "transformedBitmap"));
            }
        }

        [Fact]
        public void FitsFilesLoadGrayAndMatch()
        {
            using (FormDriver driver = new FormDriver())
            {
                var discs = new[] { new Point(30, 30), new Point(150, 40), new Point(90, 100), new Point(40, 120), new Point(170, 130) };
                string fileName = Path.Combine(driver.Dir, "field.Fits");
                FITSTests.WriteFits(fileName, 200, 160, discs);
                driver.Paths.Enqueue(fileName);
                // One path is queued for each of the two open dialogs, so both images load the
                // same file.
                driver.Paths.Enqueue(fileName);

                driver.Call("LoadImages");

                Bitmap imageA = (Bitmap)driver.View("imageViewA").getImage();
                // Full-scale disc pixels show white and the ground black; (90, 110) is 10 pixels
                // below a disc centre, outside its radius of 5.
                Assert.Equal(Color.FromArgb(255, 255, 255, 255), imageA.GetPixel(90, 100));
                Assert.Equal(Color.FromArgb(255, 0, 0, 0), imageA.GetPixel(90, 110));
                Assert.Equal(5, driver.View("imageViewA").blobs.Count);
                Assert.Empty(driver.Messages);
                Assert.Equal("Blink", ((TabControl)FormDriver.Field(driver.Form, "tabControl1")).SelectedTab.Text);
            }
        }
    }
}

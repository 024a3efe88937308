/*
 * Checks that when ImageView.loadImage fails on a missing file after a good load, getImage returns
 * null rather than the earlier image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace AstroBlinker.Tests
{
    public class ImageViewTests
    {
        [Fact]
        public void AFailedLoadLeavesNoDisposedImageToPaint()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "astroblinker-view.png");
            // The 8x8 PNG gives the view a first image to replace.
            using (Bitmap bitmap = new Bitmap(8, 8))
                bitmap.Save(fileName, ImageFormat.Png);
            using (ImageView view = new ImageView())
            {
                view.loadImage(fileName);

                Assert.ThrowsAny<Exception>(() => view.loadImage(fileName + ".missing"));
                Assert.Null(view.getImage());
            }
            File.Delete(fileName);
        }
    }
}

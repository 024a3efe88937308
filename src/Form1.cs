/*
 * Main window that loads two images, aligns B onto A by matching stars, and shows, blinks and
 * saves the result. LoadImages resets the views, asks for A and then B, and calls AutoMatch.
 * AutoMatch detects stars in both views, measures the distances between stars, links the stars of
 * A to the stars of B, and turns the translation and rotation it gets into a matrix that maps
 * three corners of B. It stores those corners in the transformation field. createTransformedBitmap
 * reads them to draw B over A, and the two save handlers need the transformedBitmap that this
 * produces.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Gif.Components;

namespace AstroBlinker
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// This factor scales an image's size into the largest star distance passed to
        /// CalculateBlobDistances.
        /// </summary>
        private const double DBL_DistanceConstraintFactor = 0.9;

        private const String STR_DidNotCalculateAnyInterStarDistancesInImageA = "Did not calculate any inter star distances in Image A";
        private const String STR_DidNotCalculateAnyInterStarDistancesInImageB = "Did not calculate any inter star distances in Image B";
        private const String STR_DidNotMatchAnyStarsInImageAWithImageB = "Did not match any stars in Image A with Image B.";
        private const String STR_UnableToCalculateIdealTransformationBetwenImageA = "Unable to calculate ideal transformation betwen Image A and Image B.";

        /// <summary>
        /// offset and rotation keep the raw values for reference. bitmapPoints holds the
        /// transformed top-left, top-right and bottom-left corners of B, the parallelogram that
        /// Graphics.DrawImage maps B into.
        /// </summary>
        internal class Transformation
        {
            public PointF offset {get;set;}
            public float rotation {get;set;}
            public Matrix TransformationMatrix {get;set;}
            public PointF[] bitmapPoints {get;set;}
        }

        /// <summary>
        /// This is a copy of A with transformed B drawn over it. AutoMatch sets it to null and it
        /// stays null until createTransformedBitmap succeeds, so both save handlers check it first.
        /// </summary>
        private Bitmap transformedBitmap;
        private Transformation transformation;
        private bool doBlink = true;
		public Form1()
		{
			InitializeComponent();
            // The assembly version is appended to the designer title.
            Text += " - version " + this.GetType().Assembly.GetName().Version;
		}

        private void addInfo(string info) {
            // Each message goes on its own line, and reset replaces the whole text with "reset".
            this.textBoxInfo.Text += Environment.NewLine + info;
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
        }

        /// <summary>
        /// All three views are reset before the dialogs open, so old images and stars are gone even
        /// if loading stops early.
        /// </summary>
        private void LoadImages() {
            reset();

            // Load Image A
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Open Image A";
            // Cancelling either dialog closes the whole form, not just this load.
            if (ofd.ShowDialog() != DialogResult.OK) {
                Close();
                return;
            }
            imageViewA.setImage(loadImage(ofd.FileName), null);
            addInfo("Image A = " + ofd.FileName);

            // Load Image B
            ofd.Title = "Open Image B";
            if (ofd.ShowDialog() != DialogResult.OK) {
                Close();
                return;
            }
            imageViewB.setImage(loadImage(ofd.FileName), null);
            addInfo("Image B = " + ofd.FileName);

            // On success the Blink tab is shown, and otherwise the Information tab, which holds
            // the reason for the failure.
            if (AutoMatch()) {
                tabControl1.SelectedTab = tabPageBlink;
            } else {
                tabControl1.SelectedTab = tabPageInfo;
            }
        }

        private Image loadImage(string fileName) {
            // FITS files are read as 16-bit gray data; every other file is left to Image.FromFile.
            switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant()) {
                case ".fits":
                case ".fit":
                case ".fts":
                    FITS fits = new FITS();
                    fits.read(fileName);
                    return fits.CreateBitmap();
                default:
                    return Image.FromFile(fileName);
            }
        }

        private void reset() {
            this.textBoxInfo.Text = "reset";
            imageViewA.reset();
            imageViewB.reset();
            imageViewBlink.reset();
        }

        /// <summary>
        /// This draws B onto a copy of A through the three transformed corners and outlines B's
        /// footprint in dark red. With no transformation it leaves transformedBitmap null and
        /// changes nothing else.
        /// </summary>
        private void createTransformedBitmap() {
            //
            // Make the bitmapA the basis for the transformedBitmap
            //
            transformedBitmap = null;
            Transformation tr = transformation;

            if (tr == null) {
                return;
            }

            transformedBitmap = new Bitmap(imageViewA.getImage());

            using (Graphics graphics = Graphics.FromImage(transformedBitmap)) {
                graphics.DrawImage(imageViewB.getImage(), tr.bitmapPoints);

                using (Pen pen = new Pen(Color.DarkRed)) {
                    PointF p0 = tr.bitmapPoints[0];
                    PointF p1 = tr.bitmapPoints[1];
                    PointF p2 = tr.bitmapPoints[2];
                    // The fourth corner completes the parallelogram as p1 + p2 - p0. For example,
                    // p0 (0,0), p1 (100,10) and p2 (-10,80) give p3 (90,90).
                    PointF p3 = new PointF(p2.X + p1.X - p0.X, p1.Y + p2.Y - p0.Y);
                    graphics.DrawLine(pen, p0, p1);
                    graphics.DrawLine(pen, p0, p2);
                    graphics.DrawLine(pen, p1, p3);
                    graphics.DrawLine(pen, p2, p3);
                }
            }
            // The blink view gets plain A together with the composite and has blinking turned on.
            imageViewBlink.setImage(imageViewA.getImage(), transformedBitmap);
            imageViewBlink.SetBlink(true);
        }

        /// <summary>
        /// Unlike createTransformedBitmap, this draws B alone, transformed onto a canvas the size
        /// of A.
        /// </summary>
        private Bitmap GetTransformedBitmap_B() {

            Transformation tr = transformation;
            if (tr == null) {
                return null;
            }

            int w = imageViewA.getImage().Width;
            int h = imageViewA.getImage().Height;
            Bitmap transformedBitmap = new Bitmap(w, h);

            using (Graphics graphics = Graphics.FromImage(transformedBitmap)) {

                using (SolidBrush brush = new SolidBrush(Color.Black)) {
                    // The black fill keeps the area outside B's parallelogram black rather than
                    // the transparent default of a new Bitmap.
                    graphics.FillRectangle(brush, 0, 0, w, h);
                    graphics.DrawImage(imageViewB.getImage(), tr.bitmapPoints);
                }
            }

            return transformedBitmap;
        }

        /// <summary>
        /// The match runs as a chain of stages. Each stage that fails writes to the info text,
        /// shows a message box and returns false, with the blink view cleared and transformedBitmap
        /// null. True comes only after the transformation is stored and drawn.
        /// </summary>
        private bool AutoMatch() {
            imageViewBlink.setImage(null, null);

            transformedBitmap = null;
            if (imageViewA.getImage() == null || imageViewB.getImage() == null) {
                if (imageViewA.getImage() == null) {
                    addInfo("Image A is null.");
                }
                if (imageViewB.getImage() == null) {
                    addInfo("Image B is null.");
                }
                MessageBox.Show("Image A and/or Image B are null!");
                return false;
            }

            // DETECT STARS IN IMAGE A
            addInfo("Detecting stars in Image A.");
            String err;
            // AutoDetectStars fills the view's blobs list, and its error text is logged whether or
            // not stars were found.
            imageViewA.AutoDetectStars(out err);
            addInfo(err);
            if (imageViewA.blobs == null || imageViewA.blobs.Count == 0) {
                addInfo("no stars detected in Image A.");
                MessageBox.Show("No stars detected in Image A");
                return false;
            }
            addInfo("Detected " + imageViewA.blobs.Count + " stars in Image A");

            // DETECT STARS IN IMAGE B
            addInfo("Detecting stars in Image B.");
            imageViewB.AutoDetectStars(out err);
            addInfo(err);
            if (imageViewB.blobs == null || imageViewB.blobs.Count == 0) {
                addInfo("no stars detected in Image B.");
                MessageBox.Show("No stars detected in Image B");
                return false;
            }
            addInfo("Detected " + imageViewB.blobs.Count + " stars in Image B");

            // CALCULATE DISTANCES BETWEEN STARS IN IMAGE A
            double distanceConstraintA = Math.Max(imageViewA.getImage().Width, imageViewA.getImage().Height); 
            // The longer side of A scaled by DBL_DistanceConstraintFactor caps which star pairs are
            // measured. A 4000x3000 image gives 4000 * 0.9 = 3600 pixels.
            var blobDistancesA = BlobDistances.CalculateBlobDistances(imageViewA.blobs, distanceConstraintA * DBL_DistanceConstraintFactor);
            if (blobDistancesA == null || blobDistancesA.Count == 0) {
                addInfo(STR_DidNotCalculateAnyInterStarDistancesInImageA);
                MessageBox.Show(STR_DidNotCalculateAnyInterStarDistancesInImageA);
                return false;
            }
            addInfo("Calculated " + blobDistancesA.Count + " inter star distances in Image A");

            // CALCULATE DISTANCES BETWEEN STARS IN IMAGE B
            double distanceConstraintB = Math.Min(imageViewB.getImage().Width, imageViewB.getImage().Height); 
            var blobDistancesB = BlobDistances.CalculateBlobDistances(imageViewB.blobs, distanceConstraintB * DBL_DistanceConstraintFactor);
            if (blobDistancesB == null || blobDistancesB.Count == 0) {
                addInfo(STR_DidNotCalculateAnyInterStarDistancesInImageB);
                MessageBox.Show(STR_DidNotCalculateAnyInterStarDistancesInImageB);
                return false;
            }
            addInfo("Calculated " + blobDistancesB.Count + " inter star distances in Image B");

            // FIND BEST BLOBS NEEDED FOR TRANSFORMATION
            double tolerance = 2.5;
            // Each link pairs indexA with indexB and counts how many star distances matched. The
            // loop below prints the first three links in list order.
            var blobIndexLink = BlobDistances.FindBestMatches(blobDistancesA, blobDistancesB, tolerance);
            if (blobIndexLink == null || blobIndexLink.Count == 0) {
                addInfo(STR_DidNotMatchAnyStarsInImageAWithImageB);
                MessageBox.Show(STR_DidNotMatchAnyStarsInImageAWithImageB);
                return false;
            }
            addInfo("Matched " + blobIndexLink.Count + " stars in Image A with Image B.");

            //
            // Output the three best matching stars in image A and B
            //
            int printMax = 3;
            int count = Math.Min(printMax, blobIndexLink.Count);
            for (int i=0;i<count;i++) {
                addInfo("star A " + blobIndexLink[i].indexA + " equals star B " + blobIndexLink[i].indexB + " with " +  blobIndexLink[i].matches + " matching inter star distances.");
            }

            // CALCULATE IDEAL TRANSFORMATION BETWEEN IMAGE A AND B
            var idealTransformation = BlobDistances.CalculateTransformation(imageViewA.blobs, imageViewB.blobs, blobIndexLink, printMax);
            if (idealTransformation == null) {
                addInfo(STR_UnableToCalculateIdealTransformationBetwenImageA);
                MessageBox.Show(STR_UnableToCalculateIdealTransformationBetwenImageA);
                return false;
            }
            addInfo("Ideal transformation: " + idealTransformation.theta.ToString("F2") +
                    "° rotation, translation [" + idealTransformation.dx.ToString("F2") +
                                            ";" + idealTransformation.dy.ToString("F2") + "].");

            // APPLY THE TRANSFORMATION
            PointF[] bitmapPoints = {
                    new PointF( 0,  0),
                    new PointF( imageViewB.getImage().Width, 0),
                    new PointF( 0,  imageViewB.getImage().Height)
                };

            Matrix transformationMatrix = new Matrix();

            // Both calls prepend, so each point is first rotated about B's centre of gravity and
            // then shifted. The rotation is by -theta, opposite to the angle measured from A to B.
            // With theta 0 and an offset of (5,-3), corner (0,0) lands at (5,-3).
            transformationMatrix.Translate((float)idealTransformation.dx, (float)idealTransformation.dy);
            transformationMatrix.RotateAt((float)(-idealTransformation.theta), new PointF((float)idealTransformation.cogB_x, (float)idealTransformation.cogB_y));
            // TransformPoints overwrites the array in place, so bitmapPoints now holds the mapped
            // corners.
            transformationMatrix.TransformPoints(bitmapPoints);

            this.transformation = new Transformation {
                        offset = new PointF((float)idealTransformation.dx, (float)idealTransformation.dy), 
                        rotation = (float)idealTransformation.theta,
                        TransformationMatrix = transformationMatrix,
                        bitmapPoints = bitmapPoints
            };
            createTransformedBitmap();

            return true;
        }

        /// <summary>
        /// This builds a donation URL from query parameters and opens it with Process.Start.
        /// </summary>
        private void buttonDonate_Click(object sender, EventArgs e) {
            String business = "donations@maker.example";

            // The item name is already percent-encoded, because the parts are joined into the URL
            // without escaping.
            String itemName = "AstroBlinker%20Donation";
            String countryCodeEnglish = "US";
            String currencyCode = "USD";

            String uri =
                      "https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=" + business +
                      "&lc=" + countryCodeEnglish +
                      "&item_name=" + itemName +
                      "&currency_code=" + currencyCode +
                      "&bn=PP%2dDonationsBF";

            Process.Start(uri);
        }

        /// <summary>
        /// The GIF has two frames, image A followed by the composite. The encoder's delay of 333
        /// milliseconds gives about three changes a second, and a repeat count of 0 makes it loop
        /// without end.
        /// </summary>
        private void buttonSaveGif_Click(object sender, EventArgs e) {
            if (transformedBitmap == null) {
                MessageBox.Show("Transformed bitmap is null");
                return;
            }
            var dlgSaveFileDialog = new SaveFileDialog {Filter = "Animated GIF (*.gif)|*.gif"};

            if (dlgSaveFileDialog.ShowDialog() != DialogResult.OK) {
                return;
            }
            // The wait cursor is restored in finally, even when the encoder throws.
            Cursor.Current = Cursors.WaitCursor;
            try {
                var gifEncoder = new AnimatedGifEncoder();
                gifEncoder.Start(dlgSaveFileDialog.FileName);
                gifEncoder.SetDelay(333);
                gifEncoder.SetRepeat(0);
                gifEncoder.AddFrame(imageViewA.getImage());
                gifEncoder.AddFrame(transformedBitmap);

                gifEncoder.Finish();
            }
            catch (Exception ex) {
                MessageBox.Show("An error occoured when saving the animated gif:" + System.Environment.NewLine + ex.Message );
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// This saves the composite of A and transformed B, not B alone. Any exception from Save is
        /// shown in a message box instead of being thrown.
        /// </summary>
        private void buttonSaveTransformed_Click(object sender, EventArgs e) {
            if (transformedBitmap == null) {
                MessageBox.Show("Transformed bitmap is null");
                return;
            }
            var dlgSaveFileDialog = new SaveFileDialog {Filter = @"Image Files(*.JPG;*.PNG;*.TIFF;*.GIF;*.BMP)|*.JPG;*.PNG;*.TIFF;*.GIF;*.BMP|All files (*.*)|*.* "};

            if (dlgSaveFileDialog.ShowDialog() != DialogResult.OK) {
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            try {
                transformedBitmap.Save(dlgSaveFileDialog.FileName);
            }
            catch (Exception ex) {
                MessageBox.Show("An error occoured when saving the image:" + System.Environment.NewLine + ex.Message );
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        private void buttonLoad_Click(object sender, EventArgs e) {
            LoadImages();
        }
    }
}

/*
 * A WinForms control that draws one of two images in a picture box, zoomed and panned, and marks
 * detected blobs on top of it. Scroll bars, mouse drags and the mouse wheel all change the same
 * scale, xOffset and yOffset fields. BitmapToScreen and ScreenToBitmap turn those fields into a
 * matrix, and every change ends in repaint. While blinking, a timer flips a flag so the paint
 * handler alternates between the first and second image. AutoDetectStars calls BlobDetector
 * repeatedly, adjusting the brightness threshold until the blob count is in range, and keeps the
 * result for painting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AstroBlinker
{
    /// <summary>
    /// show a blink image, allow navigation and automatic star detection
    /// </summary>
    public class ImageView : UserControl
    {
        /// <summary>
        /// Exists only while blinking is on; SetBlink disposes and replaces it.
        /// </summary>
        private Timer animationTimer;

        // image to show
        private Image image;
        /// <summary>
        /// Shown on alternate ticks while blinking; when null those frames show only the black
        /// background.
        /// </summary>
        private Image image2;
        
        
        /// <summary>
        /// Pan offsets in bitmap pixels, applied before zoom, so a drag of N screen pixels changes
        /// them by N divided by scale.
        /// </summary>
        private float xOffset, yOffset;
        /// <summary>
        /// Each zoom step multiplies or divides scale by this; two zoom-ins give 1.5625.
        /// </summary>
        const float DELTA_SCALE = 1.25f;  // zoom scale
        private float scale = 1;
        float rotationAngleDeg = 0;

        /// <summary>
        /// Marker circle diameter and cross half-length in bitmap pixels at scale 1; renderMarker
        /// multiplies both by scale.
        /// </summary>
        const int MARKER_D = 10;
        const int MARKER_R = 5;

        /// <summary>
        /// Filled by AutoDetectStars and cleared whenever a new image is set or loaded, so markers
        /// do not carry over to another image.
        /// </summary>
        public List<BlobDetector.Blob> blobs;

        private Color markerAColor = Color.Red;
        private Color markerBColor = Color.Green;
        private Color markerCColor = Color.Blue;
        private Color blobColor = Color.Gold;

        /// <summary>
        /// Chooses the image to paint: false draws image, true draws image2; while blinking it is
        /// also the toggle state.
        /// </summary>
        private bool blink = false;

        public ImageView()
        {
            InitializeComponent();
            // The wheel handler is wired here because InitializeComponent wires only the other
            // mouse events.
            this.pictureBox1.MouseWheel += pictureBox1_MouseWheel;
        }

        /// <summary>
        /// Any existing timer is stopped and disposed first, so repeated calls never leave two
        /// timers running. True starts a 333 ms timer, about three flips per second; false leaves
        /// the flag false so the first image stays on screen.
        /// </summary>
        public void SetBlink(bool b)
        {
            if (animationTimer != null)
            {
                animationTimer.Stop();
                animationTimer.Dispose();
                animationTimer = null;
            }
            blink = b;
            if (blink)
            {
                animationTimer = new System.Windows.Forms.Timer();
                animationTimer.Interval = 333; /* ms */
                animationTimer.Tick += new System.EventHandler(this.animationTimer_Tick);
                animationTimer.Start();
            }
        }

        /// <summary>
        /// Each tick swaps which image is drawn and forces an immediate redraw.
        /// </summary>
        void animationTimer_Tick(object sender, EventArgs e)
        {
            // toggle
            blink = !blink;
            repaint();
        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Takes ownership of both images and disposes the ones held before, so callers must not
        /// use the old images afterwards. Blobs are dropped and the pan offsets reset, but the zoom
        /// is kept.
        /// </summary>
        public void setImage(Image im, Image im2 = null)
        {
            if (image != null)
                image.Dispose();
            image = im;
            if (image2 != null)
                image2.Dispose();
            image2 = im2;
            blobs = null;
            resetScrollBars();
            repaint();
        }

        /// <summary>
        /// Loads a single image and clears image2, so blinking would alternate with a black frame.
        /// If Image.FromFile throws, both image fields are already null.
        /// </summary>
        public void loadImage(string fileName)
        {
            if (image != null)
                image.Dispose();
            image = null;

            if (image2 != null)
                image2.Dispose();
            image2 = null;

            image = Image.FromFile(fileName);

            blobs = null;
            resetScrollBars();

            repaint();
        }

        /// <summary>
        /// Maps bitmap coordinates to picture box coordinates in place. Matrix calls prepend, so
        /// the last Translate runs first: offset and centre the bitmap, then scale, then move to
        /// the box centre. Example: a 1000x800 image in a 500x400 box at scale 0.5 with zero
        /// offsets sends (500,400) to (0,0), then (0,0), then (250,200), the box centre.
        /// </summary>
        public void BitmapToScreen(PointF[] points)
        {
            if (image == null)
                return;
            Matrix m = new Matrix();
            m.Translate(pictureBox1.Width / 2, pictureBox1.Height / 2);
            m.Scale(scale, scale);
            m.Translate(-image.Width / 2 + xOffset, -image.Height / 2 + yOffset);
            m.TransformPoints(points);
        }

        /// <summary>
        /// The inverse of BitmapToScreen, built from the same steps; if one changes, the other must
        /// change with it.
        /// </summary>
        public void ScreenToBitmap(PointF[] points)
        {
            if (image == null)
                return;
            Matrix m = new Matrix();
            m.Translate(pictureBox1.Width / 2, pictureBox1.Height / 2);
            m.Scale(scale, scale);
            m.Translate(-image.Width / 2 + xOffset, -image.Height / 2 + yOffset);
            m.Invert();
            m.TransformPoints(points);
        }

        /// <summary>
        /// Update followed by Refresh repaints synchronously instead of waiting for the message
        /// queue.
        /// </summary>
        private void repaint()
        {
            pictureBox1.Update();
            pictureBox1.Refresh();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            repaint();
        }

        /// <summary>
        /// The black fill covers everything outside the image and is the whole frame when the
        /// chosen image is null.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);

            // clear the background first
            using (SolidBrush brush = new SolidBrush(Color.Black))
            {
                e.Graphics.FillRectangle(brush, pictureBox1.ClientRectangle);
            }

            Image imageToRender = null;
            if (!blink)
                imageToRender = image;
            else
                imageToRender = image2;
            if (imageToRender == null)
                return;

            // With three points, DrawImage uses them as the upper-left, upper-right and lower-left
            // corners, so transforming the bitmap corners places the whole image with pan and
            // zoom.
            PointF[] destPara = {
               new PointF(0, 0),
               new PointF(imageToRender.Width, 0),
               new PointF(0, imageToRender.Height)
            };

            BitmapToScreen(destPara);

            e.Graphics.DrawImage(imageToRender, destPara);


            // Blob centres are in bitmap coordinates and renderMarker maps each one; the label is
            // the blob's index in the list.
            if (blobs != null)
            {
                for (int i = 0; i < blobs.Count; ++i)
                {
                    BlobDetector.Blob b = blobs[i];
                    PointF markerPos = new PointF((float)b.brightnessCentreX, (float)b.brightnessCentreY);
                    renderMarker(e.Graphics, blobColor, markerPos, BLOB_PEN_WIDTH, i.ToString());
                }
            }
        }


        /// <summary>
        /// Draws a cross inside a circle that grows with zoom; the label is offset by a fixed
        /// MARKER_D screen pixels. A point at exactly (0,0) counts as empty and is not drawn.
        /// </summary>
        private void renderMarker(
            Graphics g, Color markerColor, PointF p,
            float penWidth = 1f, string label = "")
        {
            if (p.IsEmpty)
                return;

            using (Pen markerPen = new Pen(markerColor, penWidth))
            {
                PointF[] pa = new PointF[] { new PointF(p.X, p.Y) };
                BitmapToScreen(pa);
                // The casts truncate: at scale 0.64 the radius is 3 and the diameter 6.
                int markerR = (int)(MARKER_R * scale);
                int markerD = (int)(MARKER_D * scale);
                g.DrawLine(markerPen, pa[0].X, pa[0].Y - markerR, pa[0].X, pa[0].Y + markerR);
                g.DrawLine(markerPen, pa[0].X - markerR, pa[0].Y, pa[0].X + markerR, pa[0].Y);
                g.DrawEllipse(markerPen, pa[0].X - markerR, pa[0].Y - markerR, markerD, markerD);
                if (!string.IsNullOrEmpty(label))
                {
                    using (SolidBrush brush = new SolidBrush(markerColor))
                    {
                        PointF labelPos = pa[0];
                        labelPos.X += MARKER_D;
                        labelPos.Y += MARKER_D;
                        g.DrawString(label, this.Font, brush, labelPos);
                    }
                }
            }
        }

        public Image getImage()
        {
            return image;
        }

        private enum DragNDropState { idle, drag }
        private DragNDropState dragNDropState = DragNDropState.idle;
        private Point mouseDragFrom = Point.Empty;

        /// <summary>
        /// The ranges span half the image either way, so scroll value 0 is centred; they depend
        /// only on image size, not on zoom.
        /// </summary>
        private void updateScrollBarThumbSize()
        {
            if (image == null)
                return;

            vScrollBar1.Minimum = -image.Height / 2;
            vScrollBar1.Maximum = image.Height / 2;

            hScrollBar1.Minimum = -image.Width / 2;
            hScrollBar1.Maximum = image.Width / 2;
        }

        /// <summary>
        /// Zeroing the offsets together with the scroll values keeps the bars and the pan in
        /// agreement.
        /// </summary>
        private void resetScrollBars()
        {
            updateScrollBarThumbSize();
            vScrollBar1.Value = 0;
            hScrollBar1.Value = 0;
            xOffset = yOffset = 0;
        }

        private void buttonZoomIn_Click(object sender, EventArgs e)
        {
            zoomIn();
        }

        /// <summary>
        /// f multiplies the step; zoomIn(2) would multiply scale by 2.5, while the button and wheel
        /// use the default 1.25.
        /// </summary>
        private void zoomIn(float f = 1f)
        {
            scale = scale * DELTA_SCALE * f;
            updateScrollBarThumbSize();
            repaint();
        }

        private void buttonZoomOut_Click(object sender, EventArgs e)
        {
            zoomOut();
        }

        private void zoomOut(float f = 1f)
        {
            scale = scale / (DELTA_SCALE * f);
            updateScrollBarThumbSize();
            repaint();
        }

        /// <summary>
        /// The scroll value is used directly as a bitmap-pixel offset; mouse drags change the
        /// offsets without moving the bars.
        /// </summary>
        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            yOffset = e.NewValue;
            repaint();
        }


        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            xOffset = e.NewValue;
            repaint();
        }

         /// <summary>
         /// Only the sign of Delta matters: one zoom step per event, whatever its size.
         /// </summary>
         private void pictureBox1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta < 0)
            {
                zoomOut();
            }
            else if (e.Delta > 0)
            {
                zoomIn();
            }
        }

         /// <summary>
         /// Starts at threshold 0.98 and runs up to 10 passes, stopping at the first result with 4
         /// to 199 blobs. Too few blobs multiply the threshold by 0.9 (0.98 becomes 0.882) and too
         /// many divide it by 0.9; each change adds a line to information. If no pass hits the
         /// range, blobs keeps the last result. The finally block restores the cursor even if
         /// detection throws.
         /// </summary>
         public void AutoDetectStars(out string information)
        {
            information = "";
            if (image == null)
            {
                information = "image is null!";
                return;
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;

                double brightnessTreshold = 0.98;
                int minBlobMass = 10;
                int maxBlobMass = 300;
                byte matchVal = 1;

                // Only a Bitmap copy of the first image is searched; image2 is not.
                using (Bitmap bm = new Bitmap(this.image))
                {
                    int cycles = 10;
                    for (int i = 0; i < cycles; ++i)
                    {
                        blobs = BlobDetector.detectBlobs(bm, brightnessTreshold, minBlobMass, maxBlobMass, matchVal);

                        if (blobs != null && blobs.Count > 3 && blobs.Count < 200)
                            break; // good result
                        if ((blobs == null || blobs.Count <= 3))
                        {
                            // increase sensitivity
                            brightnessTreshold = brightnessTreshold * 0.9;
                            if (blobs == null)
                                information += "no stars found";
                            else
                                information += blobs.Count + " stars found";
                            information += Environment.NewLine + "decreasing brightnessTreshold to " + brightnessTreshold.ToString("F2") + Environment.NewLine;
                        }
                        else if (blobs != null && blobs.Count >= 200)
                        {
                            brightnessTreshold = brightnessTreshold / 0.9;
                            information += blobs.Count + " stars found";
                            information += Environment.NewLine + "increasing brightnessTreshold to " + brightnessTreshold.ToString("F2") + Environment.NewLine;
                        }
                    }
                }

                repaint();
            }
            finally
            {
                // restore to default
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Focusing on hover lets the picture box receive mouse wheel events.
        /// </summary>
        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {
            pictureBox1.Focus();
        }

        /// <summary>
        /// Any button press starts a drag and records where it began.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            switch (dragNDropState)
            {
                case DragNDropState.idle:
                    {
                        dragNDropState = DragNDropState.drag;
                        Cursor.Current = Cursors.SizeAll;
                        mouseDragFrom = e.Location;
                    }
                    break;
            }
        }

        /// <summary>
        /// Offsets move by screen distance divided by scale, so at scale 2 a 10-pixel drag pans 5
        /// bitmap pixels and the image stays under the pointer. The start point is updated on every
        /// move so deltas are never counted twice.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            switch (dragNDropState)
            {
                case DragNDropState.drag:
                    {
                        // move
                        xOffset += (e.Location.X - mouseDragFrom.X) / scale;
                        yOffset += (e.Location.Y - mouseDragFrom.Y) / scale;
                        mouseDragFrom = e.Location;
                        repaint();
                    }
                    break;
            }
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            switch (dragNDropState)
            {
                case DragNDropState.drag:
                    {
                        dragNDropState = DragNDropState.idle;
                        Cursor.Current = Cursors.Default;
                    }
                    break;
            }
        }

        /// <summary>
        /// Ends any drag so the control is not left in drag state after the pointer leaves.
        /// </summary>
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            switch (dragNDropState)
            {
                case DragNDropState.drag:
                    {
                        Cursor.Current = Cursors.Default;
                        dragNDropState = DragNDropState.idle;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Clears the images and markers and also restores scale 1, which setImage alone keeps.
        /// </summary>
        public void reset()
        {
            setImage(null);

            scale = 1;
            resetScrollBars();
        }

        /// <summary>
        /// Besides the designer components, this stops the blink timer and disposes both owned
        /// images.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                SetBlink(false);
                if (image != null)
                    image.Dispose();
                if (image2 != null)
                    image2.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar1.Location = new System.Drawing.Point(473, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(17, 371);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar1.Location = new System.Drawing.Point(0, 371);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(473, 17);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(3, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(467, 368);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox1.MouseHover += new System.EventHandler(this.pictureBox1_MouseHover);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // ImageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.DoubleBuffered = true;
            this.Name = "ImageView";
            this.Size = new System.Drawing.Size(490, 388);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private VScrollBar vScrollBar1;
        private HScrollBar hScrollBar1;
        private ToolTip toolTip1;
        private PictureBox pictureBox1;

        /// <summary>
        /// Blob marker pen width in screen pixels; it does not change with zoom.
        /// </summary>
        const float BLOB_PEN_WIDTH = 2.5f;
    }

}

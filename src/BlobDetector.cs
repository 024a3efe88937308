/*
 * Finds spots of bright or dark pixels in a GDI+ bitmap and compares their layouts between images.
 * createMask turns each pixel into a lightness value and a 0/1 mask against a threshold.
 * detectBlobs labels connected mask pixels in one raster pass using a union table of labels, then
 * folds merged labels together and emits Blob records with a box, a pixel count and a
 * brightness-weighted centre. getBlobInfos describes each blob by distances and angles to pairs of
 * nearby blobs, and matchCount and the FindBestMatch methods count agreeing descriptors within
 * tolerances to pair blobs across two lists. The remaining helpers build and write a table of
 * centre-to-centre distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;

namespace AstroBlinker
{
    /// <summary>
    /// BlobDetector itself holds no fields, so its static methods share nothing between calls.
    /// </summary>
    public class BlobDetector
    {
        /*
         * Create binary mask. Non-zero pixels represents blobs
         * brightness, on scale (0...1)
         */
        public class BitmapDetails
        {
            /// <summary>
            /// One byte per pixel in row-major order (index = row * width + col, with no stride
            /// padding); 1 where brightness reached the threshold, else 0.
            /// </summary>
            public byte[] mask;
            /// <summary>
            /// Same indexing as mask; values come from Color.GetBrightness, the HSL lightness (max
            /// + min) / 2 of the RGB channels.
            /// </summary>
            public double[] brightness; // scale 0..1
        }

        /*
         * Create binary mask. 1-pixels represents blobs
         */
        public static BitmapDetails createMask(Bitmap bitmap, double brightnessTreshold)
        {
            // Returns null for a null or zero-sized bitmap, so callers must check before reading
            // mask or brightness.
            if (bitmap == null)
                return null;
            if (bitmap.Width == 0 || bitmap.Height == 0)
                return null;

            BitmapDetails bitmapDetails = new BitmapDetails();
            bitmapDetails.mask = new byte[bitmap.Width * bitmap.Height];
            bitmapDetails.brightness = new double[bitmap.Width * bitmap.Height];

            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Pixels are locked in the bitmap's own format, so the switch below decides how bytes
            // map to channels; each LockBits has to be paired with the UnlockBits at the end
            // before the bitmap is used again.
            BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, bitmap.PixelFormat);

            int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
            int bytesPerPixel = bitsPerPixel / 8;
            // Rows in the copied buffer are stride bytes apart, which can exceed width *
            // bytesPerPixel because of padding, so source positions use stride while the output
            // arrays use width.
            int stride = Math.Abs(bitmapData.Stride);
            int bytes = stride * bitmap.Height;

            byte[] pixelValues = new byte[bytes];

            // Copy the RGB values into the array.
            Marshal.Copy(bitmapData.Scan0, pixelValues, 0, bytes);

            int index = 0;
            for (int row = 0; row < bitmap.Height; row++)
            {
                for (int col = 0; col < bitmap.Width; col++)
                {
                    int pixelPos = row * stride + col * bytesPerPixel;

                    double valR = 0; double valG = 0; double valB = 0;

                    // 24- and 32-bit pixels hold blue, green, red in that byte order, and the
                    // fourth byte of a 32-bit pixel is not read. An 8-bit pixel's byte is used
                    // directly as a grey level for all three channels. Any other bit depth leaves
                    // every channel at 0, so its brightness is 0.
                    switch (bitsPerPixel)
                    {
                        case 8:
                            valR = pixelValues[pixelPos];
                            valG = valR;
                            valB = valR;
                            break;
                        case 24:
                            valB = pixelValues[pixelPos];
                            valG = pixelValues[pixelPos + 1];
                            valR = pixelValues[pixelPos + 2];
                            break;
                        case 32:
                            valB = pixelValues[pixelPos];
                            valG = pixelValues[pixelPos + 1];
                            valR = pixelValues[pixelPos + 2];
                            break;
                    }

                    Color pixelColor = Color.FromArgb((int)valR, (int)valG, (int)valB);

                    // Example: bytes B=50, G=100, R=200 give lightness (200 + 50) / 2 / 255 ≈
                    // 0.49, so a threshold of 0.5 leaves the mask at 0 while 0.45 sets it to 1.
                    bitmapDetails.brightness[index] = pixelColor.GetBrightness();

                    // The comparison is inclusive: a pixel exactly at the threshold is marked.
                    if (bitmapDetails.brightness[index] >= brightnessTreshold)
                    {
                        bitmapDetails.mask[index] = 1;
                    }
                    else
                    {
                        bitmapDetails.mask[index] = 0;
                    }

                    index++;
                }
            }

            bitmap.UnlockBits(bitmapData);

            return bitmapDetails;
        }

        /*
         * Blobs are groups of contiguous non-zero pixels in mask bitmap array. 
         * Contiguous pixels are either connected horizontally, vertically or diagonally.
         * For each blob we have minimum an maximum x and y coordinate
         */
        public class Blob
        {
            /// <summary>
            /// Bounding box in pixel coordinates, inclusive at both ends, stored as doubles.
            /// </summary>
            public double xMin;
            public double xMax;
            public double yMin;
            public double yMax;
            /// <summary>
            /// Sum of member pixel brightness; the centres below are brightness-weighted means of
            /// pixel x and y, so brighter pixels pull the centre toward them.
            /// </summary>
            public double brightnessMass;
            public double brightnessCentreX;
            public double brightnessCentreY;
            /// <summary>
            /// Number of mask pixels in the blob, the value detectBlobs compares with minBlobMass
            /// and maxBlobMass.
            /// </summary>
            public int pixelCount;

            /// <summary>
            /// Euclidean distance between the two brightness centres; bounding boxes play no part.
            /// </summary>
            public double distance(Blob b)
            {
                double dx = brightnessCentreX - b.brightnessCentreX;
                double dy = brightnessCentreY - b.brightnessCentreY;

                return Math.Sqrt(dx * dx + dy * dy);
            }

            public override string ToString()
            {
                return "{" + brightnessCentreX.ToString("F1") + ";" + brightnessCentreY.ToString("F1") + "}";
            }
        }

        public class BlobInfo
        {
            /// <summary>
            /// Position of the reference blob in the list given to getBlobInfos; blobs without a
            /// qualifying pair get no BlobInfo, so this can differ from the position in the
            /// returned list.
            /// </summary>
            public int blobIndex { get; set; }
            public List<BlobDist> blobDistances { get; set; } // distances to pairs of nearby blobs, sorted by distance

            public override string ToString()
            {
                string s = "[" + blobIndex + "]: ";
                if (blobDistances != null)
                {
                    foreach (BlobDist bd in blobDistances)
                    {
                        s += "[" + bd + "]; ";
                    }
                }
                return s;
            }
        }

        /*
         * The distance between a reference blob and one other blob
         */
        public class BlobDist : IComparable
        {
            /// <summary>
            /// getBlobInfos fills dist0 from the lower-indexed blob of the pair and dist1 from the
            /// higher one.
            /// </summary>
            public double dist0 { get; set; } // distance to reference blob
            public double dist1 { get; set; } // distance to another blob
            /// <summary>
            /// Angle at the reference blob between the directions to the two other blobs, in
            /// degrees from 0 to 180.
            /// </summary>
            public double angleDeg { get; set; } 

            /// <summary>
            /// Orders by dist0, then dist1, then angle, so a sorted list starts with the pairs
            /// whose first blob is nearest.
            /// </summary>
            public int CompareTo(object o)
            {
                BlobDist bd = o as BlobDist;
                if (dist0 > bd.dist0)
                    return 1;
                if (dist0 < bd.dist0)
                    return -1;
                if (dist1 > bd.dist1)
                    return 1;
                if (dist1 < bd.dist1)
                    return -1;

                return angleDeg.CompareTo(bd.angleDeg);
            }

            /// <summary>
            /// True only when both distances differ by at most epsilonDist and the angle by at most
            /// epsilonAngle, all inclusive; e.g. (10, 20, 45) matches (10.8, 19.5, 47) with
            /// epsilonDist 1 and epsilonAngle 3, but not with epsilonAngle 1.
            /// </summary>
            public bool match(BlobDist b, double epsilonDist, double epsilonAngle)
            {
                double dd0 = Math.Abs(dist0 - b.dist0);
                if (dd0 > epsilonDist)
                    return false;
                double dd1 = Math.Abs(dist1 - b.dist1);
                if (dd1 > epsilonDist)
                    return false;
                double da = Math.Abs(angleDeg - b.angleDeg);
                if (da > epsilonAngle)
                    return false;

                return true;
            }

            public override string ToString()
            {
                return dist0.ToString("F1") + ", " + dist1.ToString("F1") + ", " + angleDeg.ToString("F1");
            }
        }

        /*
         * Detect blobs, with pixel count between minBlobMass and maxBlobMass
         * brightnessTreshold is a value between 0 and 1. 
         * Non-zero pixels in the mask is a group of contiguous pixels, with brightness greater than brightnessTreshold
         */
        public static List<Blob> detectBlobs(Bitmap bitmap, double brightnessTreshold, int minBlobMass, int maxBlobMass, byte matchVal)
        {
            List<Blob> blobList = new List<Blob>();

            BitmapDetails bitmapDetails = createMask(bitmap, brightnessTreshold);

            int width = bitmap.Width;
            int height = bitmap.Height;
            int[] blobLabels = new int[width * height];
            // Label 0 marks background, so labels start at 1. A new label goes only to a pixel with
            // no lit neighbour before it, so there is at most one in each 2x2 cell, plus label 0.
            int labelMax = ((width + 1) / 2) * ((height + 1) / 2) + 1;
            int[] L = new int[labelMax];
            int[] minXArr = new int[labelMax];
            int[] maxXArr = new int[labelMax];
            int[] minYArr = new int[labelMax];
            int[] maxYArr = new int[labelMax];
            int[] blobMass = new int[labelMax];
            double[] brightnessMass = new double[labelMax];
            double[] brightnessMassX = new double[labelMax];
            double[] brightnessMassY = new double[labelMax];

            int pixelIndex = 0;
            // These offsets are relative to pixelIndex and advance with it, so they always point
            // at the NW, N, NE and W neighbours; the x and y checks below keep them from wrapping
            // across the left or right edge or reaching above the first row.
            int indexNW = -width - 1;
            int indexN = -width;
            int indexNE = -width + 1;
            int indexW = -1;
            int labelIndex = 1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    blobLabels[pixelIndex] = 0;

                    // Only pixels whose mask value equals matchVal take part, so 1 gathers pixels
                    // at or above the threshold and 0 gathers those below it.
                    if (bitmapDetails.mask[pixelIndex] == matchVal)
                    {
                        // Neighbour labels are followed through L to their roots, so each pixel
                        // joins the smallest root reached by any touching lit pixel to the NW, N,
                        // NE or W.
                        int labelPixelNW = ((x > 0) && (y > 0)) ? rootLabel(L, blobLabels[indexNW]) : 0;
                        int labelPixelN = (y > 0) ? rootLabel(L, blobLabels[indexN]) : 0;
                        int labelPixelNE = ((x < width - 1) && (y > 0)) ? rootLabel(L, blobLabels[indexNE]) : 0;
                        int labelPixelW = ((x > 0)) ? rootLabel(L, blobLabels[indexW]) : 0;

                        int minLabel = int.MaxValue;
                        if (labelPixelNW != 0 && labelPixelNW < minLabel)
                            minLabel = labelPixelNW;
                        if (labelPixelN != 0 && labelPixelN < minLabel)
                            minLabel = labelPixelN;
                        if (labelPixelNE != 0 && labelPixelNE < minLabel)
                            minLabel = labelPixelNE;
                        if (labelPixelW != 0 && labelPixelW < minLabel)
                            minLabel = labelPixelW;

                        if (minLabel == int.MaxValue)
                        {
                            // new blob
                            blobLabels[pixelIndex] = labelIndex;
                            // A label is a root while L[label] == label; rootLabel stops there.
                            L[labelIndex] = labelIndex;
                            minYArr[labelIndex] = y;
                            maxYArr[labelIndex] = y;
                            minXArr[labelIndex] = x;
                            maxXArr[labelIndex] = x;
                            blobMass[labelIndex] = 1;
                            brightnessMass[labelIndex] = bitmapDetails.brightness[pixelIndex];
                            brightnessMassX[labelIndex] = bitmapDetails.brightness[pixelIndex] * x;
                            brightnessMassY[labelIndex] = bitmapDetails.brightness[pixelIndex] * y;

                            labelIndex = labelIndex + 1;
                        }
                        else
                        {
                            // label blob
                            blobLabels[pixelIndex] = minLabel;
                            // Rows are scanned top to bottom, so the current y is the largest row
                            // seen for this label and maxY can be set directly; minY stays as
                            // opened.
                            maxYArr[minLabel] = y;
                            blobMass[minLabel] = blobMass[minLabel] + 1;
                            if (x < minXArr[minLabel])
                                minXArr[minLabel] = x;
                            if (x > maxXArr[minLabel])
                                maxXArr[minLabel] = x;

                            // Only minLabel receives this pixel; stats already gathered under the
                            // other roots stay there and are folded in after the scan.
                            brightnessMass[minLabel] += bitmapDetails.brightness[pixelIndex];
                            brightnessMassX[minLabel] += bitmapDetails.brightness[pixelIndex] * x;
                            brightnessMassY[minLabel] += bitmapDetails.brightness[pixelIndex] * y;

                            // Every touching root is redirected to minLabel, so two runs that
                            // meet lower down are joined into one blob when labels are resolved.
                            if (labelPixelNW != 0)
                            {
                                L[labelPixelNW] = minLabel;
                            }
                            if (labelPixelN != 0)
                            {
                                L[labelPixelN] = minLabel;
                            }
                            if (labelPixelNE != 0)
                            {
                                L[labelPixelNE] = minLabel;
                            }
                            if (labelPixelW != 0)
                            {
                                L[labelPixelW] = minLabel;
                            }
                        }
                    }
                    pixelIndex = pixelIndex + 1;
                    indexNW = indexNW + 1;
                    indexN = indexN + 1;
                    indexNE = indexNE + 1;
                    indexW = indexW + 1;
                }
            }

            // uppdate labels
            for (int i = labelIndex - 1; i > 0; i--)
            {
                if (L[i] != i)
                {
                    if (maxXArr[i] > maxXArr[L[i]])
                        maxXArr[L[i]] = maxXArr[i];
                    if (minXArr[i] < minXArr[L[i]])
                        minXArr[L[i]] = minXArr[i];
                    if (maxYArr[i] > maxYArr[L[i]])
                        maxYArr[L[i]] = maxYArr[i];
                    if (minYArr[i] < minYArr[L[i]])
                        minYArr[L[i]] = minYArr[i];
                    blobMass[L[i]] += blobMass[i];
                    brightnessMass[L[i]] += brightnessMass[i];
                    brightnessMassX[L[i]] += brightnessMassX[i];
                    brightnessMassY[L[i]] += brightnessMassY[i];

                    // Points the label straight at its root, shortening later rootLabel walks; the
                    // stats were already moved above.
                    L[i] = rootLabel(L, i);
                }
                else
                {
                    // A root equal to the label stored at any of the four corner pixels is left
                    // out; a corner label of 0 matches no root, since i stays above 0.
                    if (i == blobLabels[0])
                        continue;
                    if (i == blobLabels[width - 1])
                        continue;
                    if (i == blobLabels[width * height - width])
                        continue;
                    if (i == blobLabels[width * height - 1])
                        continue;

                    // Size filter, inclusive at both ends; maxBlobMass of -1 removes the upper
                    // limit. Example: with minBlobMass 3 and maxBlobMass 50, a 2-pixel blob is
                    // dropped and a 50-pixel blob is kept.
                    if (blobMass[i] >= minBlobMass)
                    {
                        //  accept the blob?
                        if (blobMass[i] <= maxBlobMass || maxBlobMass == -1)
                        {
                            Blob b = new Blob
                            {
                                xMin = minXArr[i],
                                xMax = maxXArr[i],
                                yMin = minYArr[i],
                                yMax = maxYArr[i],
                                brightnessMass = brightnessMass[i],
                                brightnessCentreX = brightnessMassX[i] / brightnessMass[i],
                                brightnessCentreY = brightnessMassY[i] / brightnessMass[i],
                                pixelCount = blobMass[i]
                            };
                            // Roots are met from high to low, so blobs whose first pixel comes
                            // later in raster order appear earlier in the list.
                            blobList.Add(b);
                        }
                    }
                }
            }

            return blobList;
        }

        /*
         * Follows L from a label to its root, the label its whole blob is joined into so far; 0 stays 0
         */
        private static int rootLabel(int[] L, int label)
        {
            // Each step moves to a smaller label, so the walk ends at a root.
            while (L[label] != label)
                label = L[label];
            return label;
        }

        /// <summary>
        /// Greedy one-to-one matching: each entry in either list is counted at most once.
        /// </summary>
        private static int _matchCount(List<BlobDist> listA, List<BlobDist> listB, double epsilonDist, double epsilonAngle)
        {
            // For each listA entry the first unused matching listB entry is taken, so the count
            // can depend on list order; getBlobInfos hands these lists over sorted.
            bool[] matched = new bool[listB.Count];
            for (int i = 0; i < matched.Length; i++)
                matched[i] = false;
            int matchCount = 0;

            for (int i = 0; i < listA.Count; i++)
            {
                for (int j = 0; j < listB.Count; j++)
                {
                    if (matched[j])
                        continue;

                    if (listA[i].match(listB[j], epsilonDist, epsilonAngle))
                    {
                        matchCount++;
                        matched[j] = true;
                        break;
                    }
                }
            }

            return matchCount;
        }

        public static int matchCount(List<BlobDist> listA, List<BlobDist> listB, double epsilonDist, double epsilonAngle)
        {
            // The shorter list drives the outer loop; when lengths differ the result is the same
            // whichever order the lists are given in.
            if (listA.Count <= listB.Count)
            {
                return _matchCount(listA, listB, epsilonDist, epsilonAngle);
            }
            else
            {
                return _matchCount(listB, listA, epsilonDist, epsilonAngle);
            }
        }

        /// <summary>
        /// Pairs a bi2 position with its match count; compares by count alone so sorting ranks
        /// candidates.
        /// </summary>
        private class MatchIndex : IComparable
        {
            public int index { get; set; }
            public int count { get; set; }

            public MatchIndex()
            {
                index = -1;
                count = 0;
            }

            public int CompareTo(object obj)
            {
                return count.CompareTo((obj as MatchIndex).count);
            }
        }

        /// <summary>
        /// Finds each bi1 entry's best partner in bi2 and returns up to 10 bi2 positions, highest
        /// count first. Entries whose best count is 0, or every entry when bi2 is empty, keep index
        /// -1, sort to the end and stop the output. Two bi1 entries can pick the same bi2 position,
        /// so duplicates are possible; values are bi2 positions, not blobIndex values. Ties in
        /// count have no fixed order, since List.Sort is not stable.
        /// </summary>
        public static List<int> FindBestMatches(List<BlobInfo> bi1, List<BlobInfo> bi2, double epsilonDistance, double epsilonAngle)
        {
            List<int> matchesInList2 = new List<int>();
            List<int> maxVals = new List<int>();
            for (int i = 0; i < bi1.Count; i++)
            {
                matchesInList2.Add(-1);
                maxVals.Add(0);
            }

            List<MatchIndex> miList = new List<MatchIndex>();
            for (int i = 0; i < bi1.Count; i++)
            {
                miList.Add(new MatchIndex());
            }

            int matchCount, index2;
            for (int l1 = 0; l1 < bi1.Count; l1++)
            {
                FindBestMatch(bi1[l1], bi2, epsilonDistance, epsilonAngle, out matchCount, out index2);

                if (index2 == -1)
                    continue;

                // maxVals starts at 0, so only a count above zero records a match.
                if (maxVals[l1] < matchCount)
                {
                    matchesInList2[l1] = index2;
                    maxVals[l1] = matchCount;

                    miList[l1].index = index2;
                    miList[l1].count = matchCount;
                }
            }

            // Ascending sort by count, then reversed to put the largest counts first.
            miList.Sort();
            miList.Reverse();

            List<int> retVal = new List<int>();
            int numToReturn = Math.Min(10, miList.Count);
            for (int i =0; i < numToReturn; i++)
            {
                if (miList[i].index == -1)
                    break;
                retVal.Add(miList[i].index);
            }

            return retVal;
        }

        /// <summary>
        /// Tries every pair across the two lists and keeps the first pair reaching the highest
        /// count, since only a strictly larger count replaces it. Starting from int.MinValue means
        /// any pair, even with count 0, is taken; only when either list is empty do both indices
        /// stay -1 and the count int.MinValue.
        /// </summary>
        public static void FindBestMatch(List<BlobInfo> bi1, List<BlobInfo> bi2, double epsilonDistance, double epsilonAngle, out int bestMatchCount, out int index1, out int index2)
        {
            bestMatchCount = int.MinValue;
            index1 = -1;
            index2 = -1;

            int count;
            for (int l1 = 0; l1 < bi1.Count; l1++)
            {
                for (int l2 = 0; l2 < bi2.Count; l2++)
                {
                    count = matchCount(bi1[l1].blobDistances, bi2[l2].blobDistances, epsilonDistance, epsilonAngle);
                    if (count > bestMatchCount)
                    {
                        bestMatchCount = count;
                        index1 = l1;
                        index2 = l2;
                    }
                }
            }

        }

        /// <summary>
        /// Same rule for one BlobInfo against bi2: index2 is the first bi2 position with the
        /// highest count, or -1 with int.MinValue when bi2 is empty.
        /// </summary>
        public static void FindBestMatch(BlobInfo bi1, List<BlobInfo> bi2, double epsilonDistance, double epsilonAngle, out int bestMatchCount, out int index2)
        {
            bestMatchCount = int.MinValue;
            index2 = -1;

            int count;
            for (int l2 = 0; l2 < bi2.Count; l2++)
            {
                count = matchCount(bi1.blobDistances, bi2[l2].blobDistances, epsilonDistance, epsilonAngle);
                if (count > bestMatchCount)
                {
                    bestMatchCount = count;
                    index2 = l2;
                }
            }
        }

        /// <summary>
        /// For each reference blob, gathers a BlobDist for every unordered pair of other blobs
        /// whose centres lie within maxDistance on both axes, a square window rather than a circle.
        /// n such neighbours give n(n-1)/2 entries. Distances and the unsigned angle do not change
        /// when the pattern is shifted or rotated, apart from which blobs fall inside the window.
        /// </summary>
        public static List<BlobInfo> getBlobInfos(List<Blob> blobs, double maxDistance)
        {
            List<BlobInfo> blobInfos = new List<BlobInfo>();

            for (int i0 = 0; i0 < blobs.Count; i0++)
            {
                List<BlobDist> listBlobDist = new List<BlobDist>();

                for (int i1 = 0; i1 < blobs.Count; i1++)
                {
                    if (i1 == i0)
                        continue;

                    double dx0 = blobs[i1].brightnessCentreX - blobs[i0].brightnessCentreX;
                    double dy0 = blobs[i1].brightnessCentreY - blobs[i0].brightnessCentreY;
                    if (Math.Abs(dx0) > maxDistance)
                        continue;
                    if (Math.Abs(dy0) > maxDistance)
                        continue;

                    // Starting i2 at i1 + 1 counts each pair once.
                    for (int i2 = i1 + 1; i2 < blobs.Count; i2++)
                    {
                        if (i2 == i0 || i2 == i1)
                            continue;

                        double dx1 = blobs[i2].brightnessCentreX - blobs[i0].brightnessCentreX;
                        double dy1 = blobs[i2].brightnessCentreY - blobs[i0].brightnessCentreY;
                        if (Math.Abs(dx1) > maxDistance)
                            continue;
                        if (Math.Abs(dy1) > maxDistance)
                            continue;

                        // Example: reference at (0,0), i1 at (3,4), i2 at (0,5): l0 = 5, l1 = 5,
                        // dot = 20, cosine 0.8, angle ≈ 36.9 degrees.
                        double l0 = Math.Sqrt(dx0 * dx0 + dy0 * dy0);
                        double l1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                        double dot = dx0 * dx1 + dy0 * dy1;
                        double angleRad = 0;
                        // A zero length means a neighbour centre coincides with the reference; the
                        // dot product is then 0, so the angle comes out 0.
                        if (l0 * l1 == 0)
                        {
                            if (dot >= 0) angleRad = 0;
                            else angleRad = Math.PI;
                        }
                        else
                        {
                            // Acos returns 0..PI, so the angle has no direction: mirrored patterns
                            // give the same values. Rounding can take the ratio of nearly parallel
                            // vectors past 1, hence the clamp.
                            angleRad = Math.Acos(Math.Max(-1, Math.Min(1, dot / (l0 * l1))));
                        }
                        

                        listBlobDist.Add(new BlobDist { dist0 = l0, dist1 = l1, angleDeg = angleRad/Math.PI*180.0 });

                    }
                }

                // Blobs with no qualifying pair are skipped rather than added with an empty list.
                if (listBlobDist.Count > 0)
                {
                    // Sorting by dist0, dist1, angle sets the order the greedy matching walks.
                    listBlobDist.Sort();
                    blobInfos.Add(new BlobInfo { blobDistances = listBlobDist, blobIndex = i0 });
                }
            }

            return blobInfos;
        }

        /*
         * Build table with distances to all other blobs for all blobs
         */
        public static double[,] buildDistanceTable(List<Blob> blobs)
        {
            // The table is n by n, symmetric, with zeros on the diagonal, indexed by positions in
            // blobs.
            if (blobs == null)
                return null;

            if (blobs.Count == 0)
                return null;

            double[,] distances = new double[blobs.Count, blobs.Count];

            for (int i0 = 0; i0 < blobs.Count; i0++)
            {
                for (int i1 = 0; i1 < blobs.Count; i1++)
                {
                    distances[i0, i1] = distance(blobs[i0].brightnessCentreX, blobs[i0].brightnessCentreY, blobs[i1].brightnessCentreX, blobs[i1].brightnessCentreY);
                }
            }

            return distances;
        }

        /// <summary>
        /// Euclidean distance between (x0, y0) and (x1, y1); distance(0, 0, 3, 4) is 5.
        /// </summary>
        public static double distance(double x0, double y0, double x1, double y1)
        {
            double x = x1 - x0;
            double y = y1 - y0;

            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Writes one text line per row, fields with two decimals joined by ", ", replacing any
        /// existing file. A 2x2 table of 0 and 5 gives "0.00, 5.00" then "5.00, 0.00".
        /// </summary>
        public static void distanceTableToFile(string fileName, double[,] distances)
        {
            int numRows = distances.GetLength(0);
            int numCols = distances.GetLength(1);

            var lines = new List<string>();

            for (int r = 0; r < numRows; r++)
            {
                var fields = new List<string>();
                for (int c = 0; c < numCols; c++)
                {
                    // The invariant culture keeps the decimal mark a period, clear of the ", "
                    // between fields.
                    fields.Add(distances[r, c].ToString("F02", System.Globalization.CultureInfo.InvariantCulture));
                }
                lines.Add(string.Join(", ", fields.ToArray()));
            }

            File.WriteAllLines(fileName, lines);
        }

    }
}

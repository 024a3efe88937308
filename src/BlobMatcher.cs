/*
 * Estimates a translation and rotation between two lists of detected star blobs. MatchBlobs gets
 * blob infos for each list from BlobDetector and asks FindBestMatches to pair the first three
 * infos of A with infos of B. It takes the brightness centres of the three stars in each list and
 * finds the centroid of each triple. The centroid difference gives the translation, and the
 * average signed angle that angle measures from each A offset to its B offset gives the rotation.
 * If either list has fewer than three infos, or fewer than three matches are found, the result is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AstroBlinker
{
    public class BlobMatcher
    {
        public class BlobTransformation
        {
            /// <summary>
            /// dx and dy are centroid A minus centroid B, theta is in degrees, and x0 and y0 hold
            /// the B centroid the B offsets were measured from.
            /// </summary>
            public double dx, dy, theta, x0, y0;
        }

        public static BlobTransformation MatchBlobs(List<BlobDetector.Blob> blobsA, List<BlobDetector.Blob> blobsB)
        {
            var blobInfosA = BlobDetector.getBlobInfos(blobsA, 500);
            // A triple of stars is needed, so fewer than three infos ends the match.
            if (blobInfosA == null || blobInfosA.Count < 3)
            {
                return null;
            }

            var blobInfosB = BlobDetector.getBlobInfos(blobsB, 500);
            if (blobInfosB == null || blobInfosB.Count < 3)
            {
                return null;
            }

            double maxRadialDistanceDifference = 2;
            double maxAngleDifference = 15;
            var findBestList = BlobDetector.FindBestMatches(blobInfosA, blobInfosB, maxRadialDistanceDifference, maxAngleDifference);
            if (findBestList.Count < 3)
            {
                return null;
            }

            // Only the first three infos of A are used, in the order getBlobInfos returns them.
            int iA1 = blobInfosA[0].blobIndex, iA2 = blobInfosA[1].blobIndex, iA3 = blobInfosA[2].blobIndex;
            var xA1 = blobsA[iA1].brightnessCentreX;
            var yA1 = blobsA[iA1].brightnessCentreY;

            var xA2 = blobsA[iA2].brightnessCentreX;
            var yA2 = blobsA[iA2].brightnessCentreY;
            var xA3 = blobsA[iA3].brightnessCentreX;
            var yA3 = blobsA[iA3].brightnessCentreY;


            // findBestList holds indices into blobInfosB, ordered to pair with blobInfosA[0..2]. It
            // is indexed twice to reach the blob.
            int iB1 = blobInfosB[findBestList[0]].blobIndex;
            int iB2 = blobInfosB[findBestList[1]].blobIndex;
            int iB3 = blobInfosB[findBestList[2]].blobIndex;

            var xB1 = blobsB[iB1].brightnessCentreX;
            var yB1 = blobsB[iB1].brightnessCentreY;

            var xB2 = blobsB[iB2].brightnessCentreX;
            var yB2 = blobsB[iB2].brightnessCentreY;

            var xB3 = blobsB[iB3].brightnessCentreX;
            var yB3 = blobsB[iB3].brightnessCentreY;


            // For A stars at (0,0), (3,0) and (0,3) the centroid is (1,1).
            var xcogA = (xA1 + xA2 + xA3) / 3;
            var ycogA = (yA1 + yA2 + yA3) / 3;
            var xcogB = (xB1 + xB2 + xB3) / 3;
            var ycogB = (yB1 + yB2 + yB3) / 3;

            var dx = xcogA - xcogB;
            var dy = ycogA - ycogB;

            // Each star is measured relative to its own triple's centroid, so the translation does
            // not affect the angles.
            var thetaA1 = angle(xA1 - xcogA, yA1 - ycogA, xB1 - xcogB, yB1 - ycogB);
            var thetaA2 = angle(xA2 - xcogA, yA2 - ycogA, xB2 - xcogB, yB2 - ycogB);
            var thetaA3 = angle(xA3 - xcogA, yA3 - ycogA, xB3 - xcogB, yB3 - ycogB);
            // This is a plain mean, so angles of 10, 12 and 14 give 12.
            var theta = (thetaA1 + thetaA2 + thetaA3) / 3;

            var blobTransformation = new BlobTransformation();

            blobTransformation.dx = dx;
            blobTransformation.dy = dy;
            blobTransformation.theta = theta;
            blobTransformation.x0 = xcogB;
            blobTransformation.y0 = ycogB;

            return blobTransformation;
        }

        /// <summary>
        /// This returns the signed angle from the first vector to the second, in degrees, within
        /// -180..180. For (1,0) and (0,1) it returns 90, for (1,0) and (0,-1) it returns -90.
        /// </summary>
        private static double angle(double dx0, double dy0, double dx1, double dy1)
        {
            double d0d1 = dx0 * dx1 + dy0 * dy1;
            // This product is zero when either vector has zero length, and then no direction
            // exists.
            var l1 = (Math.Sqrt(dx0 * dx0 + dy0 * dy0) * Math.Sqrt(dx1 * dx1 + dy1 * dy1));
            if (l1 == 0) {
                return 0;
            }

            // Atan2 of the cross product and the dot product gives the signed angle: (1,0) against
            // (-1,0) gives a cross of 0 and a dot of -1, so the result is π, or 180 degrees.
            double delta = Math.Atan2(dx0 * dy1 - dy0 * dx1, d0d1);
            return delta / Math.PI * 180.0;
        }
    }
}

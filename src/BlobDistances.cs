using System;
using System.Collections.Generic;
using System.Linq;

namespace AstroBlinker
{
    public class BlobDistances
    {
        /*
         * The distance between two blobs of one image, indexA < indexB
         */
        public class BlobDistance
        {
            public int indexA;
            public int indexB;
            public double distance;
        }

        /*
         * A blob of image A and the blob of image B that shares the most distances with it
         */
        public class BlobIndexLink
        {
            public int indexA;
            public int indexB;
            public int matches;
        }

        /*
         * Maps a point p of image B onto image A as R(-theta)(p - cogB) + cogB + (dx, dy)
         */
        public class BlobTransformation
        {
            public double dx;
            public double dy;
            public double theta; // degrees
            public double cogB_x;
            public double cogB_y;
        }

        /*
         * Distances between all pairs of blobs whose centres lie at most maxDistance apart
         */
        public static List<BlobDistance> CalculateBlobDistances(List<BlobDetector.Blob> blobs, double maxDistance)
        {
            List<BlobDistance> distances = new List<BlobDistance>();

            for (int i = 0; i < blobs.Count; i++)
            {
                for (int j = i + 1; j < blobs.Count; j++)
                {
                    double d = blobs[i].distance(blobs[j]);
                    if (d <= maxDistance)
                        distances.Add(new BlobDistance { indexA = i, indexB = j, distance = d });
                }
            }

            return distances;
        }

        /// <summary>
        /// Counts for each blob a of A and b of B the pairs of distances, one ending in a and one
        /// ending in b, whose lengths differ by at most tolerance. Each blob of A links to the blob
        /// of B with the highest count; the links are ordered most matches first and a blob of B
        /// is kept by its best link only.
        /// </summary>
        public static List<BlobIndexLink> FindBestMatches(List<BlobDistance> distancesA, List<BlobDistance> distancesB, double tolerance)
        {
            int countA = 1 + distancesA.Max(d => d.indexB);
            int countB = 1 + distancesB.Max(d => d.indexB);
            int[,] matches = new int[countA, countB];

            // B is sorted by length, so only the distances within the tolerance are visited.
            List<BlobDistance> sortedB = distancesB.OrderBy(d => d.distance).ToList();
            double[] lengthsB = sortedB.Select(d => d.distance).ToArray();

            foreach (BlobDistance dA in distancesA)
            {
                int first = Array.BinarySearch(lengthsB, dA.distance - tolerance);
                if (first < 0)
                    first = ~first;
                while (first > 0 && lengthsB[first - 1] >= dA.distance - tolerance)
                    first--;

                for (int k = first; k < lengthsB.Length && lengthsB[k] <= dA.distance + tolerance; k++)
                {
                    BlobDistance dB = sortedB[k];
                    matches[dA.indexA, dB.indexA]++;
                    matches[dA.indexA, dB.indexB]++;
                    matches[dA.indexB, dB.indexA]++;
                    matches[dA.indexB, dB.indexB]++;
                }
            }

            List<BlobIndexLink> candidates = new List<BlobIndexLink>();
            for (int a = 0; a < countA; a++)
            {
                BlobIndexLink best = new BlobIndexLink { indexA = a, indexB = -1, matches = 0 };
                for (int b = 0; b < countB; b++)
                {
                    if (matches[a, b] > best.matches)
                    {
                        best.indexB = b;
                        best.matches = matches[a, b];
                    }
                }
                if (best.matches > 0)
                    candidates.Add(best);
            }

            List<BlobIndexLink> links = new List<BlobIndexLink>();
            HashSet<int> usedB = new HashSet<int>();
            foreach (BlobIndexLink link in candidates.OrderByDescending(l => l.matches))
            {
                if (usedB.Add(link.indexB))
                    links.Add(link);
            }

            return links;
        }

        /// <summary>
        /// Fits shift and rotation to the first count links. The rotation is the mean signed angle
        /// from each star's offset to A's centre of gravity to its offset to B's, in degrees.
        /// </summary>
        public static BlobTransformation CalculateTransformation(List<BlobDetector.Blob> blobsA, List<BlobDetector.Blob> blobsB, List<BlobIndexLink> links, int count)
        {
            count = Math.Min(count, links.Count);
            if (count < 2)
                return null;

            double cogA_x = 0, cogA_y = 0, cogB_x = 0, cogB_y = 0;
            for (int i = 0; i < count; i++)
            {
                cogA_x += blobsA[links[i].indexA].brightnessCentreX / count;
                cogA_y += blobsA[links[i].indexA].brightnessCentreY / count;
                cogB_x += blobsB[links[i].indexB].brightnessCentreX / count;
                cogB_y += blobsB[links[i].indexB].brightnessCentreY / count;
            }

            double theta = 0;
            for (int i = 0; i < count; i++)
            {
                BlobDetector.Blob a = blobsA[links[i].indexA];
                BlobDetector.Blob b = blobsB[links[i].indexB];
                double angleDeg = (Math.Atan2(b.brightnessCentreY - cogB_y, b.brightnessCentreX - cogB_x) -
                                   Math.Atan2(a.brightnessCentreY - cogA_y, a.brightnessCentreX - cogA_x)) / Math.PI * 180.0;
                if (angleDeg > 180)
                    angleDeg -= 360;
                else if (angleDeg <= -180)
                    angleDeg += 360;
                theta += angleDeg / count;
            }

            return new BlobTransformation { dx = cogA_x - cogB_x, dy = cogA_y - cogB_y, theta = theta, cogB_x = cogB_x, cogB_y = cogB_y };
        }
    }
}

/*
 * Checks the blob geometry of BlobDistances on hand-built blobs and distance lists: which pairs
 * CalculateBlobDistances keeps, how FindBestMatches applies its tolerance and settles a star of B
 * claimed by several stars of A, and what CalculateTransformation returns for too few links and
 * for a known turn and shift.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Blob = AstroBlinker.BlobDetector.Blob;
using Distance = AstroBlinker.BlobDistances.BlobDistance;
using Link = AstroBlinker.BlobDistances.BlobIndexLink;

namespace AstroBlinker.Tests
{
    public class BlobDistancesTests
    {
        /// <summary>
        /// Reads the arguments as x, y pairs of brightness centres; an odd trailing value is
        /// dropped by the integer division.
        /// </summary>
        private static List<Blob> Blobs(params double[] xy)
        {
            return Enumerable.Range(0, xy.Length / 2)
                .Select(i => new Blob { brightnessCentreX = xy[2 * i], brightnessCentreY = xy[2 * i + 1] }).ToList();
        }

        [Fact]
        public void DistancesAreTakenUpToMaxDistanceAndNeedTwoStars()
        {
            // The distance from 0 to 1 is exactly 50 and is kept, as the limit is inclusive; the
            // distance from 0 to 2 is 51 and is dropped; the distance from 1 to 2 is about 31.95,
            // printed as 32.
            var distances = BlobDistances.CalculateBlobDistances(Blobs(0, 0, 30, 40, 0, 51), 50);

            Assert.Equal(new[] { "0-1:50", "1-2:32" },
                distances.Select(d => d.indexA + "-" + d.indexB + ":" + d.distance.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)));
            // A single blob has no pair, so the list is empty.
            Assert.Empty(BlobDistances.CalculateBlobDistances(Blobs(0, 0), 50));
        }

        [Theory]
        [InlineData(12.5, 1)]
        [InlineData(12.6, 0)]
        public void LengthsMatchWithinTheTolerance(double lengthB, int links)
        {
            var a = new List<Distance> { new Distance { indexA = 0, indexB = 1, distance = 10 } };
            var b = new List<Distance> { new Distance { indexA = 0, indexB = 1, distance = lengthB } };

            // B's lengths are visited only while they are at most 10 + 2.5, so 12.5 links the pair
            // and 12.6 leaves no match and no link.
            Assert.Equal(links, BlobDistances.FindBestMatches(a, b, 2.5).Count);
        }

        [Fact]
        public void AStarOfBIsKeptByTheLinkWithMostMatches()
        {
            // Star 0 ends both distances on each side: A0-B0 share 2 matches, A1 and A2 only 1
            // with B0, their best.
            var a = new List<Distance> { new Distance { indexA = 0, indexB = 1, distance = 10 }, new Distance { indexA = 0, indexB = 2, distance = 20 } };
            var b = new List<Distance> { new Distance { indexA = 0, indexB = 1, distance = 10 }, new Distance { indexA = 0, indexB = 2, distance = 20 } };

            Link link = Assert.Single(BlobDistances.FindBestMatches(a, b, 2.5));
            Assert.Equal(new[] { 0, 0, 2 }, new[] { link.indexA, link.indexB, link.matches });
        }

        [Fact]
        public void TransformationNeedsTwoLinks()
        {
            var links = new List<Link> { new Link { indexA = 0, indexB = 0, matches = 5 } };

            Assert.Null(BlobDistances.CalculateTransformation(Blobs(0, 0, 10, 0), Blobs(0, 0, 10, 0), links, 3));
        }

        [Fact]
        public void ThetaTurnsFromAToBInImageCoordinates()
        {
            // B is A turned by +90 degrees (x to y, clockwise on screen) and moved by (100, 50).
            var links = new List<Link> { new Link { indexA = 0, indexB = 0 }, new Link { indexA = 1, indexB = 1 }, new Link { indexA = 2, indexB = 2 } };

            var t = BlobDistances.CalculateTransformation(Blobs(0, 0, 30, 0, 0, 60), Blobs(100, 50, 100, 80, 40, 50), links, 3);

            Assert.Equal(90, t.theta, 6);
            // cogA is the mean of A's centres, (10, 20), and cogB is the mean of B's, (80, 60), so
            // dx, dy is (10 - 80, 20 - 60).
            Assert.Equal(new[] { -70.0, -40.0, 80.0, 60.0 }, new[] { t.dx, t.dy, t.cogB_x, t.cogB_y });
        }
    }
}

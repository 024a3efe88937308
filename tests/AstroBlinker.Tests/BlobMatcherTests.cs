using System.Reflection;
using Xunit;

namespace AstroBlinker.Tests
{
    public class BlobMatcherTests
    {
        [Theory]
        [InlineData(1, 0, 0, -1, -90)] // turned clockwise on the image
        [InlineData(2, 3, 4, 6, 0)] // parallel, where rounding takes the cosine past 1
        public void AngleIsSignedFromTheFirstVectorToTheSecond(double dx0, double dy0, double dx1, double dy1, double degrees)
        {
            MethodInfo angle = typeof(BlobMatcher).GetMethod("angle", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(degrees, (double)angle.Invoke(null, new object[] { dx0, dy0, dx1, dy1 }), 6);
        }
    }
}

/*
 * Checks that Form1's title ends with the assembly version and that its about text names the two
 * images.
 */
using System.Windows.Forms;
using Xunit;

namespace AstroBlinker.Tests
{
    public class StartTests
    {
        [Fact]
        public void Form1ShowsItsVersionAndTheAboutText()
        {
            using (Form1 form = new Form1())
            {
                Assert.EndsWith(" - version " + typeof(Form1).Assembly.GetName().Version, form.Text);
                Assert.Contains("Image A and Image B", ((TextBox)FormDriver.Field(form, "textBoxAbout")).Text);
            }
        }
    }
}

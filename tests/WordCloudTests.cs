/*
 * Fetches word cloud images from the site's API with a plain, cookieless client. It checks their
 * size and that enough pixels of the expected colours were drawn. Get verifies the PNG signature
 * before decoding the bytes into a Bitmap, and Count tests every pixel against a predicate.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Portal.Tests
{
    public class WordCloudTests
    {
        private static Bitmap Get(string url)
        {
            using (var client = Site.Client())
            {
                var response = client.GetAsync(url).Result;
                Assert.True(response.IsSuccessStatusCode, url + ": " + response.StatusCode);
                var bytes = response.Content.ReadAsByteArrayAsync().Result;
                // The first four bytes must be the PNG signature: 0x89 followed by the letters
                // PNG.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
                return new Bitmap(new MemoryStream(bytes));
            }
        }

        private static int Count(Bitmap image, System.Func<Color, bool> match)
        {
            int n = 0;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    if (match(image.GetPixel(x, y)))
                        n++;
            return n;
        }

        [Fact]
        public void WordCloudIsAPngOfTheControllersSizeWithTheWordsDrawn()
        {
            // Values are word-weight pairs separated by semicolons; more than 200 dark pixels are
            // taken as words having been drawn.
            var image = Get("api/WordCloudAPI?values=Energized-3;Curious-1;Fine-5");
            Assert.Equal(650, image.Width);
            Assert.Equal(190, image.Height);
            Assert.True(Count(image, c => c.R < 128 && c.G < 128 && c.B < 128) > 200);
        }

        [Fact]
        public void ChangeColorDrawsEachWordInItsColour()
        {
            // Each entry adds a colour, with %23 being a URL-encoded #. The red word and the blue
            // word each need more than 50 strongly red or strongly blue pixels.
            var image = Get("api/WordCloudChangeColorAPI?values=Energized-3-%23ff0000;Fine-5-%230000ff");
            Assert.Equal(650, image.Width);
            Assert.Equal(250, image.Height);
            Assert.True(Count(image, c => c.R > 200 && c.G < 60 && c.B < 60) > 50);
            Assert.True(Count(image, c => c.B > 200 && c.R < 60 && c.G < 60) > 50);
        }
    }
}

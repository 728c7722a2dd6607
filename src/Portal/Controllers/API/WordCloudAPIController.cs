/*
 * Serves a PNG word cloud built from a query string of word counts. Get parses the text with
 * DecodeString and passes the counts to DrawByWC. DrawByWC places the words on a spiral with the
 * KnowledgePicker word cloud library, sizes them with LogSizer and renders them with SkiaSharp.
 * The Skia result is encoded to PNG, loaded as a System.Drawing image, and saved again as PNG into
 * the response body.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using System.Web.Hosting;
using System.Drawing.Text;

namespace Portal.Controllers.API
{
    public class WordCloudAPIController : ApiController
    {
        /// <summary>
        /// Parsing runs before any response or stream is built, so malformed text fails the request
        /// with no image; e.g. values "happy-3;sad-5" yields a cloud of two words.
        /// </summary>
        public HttpResponseMessage Get(string values)
        {
            var freq = DecodeString(values);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            MemoryStream stream = new MemoryStream();

            var theImage = DrawByWC(freq);
            // The image must still be alive, together with the stream it was loaded from, while it
            // is written out, so it is disposed only after the save.
            theImage.Save(stream, ImageFormat.Png);
            theImage.Dispose();
            // Rewinding lets StreamContent read the PNG from its first byte; left at the end, the
            // body would be empty. The stream now belongs to the response content, so it is not
            // disposed here.
            stream.Position = 0;
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            // The length is the whole PNG, because this stream holds nothing but the one saved
            // image.
            result.Content.Headers.ContentLength = stream.Length;
            return result;
        }

        /// <summary>
        /// Draws with a fixed 600 by 450 WordCloud from parallel lists of keys and values; Get
        /// takes the DrawByWC path instead.
        /// </summary>
        private Image Draw(List<string> Keys, List<int> Values)
        {

            var wc = new WordCloud.WordCloud(600, 450, true, Color.Black, 32, 2);

            return wc.Draw(Keys, Values);
        }
        Random rnd = new Random();

        /// <summary>
        /// Every count is raised by one before it drives word size, so a count of 0 becomes 1 and a
        /// count of 4 becomes 5.
        /// </summary>
        private Image DrawByWC(Dictionary<string, int> freq)
        {
            freq = freq.Select(p => new
            {
                Key = p.Key,
                Value = (p.Value) + 1
            }).ToDictionary(c => c.Key, x => x.Value);

            // Each entry gets an empty third argument, where the colour controller passes a
            // colour. The canvas is 650 by 190, fonts are set between 20 and 40, and items keep a
            // margin of 3.
            var sizerInput = new KnowledgePicker.WordCloud.WordCloudInput(freq.Select(p => new KnowledgePicker.WordCloud.Primitives.WordCloudEntry(p.Key, p.Value, "")))
            {
                Width = 650,
                Height = 190,
                MinFontSize = 20,
                MaxFontSize = 40,
                ItemMargin = 3
            };

            // Compute the sizes of the words.
            var sizer = new KnowledgePicker.WordCloud.Sizers.LogSizer(sizerInput);

            var skEngine = new KnowledgePicker.WordCloud.Drawing.SkGraphicEngine(sizer, sizerInput);

            // Define the layout
            var layout = new KnowledgePicker.WordCloud.Layouts.SpiralLayout(sizerInput);

            // Initialize a word cloud generator and draw the words.
            var cloudGenerator = new KnowledgePicker.WordCloud.WordCloudGenerator<SkiaSharp.SKBitmap>(sizerInput, skEngine, layout);
            // A separate white bitmap of the same size serves as the background. The generated
            // cloud is drawn onto it at the origin, then the cloud and the canvas are released.
            var bitmap = new SkiaSharp.SKBitmap(sizerInput.Width, sizerInput.Height);
            var canvas = new SkiaSharp.SKCanvas(bitmap);
            canvas.Clear(SkiaSharp.SKColors.White);
            var cloud = cloudGenerator.Draw();
            canvas.DrawBitmap(cloud, 0, 0);
            cloud.Dispose();
            canvas.Dispose();

            // Convert to Drawing.Image; the image reads the stream as long as it lives, so the stream stays open
            using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
            {
                // The Skia bitmap can be released here because its pixels are already encoded into
                // data.
                bitmap.Dispose();
                var inputStream = new MemoryStream();
                data.SaveTo(inputStream);
                inputStream.Position = 0;
                return Image.FromStream(inputStream);
            }
        }

        /// <summary>
        /// Maps a value to a font size through separate range checks; a value that falls in no
        /// range keeps the starting 15. For example, 30 gives 17 and 110 gives 30.
        /// </summary>
        private float GetFontSize(int val)
        {
            float x = 15;

            if (val >= 0 && val <= 20)
            {
                x = 15;
            }
            if (val > 20 && val <= 40)
            {
                x = 17;
            }

            if (val > 41 && val <= 60)
            {
                x = 20;
            }

            if (val > 61 && val <= 80)
            {
                x = 22;
            }
            if (val > 81 && val <= 100)
            {
                x = 25;
            }

            if (val > 100 && val <= 120)
            {
                x = 30;
            }
            if (val > 120 && val <= 140)
            {
                x = 30;
            }

            return x;

        }

        /// <summary>
        /// Reads "word-count" pairs separated by semicolons and adds a trailing space to each word;
        /// e.g. "a-2;b-7" gives "b "=7 and "a "=2, highest count first. A repeated word makes Add
        /// throw. A pair without a dash fails on entry[1], and a count that is not a number fails
        /// in int.Parse. Only the text before the first dash is the word, and the next segment must
        /// be the count.
        /// </summary>
        public Dictionary<string, int> DecodeString(string values)
        {
            var frequencies = new Dictionary<string, int>();
            string[] freq = values.Split(';');
            foreach (var emoji in freq)
            {
                var entry = emoji.Split('-');
                frequencies.Add(entry[0] + " ", int.Parse(entry[1]));
            }

            frequencies = frequencies.OrderByDescending(c => c.Value).ToDictionary(c => c.Key, x => x.Value);
            return frequencies;
        }

        /// <summary>
        /// Returns the first label in the list that contains value, or an empty string when none
        /// does. An empty value matches the first label, and a null value throws.
        /// </summary>
        public string parseEmoji(string value)
        {
            string[] emoji = {
                              "😄  Energized" , 
                              "🤓  Curious" ,  
                              "🙂  Productive" ,
                              "😴  Disengaged" ,
                              "😐  Fine" ,     
                              "😒  Blocked" ,  
                              "😟  Overwhelmed"
                             };

            var match = emoji.FirstOrDefault(c => c.Contains(value));
            return match != null ? match : "";
        }


        /// <summary>
        /// Converts encoded image bytes into a System.Drawing image through ImageConverter; the
        /// cast is needed because ConvertFrom returns object.
        /// </summary>
        public Image byteArrayToImage(byte[] byteArrayIn)
        {
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

            return (Image)converter.ConvertFrom(byteArrayIn);
        }
        /// <summary>
        /// Resolves the site-relative font path to a disk path, loads that file into a private
        /// collection, and returns its first family, or null when the collection has none.
        /// </summary>
        private FontFamily LoadCustomFont()
        {
            // retrieve the font file location
            string fontPath =
                HostingEnvironment.MapPath("~/Images/fonts/Highman.ttf");

            // create an instance of the private font collection class
            PrivateFontCollection customFont = new PrivateFontCollection();
            // add the file to the font collection
            customFont.AddFontFile(fontPath);

            // return the first custom font found
            return customFont.Families.FirstOrDefault();
        }
    }
}

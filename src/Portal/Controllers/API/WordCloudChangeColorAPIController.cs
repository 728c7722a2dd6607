/*
 * Serves a PNG word cloud in which each word carries its own colour text. DecodeString reads word,
 * count and colour triples into ImageObj items. DrawByWC passes each colour as the third argument
 * of a WordCloudEntry and lays the words out with the KnowledgePicker library on a white 650 by
 * 250 Skia canvas. Get returns the re-encoded image as image/png. Unlike the plain word cloud
 * controller, items keep their input order and repeated words are accepted.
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
    public class WordCloudChangeColorAPIController : ApiController
    {
        /// <summary>
        /// Bad input throws in DecodeString before the stream or response exists, so no image is
        /// returned; e.g. "ok-3-red" yields one word whose colour text "red" is passed on as given.
        /// </summary>
        public HttpResponseMessage Get(string values)
        {
            var freq = DecodeString(values);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            MemoryStream stream = new MemoryStream();

            var theImage = DrawByWC(freq);
            // The image is written while still alive, along with the stream behind it, and
            // disposed only afterwards.
            theImage.Save(stream, ImageFormat.Png);
            theImage.Dispose();
            // Rewind so StreamContent sends the PNG from its start; the response content now owns
            // the stream, so it stays open.
            stream.Position = 0;
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
            result.Content.Headers.ContentLength = stream.Length;
            return result;
        }

        /// <summary>
        /// Fixed 600 by 450 WordCloud drawing from parallel key and value lists, apart from the
        /// path Get follows.
        /// </summary>
        private Image Draw(List<string> Keys, List<int> Values)
        {

            var wc = new WordCloud.WordCloud(600, 450, true, Color.Black, 32, 2);

            return wc.Draw(Keys, Values);
        }
        Random rnd = new Random();

        private Image DrawByWC(List<ImageObj> freq)
        {
            // Builds fresh ImageObj copies, so the caller's list is left unchanged. Each count is
            // raised by one, e.g. a Value of 0 becomes 1, while key and colour stay as they are.
            freq = freq.Select(c => new ImageObj() { key = c.key, Value = (c.Value) + 1, Color = c.Color }).ToList();

            // The canvas is 650 by 250, taller than the plain cloud's 190, with fonts set between
            // 20 and 40 and a margin of 3 between items.
            var sizerInput = new KnowledgePicker.WordCloud.WordCloudInput(freq.Select(p => new KnowledgePicker.WordCloud.Primitives.WordCloudEntry(p.key, p.Value,p.Color))) { Width = 650, Height = 250, MinFontSize = 20, MaxFontSize = 40, ItemMargin = 3 };

            // Compute the sizes of the words.
            var sizer = new KnowledgePicker.WordCloud.Sizers.LogSizer(sizerInput);

            var skEngine = new KnowledgePicker.WordCloud.Drawing.SkGraphicEngine(sizer, sizerInput);

            // Define the layout
            var layout = new KnowledgePicker.WordCloud.Layouts.SpiralLayout(sizerInput);

            // Initialize a word cloud generator and draw the words.
            var cloudGenerator = new KnowledgePicker.WordCloud.WordCloudGenerator<SkiaSharp.SKBitmap>(sizerInput, skEngine, layout);
            // A white bitmap of the canvas size takes the generated cloud drawn at its origin,
            // after which the cloud and the canvas are released.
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
                // The bitmap is already encoded into data, so it can be released before the bytes
                // are copied out.
                bitmap.Dispose();
                var inputStream = new MemoryStream();
                data.SaveTo(inputStream);
                inputStream.Position = 0;
                return Image.FromStream(inputStream);
            }
        }

        /// <summary>
        /// Range checks map a value to a font size; any value that matches no range returns the
        /// starting 15. For example, 50 gives 20.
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
        /// Splits the text on semicolons, then each entry on dashes into word, count and colour,
        /// adding a space after the word; e.g. "ok-3-red;no-1-blue" gives two items in that order.
        /// A missing count or colour throws IndexOutOfRangeException, a count that is not a number
        /// throws in int.Parse, and a dash inside a word shifts every later part.
        /// </summary>
        public List<ImageObj> DecodeString(string values)
        {
            var words = new List<ImageObj>();
            string[] freq = values.Split(';');
            foreach (var emoji in freq)
            {
                var word = new ImageObj();
                var entry = emoji.Split('-');
                word.key = entry[0] + " ";
                word.Value = int.Parse(entry[1]);
                word.Color = entry[2];
                words.Add(word);

            }
          
            return words;
        }

        /// <summary>
        /// Gives the first label in the list that contains value, or an empty string when there is
        /// no match. An empty value matches the first label, and null throws.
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
        /// Turns encoded image bytes into a System.Drawing image through ImageConverter, casting
        /// the object that ConvertFrom returns.
        /// </summary>
        public Image byteArrayToImage(byte[] byteArrayIn)
        {
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

            return (Image)converter.ConvertFrom(byteArrayIn);
        }
        /// <summary>
        /// Maps the site-relative font path to disk, loads that file into a private collection, and
        /// returns its first family, or null if none loaded.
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

    /// <summary>
    /// One word of the coloured cloud: its text with a trailing space, its count, and the colour
    /// text that DrawByWC hands straight to the word cloud entry.
    /// </summary>
    public class ImageObj
    {
        public string key { get; set; }

        public int Value { get; set; }

        public string Color { get; set; }
    }
}

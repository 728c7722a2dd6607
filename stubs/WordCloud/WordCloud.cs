// Stand-in for the System.Drawing-based WordCloud package (not served here): class WordCloud.WordCloud with the
// constructor and Draw(words, frequencies) that the Portal's WordCloud API controllers use. Words are placed on the
// same Archimedean spiral as KnowledgePicker.WordCloud.Layouts.SpiralLayout.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using KnowledgePicker.WordCloud;
using KnowledgePicker.WordCloud.Layouts;
using KnowledgePicker.WordCloud.Primitives;

namespace WordCloud
{
    public class WordCloud
    {
        private const float MinFontSize = 6f;
        private const int Margin = 2;
        private readonly int width, height, fontStep;
        private readonly bool useRank;
        private readonly Color fontColor;
        private readonly float maxFontSize;

        /// <param name="useRank">size by rank (the n-th most frequent word gets maxFontSize - n * fontStep) instead of by frequency</param>
        public WordCloud(int width, int height, bool useRank, Color fontColor, float maxFontSize, int fontStep)
        {
            this.width = width;
            this.height = height;
            this.useRank = useRank;
            this.fontColor = fontColor;
            this.maxFontSize = maxFontSize;
            this.fontStep = fontStep;
        }

        public Image Draw(List<string> words, List<int> frequencies)
        {
            var items = words.Zip(frequencies, (w, f) => new { Word = w, Freq = f }).OrderByDescending(i => i.Freq).ToList();
            int maxFreq = Math.Max(1, items.Select(i => i.Freq).DefaultIfEmpty(1).Max());
            var layout = new SpiralLayout(new WordCloudInput(new WordCloudEntry[0]) { Width = width, Height = height });
            var taken = new List<Box>();
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(fontColor))
            using (var format = new StringFormat(StringFormat.GenericTypographic))
            {
                g.Clear(Color.White);
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                for (int rank = 0; rank < items.Count; rank++)
                {
                    float size = useRank ? maxFontSize - rank * fontStep : maxFontSize * items[rank].Freq / maxFreq;
                    using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(size, MinFontSize), GraphicsUnit.Pixel))
                    {
                        SizeF measured = g.MeasureString(items[rank].Word, font, PointF.Empty, format);
                        Box box;
                        if (measured.Width <= 0 || !layout.TryPlace(measured.Width + 2 * Margin, measured.Height + 2 * Margin, taken, out box))
                            continue;
                        taken.Add(box);
                        g.DrawString(items[rank].Word, font, brush, box.X + Margin, box.Y + Margin, format);
                    }
                }
            }
            return bitmap;
        }
    }
}

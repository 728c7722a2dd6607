// Stand-in for the KnowledgePicker.WordCloud package (not served here): only what the Portal's WordCloud API
// controllers use. A log sizer, an Archimedean spiral layout and a SkiaSharp engine drawing onto an SKBitmap.
using System;
using System.Collections.Generic;
using System.Linq;
using KnowledgePicker.WordCloud.Drawing;
using KnowledgePicker.WordCloud.Layouts;
using KnowledgePicker.WordCloud.Primitives;
using KnowledgePicker.WordCloud.Sizers;
using SkiaSharp;

namespace KnowledgePicker.WordCloud.Primitives
{
    public class WordCloudEntry
    {
        public WordCloudEntry(string word, int count, string color)
        {
            Word = word ?? "";
            Count = count;
            Color = color ?? "";
        }

        public string Word { get; }
        public int Count { get; }
        /// <summary>"#rrggbb" (or "rrggbb"); "" for the engine's default colour.</summary>
        public string Color { get; }
    }

    /// <summary>An axis-aligned rectangle in pixels.</summary>
    public struct Box
    {
        public Box(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }

        public bool Overlaps(Box o)
        {
            return X < o.X + o.Width && o.X < X + Width && Y < o.Y + o.Height && o.Y < Y + Height;
        }
    }

    /// <summary>A word with the box (margin included) that the layout gave it.</summary>
    public class PlacedWord
    {
        public PlacedWord(WordCloudEntry entry, Box box) { Entry = entry; Box = box; }

        public WordCloudEntry Entry { get; }
        public Box Box { get; }
    }
}

namespace KnowledgePicker.WordCloud
{
    public class WordCloudInput
    {
        public WordCloudInput(IEnumerable<WordCloudEntry> entries)
        {
            Entries = entries.ToList();
        }

        public IList<WordCloudEntry> Entries { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MinFontSize { get; set; }
        public int MaxFontSize { get; set; }
        public int ItemMargin { get; set; }
    }

    /// <summary>Places the words, largest count first, then has the engine draw the ones that fit.</summary>
    public class WordCloudGenerator<TBitmap>
    {
        private readonly WordCloudInput input;
        private readonly IGraphicEngine<TBitmap> engine;
        private readonly SpiralLayout layout;

        public WordCloudGenerator(WordCloudInput input, IGraphicEngine<TBitmap> engine, SpiralLayout layout)
        {
            this.input = input;
            this.engine = engine;
            this.layout = layout;
        }

        public TBitmap Draw()
        {
            var placed = new List<PlacedWord>();
            var taken = new List<Box>();
            foreach (var entry in input.Entries.OrderByDescending(e => e.Count))
            {
                Box size = engine.Measure(entry);
                if (size.Width <= 0 || size.Height <= 0)
                    continue;
                float margin = input.ItemMargin;
                Box box;
                if (!layout.TryPlace(size.Width + 2 * margin, size.Height + 2 * margin, taken, out box))
                    continue; // does not fit anywhere: skipped
                taken.Add(box);
                placed.Add(new PlacedWord(entry, box));
            }
            return engine.Render(placed);
        }
    }
}

namespace KnowledgePicker.WordCloud.Sizers
{
    /// <summary>Font size between MinFontSize and MaxFontSize by the logarithm of the count.</summary>
    public class LogSizer
    {
        private readonly WordCloudInput input;
        private readonly double minLog, maxLog;

        public LogSizer(WordCloudInput input)
        {
            this.input = input;
            var logs = input.Entries.Select(e => Log(e.Count)).DefaultIfEmpty(0).ToList();
            minLog = logs.Min();
            maxLog = logs.Max();
        }

        public float GetFontSize(int count)
        {
            if (maxLog <= minLog)
                return input.MaxFontSize;
            double t = (Log(count) - minLog) / (maxLog - minLog);
            return (float)(input.MinFontSize + t * (input.MaxFontSize - input.MinFontSize));
        }

        private static double Log(int count)
        {
            return Math.Log(1 + Math.Max(count, 0));
        }
    }
}

namespace KnowledgePicker.WordCloud.Layouts
{
    /// <summary>Walks an Archimedean spiral (r = a * theta) out from the centre of the canvas.</summary>
    public class SpiralLayout
    {
        private const float TurnSpacing = 4f; // pixels between two turns of the spiral
        private readonly WordCloudInput input;

        public SpiralLayout(WordCloudInput input)
        {
            this.input = input;
        }

        /// <summary>First box of the given size centred on the spiral that lies inside the canvas and overlaps none of <paramref name="taken"/>.</summary>
        public bool TryPlace(float width, float height, IList<Box> taken, out Box box)
        {
            float cx = input.Width / 2f, cy = input.Height / 2f;
            double a = TurnSpacing / (2 * Math.PI);
            double maxRadius = Math.Sqrt(cx * cx + cy * cy);
            double theta = 0;
            for (double r = 0; r <= maxRadius; r = a * theta)
            {
                float x = (float)(cx + r * Math.Cos(theta) - width / 2);
                float y = (float)(cy + r * Math.Sin(theta) - height / 2);
                var candidate = new Box(x, y, width, height);
                if (x >= 0 && y >= 0 && x + width <= input.Width && y + height <= input.Height && !taken.Any(candidate.Overlaps))
                {
                    box = candidate;
                    return true;
                }
                theta += Math.Min(0.5, 1.5 / Math.Max(r, 1)); // steps of about 1.5 px along the curve
            }
            box = default(Box);
            return false;
        }
    }
}

namespace KnowledgePicker.WordCloud.Drawing
{
    public interface IGraphicEngine<TBitmap>
    {
        /// <summary>Size of the word's ink at its font size (X and Y are 0).</summary>
        Box Measure(WordCloudEntry entry);

        /// <summary>A new transparent bitmap of the input's size with each word drawn inside its box (less the margin).</summary>
        TBitmap Render(IEnumerable<PlacedWord> words);
    }

    public class SkGraphicEngine : IGraphicEngine<SKBitmap>
    {
        private static readonly SKColor DefaultColor = new SKColor(0x33, 0x33, 0x33);
        private readonly LogSizer sizer;
        private readonly WordCloudInput input;

        public SkGraphicEngine(LogSizer sizer, WordCloudInput input)
        {
            this.sizer = sizer;
            this.input = input;
        }

        public Box Measure(WordCloudEntry entry)
        {
            using (var paint = CreatePaint(entry))
            {
                var bounds = new SKRect();
                paint.MeasureText(entry.Word, ref bounds);
                return new Box(0, 0, bounds.Width, bounds.Height);
            }
        }

        public SKBitmap Render(IEnumerable<PlacedWord> words)
        {
            var bitmap = new SKBitmap(input.Width, input.Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                foreach (var word in words)
                {
                    using (var paint = CreatePaint(word.Entry))
                    {
                        var bounds = new SKRect();
                        paint.MeasureText(word.Entry.Word, ref bounds);
                        // DrawText takes the baseline origin; the ink starts at (bounds.Left, bounds.Top) from it.
                        float x = word.Box.X + input.ItemMargin - bounds.Left;
                        float y = word.Box.Y + input.ItemMargin - bounds.Top;
                        canvas.DrawText(word.Entry.Word, x, y, paint);
                    }
                }
            }
            return bitmap;
        }

        private SKPaint CreatePaint(WordCloudEntry entry)
        {
            SKColor color;
            if (string.IsNullOrWhiteSpace(entry.Color) || !SKColor.TryParse(entry.Color.Trim(), out color))
                color = DefaultColor;
            return new SKPaint
            {
                IsAntialias = true,
                Color = color,
                TextSize = sizer.GetFontSize(entry.Count),
                Typeface = SKTypeface.Default
            };
        }
    }
}

// Stand-in for SlimDX on this machine (namespace SlimDX.DirectWrite): text formats and layouts backed by
// System.Drawing fonts. Font sizes are DIPs, i.e. pixels at 96 dpi; a family that is not installed falls
// back to System.Drawing's default. Layout metrics come from Graphics.MeasureString (typographic format,
// wrapped at the layout's maximum width). Weight, style, stretch and locale are kept but not applied.
using System;
using System.Drawing;
using Gdi = System.Drawing;

namespace SlimDX.DirectWrite
{
    public enum FactoryType
    {
        Isolated = 1,
    }

    public enum FontWeight
    {
        Normal = 400,
    }

    public enum FontStyle
    {
        Normal = 0,
    }

    public enum FontStretch
    {
        Medium = 5,
    }

    public enum TextAlignment
    {
        Leading = 0,
        Center = 2,
    }

    /// <summary>Makes text formats and layouts; holds nothing.</summary>
    public class Factory : ComObject
    {
        public Factory()
        {
        }

        public Factory(FactoryType factoryType)
        {
        }
    }

    /// <summary>Size of laid-out text in DIPs.</summary>
    public struct TextMetrics
    {
        private readonly float width;
        private readonly float height;

        internal TextMetrics(float width, float height)
        {
            this.width = width;
            this.height = height;
        }

        public float Width
        {
            get { return width; }
        }

        public float Height
        {
            get { return height; }
        }
    }

    /// <summary>
    /// A font family and size (plus alignment). A size that is not above zero gives no font: such text
    /// measures 0 x 0 and draws nothing.
    /// </summary>
    public class TextFormat : ComObject
    {
        // Widths at or above this are treated as unbounded (e.g. float.MaxValue for "no limit").
        private const float Unbounded = 1e6f;
        private static readonly object measureLock = new object();
        private static Gdi.Bitmap measureBitmap;
        private static Graphics measureGraphics;

        private readonly object fontLock = new object();
        private readonly string familyName;
        private readonly float fontSize;
        private Font font;

        public TextFormat(Factory factory, string familyName, FontWeight weight, FontStyle style, FontStretch stretch,
                          float fontSize, string localeName)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            this.familyName = familyName;
            this.fontSize = fontSize;
            TextAlignment = TextAlignment.Leading;
        }

        internal TextFormat(TextFormat format)
        {
            format.ThrowIfDisposed();
            familyName = format.familyName;
            fontSize = format.fontSize;
            TextAlignment = format.TextAlignment;
        }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>The System.Drawing font (pixel units), made on first use; null for a size not above 0.</summary>
        internal Font Font
        {
            get
            {
                ThrowIfDisposed();
                lock (fontLock)
                {
                    if (font == null && fontSize > 0f && !float.IsInfinity(fontSize))
                        font = CreateFont(familyName, fontSize);
                    return font;
                }
            }
        }

        /// <summary>Typographic layout: wraps words, keeps partly visible lines, no extra padding.</summary>
        internal StringFormat CreateStringFormat()
        {
            StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags &= ~StringFormatFlags.LineLimit;
            format.FormatFlags |= StringFormatFlags.NoClip;
            format.Trimming = StringTrimming.None;
            format.Alignment = TextAlignment == TextAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            return format;
        }

        /// <summary>A layout width for System.Drawing, where 0 means no limit.</summary>
        internal static float LayoutLength(float length)
        {
            return length > 0f && length < Unbounded ? length : 0f;
        }

        internal static SizeF Measure(string text, Font font, float maxWidth, StringFormat format)
        {
            lock (measureLock)
            {
                if (measureBitmap == null)
                {
                    measureBitmap = new Gdi.Bitmap(1, 1);
                    measureGraphics = Graphics.FromImage(measureBitmap);
                    measureGraphics.PageUnit = GraphicsUnit.Pixel;
                    measureGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                }

                // Like DirectWrite, empty text still has the height of one line.
                if (string.IsNullOrEmpty(text))
                    return new SizeF(0f, font.GetHeight(measureGraphics));

                return measureGraphics.MeasureString(text, font, new SizeF(LayoutLength(maxWidth), 0f), format);
            }
        }

        internal override void Release()
        {
            lock (fontLock)
            {
                if (font != null)
                    font.Dispose();
                font = null;
            }
        }

        private static Font CreateFont(string familyName, float size)
        {
            if (!string.IsNullOrEmpty(familyName))
            {
                try
                {
                    return new Font(familyName, size, Gdi.FontStyle.Regular, GraphicsUnit.Pixel);
                }
                catch (ArgumentException)
                {
                }
            }

            return new Font(FontFamily.GenericSansSerif, size, Gdi.FontStyle.Regular, GraphicsUnit.Pixel);
        }
    }

    /// <summary>A text laid out in a box of maxWidth x maxHeight with a format's font.</summary>
    public class TextLayout : TextFormat
    {
        public TextLayout(Factory factory, string text, TextFormat format, float maxWidth, float maxHeight)
            : base(NotNull(format))
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            Text = text ?? string.Empty;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        internal string Text { get; private set; }
        internal float MaxWidth { get; private set; }
        internal float MaxHeight { get; private set; }

        /// <summary>
        /// Width and height of the text wrapped at MaxWidth. The height is that of all lines, even beyond
        /// MaxHeight; the width leaves out trailing spaces.
        /// </summary>
        public TextMetrics Metrics
        {
            get
            {
                Font font = Font;
                if (font == null)
                    return new TextMetrics(0f, 0f);

                using (StringFormat format = CreateStringFormat())
                {
                    SizeF size = Measure(Text, font, MaxWidth, format);
                    return new TextMetrics(size.Width, size.Height);
                }
            }
        }

        private static TextFormat NotNull(TextFormat format)
        {
            if (format == null)
                throw new ArgumentNullException("format");
            return format;
        }
    }
}

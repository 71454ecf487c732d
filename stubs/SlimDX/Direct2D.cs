// Stand-in for SlimDX on this machine (namespace SlimDX.Direct2D): render targets, brushes and bitmaps
// that draw through System.Drawing into an off-screen picture. A WindowRenderTarget shows its picture in
// the WinForms window of its handle at EndDraw; a target made by FromDXGI draws into a swap chain's back
// buffer, which SwapChain.Present shows. Sizes are pixels at 96 dpi.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Gdi = System.Drawing;
using GdiImaging = System.Drawing.Imaging;

namespace SlimDX.Direct2D
{
    public enum FactoryType
    {
        SingleThreaded = 0,
        MultiThreaded = 1,
    }

    public enum DebugLevel
    {
        None = 0,
        Error = 1,
    }

    public enum FeatureLevel
    {
        Default = 0,
    }

    public enum RenderTargetType
    {
        Default = 0,
        Hardware = 2,
    }

    [Flags]
    public enum RenderTargetUsage
    {
        None = 0,
    }

    public enum PresentOptions
    {
        Immediately = 2,
    }

    public enum AlphaMode
    {
        Premultiplied = 1,
        Ignore = 3,
    }

    [Flags]
    public enum DrawTextOptions
    {
        Clip = 2,
    }

    /// <summary>A pixel layout; kept, not used for drawing.</summary>
    public struct PixelFormat
    {
        internal readonly SlimDX.DXGI.Format Format;
        internal readonly AlphaMode AlphaMode;

        public PixelFormat(SlimDX.DXGI.Format format, AlphaMode alphaMode)
        {
            Format = format;
            AlphaMode = alphaMode;
        }
    }

    public struct BitmapProperties
    {
        public PixelFormat PixelFormat { get; set; }
    }

    /// <summary>Settings of a render target; kept, the stand-in always draws at 96 dpi.</summary>
    public struct RenderTargetProperties
    {
        public float HorizontalDpi { get; set; }
        public float VerticalDpi { get; set; }
        public FeatureLevel MinimumFeatureLevel { get; set; }
        public PixelFormat PixelFormat { get; set; }
        public RenderTargetType Type { get; set; }
        public RenderTargetUsage Usage { get; set; }
    }

    /// <summary>The window a WindowRenderTarget shows in and the pixel size of its picture.</summary>
    public struct WindowRenderTargetProperties
    {
        public IntPtr Handle { get; set; }
        public Size PixelSize { get; set; }
        public PresentOptions PresentOptions { get; set; }
    }

    public struct RoundedRectangle
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
    }

    /// <summary>Makes render targets; holds nothing.</summary>
    public class Factory : ComObject
    {
        public Factory(FactoryType factoryType, DebugLevel debugLevel)
        {
        }

        /// <summary>Always 96 x 96.</summary>
        public SizeF DesktopDpi
        {
            get { return new SizeF(96f, 96f); }
        }
    }

    public abstract class Brush : ComObject
    {
        internal Brush()
        {
        }

        internal abstract Color GdiColor { get; }
    }

    /// <summary>A brush of one colour (the Color4 it was made with, alpha honoured).</summary>
    public class SolidColorBrush : Brush
    {
        private readonly Color4 color;

        public SolidColorBrush(RenderTarget renderTarget, Color4 color)
        {
            if (renderTarget == null)
                throw new ArgumentNullException("renderTarget");

            this.color = color;
        }

        internal override Color GdiColor
        {
            get { return color.ToGdiColor(); }
        }
    }

    /// <summary>
    /// A picture copied from memory of 32 bpp premultiplied BGRA pixels (the DataStream), pitch bytes a row.
    /// </summary>
    public class Bitmap : ComObject
    {
        private Gdi.Bitmap image;

        public Bitmap(RenderTarget renderTarget, Size size, DataStream data, int pitch, BitmapProperties properties)
        {
            if (renderTarget == null)
                throw new ArgumentNullException("renderTarget");
            if (size.Width <= 0 || size.Height <= 0)
                throw new SlimDXException(Result.InvalidArgument);

            int rowBytes = size.Width * 4;
            bool hasData = data != null && data.Pointer != IntPtr.Zero;
            if (hasData && (pitch < rowBytes || data.Length < (long)pitch * (size.Height - 1) + rowBytes))
                throw new SlimDXException(Result.InvalidArgument);

            image = new Gdi.Bitmap(size.Width, size.Height, GdiImaging.PixelFormat.Format32bppPArgb);
            if (!hasData)
                return;

            GdiImaging.BitmapData target = image.LockBits(new Rectangle(Point.Empty, size), GdiImaging.ImageLockMode.WriteOnly,
                                                           GdiImaging.PixelFormat.Format32bppPArgb);
            try
            {
                byte[] row = new byte[rowBytes];
                for (int y = 0; y < size.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Pointer + y * pitch, row, 0, rowBytes);
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, rowBytes);
                }
            }
            finally
            {
                image.UnlockBits(target);
            }
        }

        /// <summary>The size in pixels (= DIPs at 96 dpi).</summary>
        public SizeF Size
        {
            get
            {
                ThrowIfDisposed();
                return new SizeF(image.Width, image.Height);
            }
        }

        internal Gdi.Bitmap Image
        {
            get
            {
                ThrowIfDisposed();
                return image;
            }
        }

        internal override void Release()
        {
            image.Dispose();
            image = null;
        }
    }

    /// <summary>
    /// Draws into an off-screen picture between BeginDraw and EndDraw (draw calls outside that pair do
    /// nothing). Thread-safe against GetFrameCopy and the window painting the last frame.
    /// </summary>
    public class RenderTarget : ComObject
    {
        private readonly FrameBuffer buffer;
        private readonly bool ownsBuffer;
        private readonly bool presentsOnEndDraw;
        private Graphics drawing;

        internal RenderTarget(FrameBuffer buffer, bool ownsBuffer, bool presentsOnEndDraw)
        {
            this.buffer = buffer;
            this.ownsBuffer = ownsBuffer;
            this.presentsOnEndDraw = presentsOnEndDraw;
            Transform = Matrix3x2.Identity;
        }

        /// <summary>A target that draws into the back buffer of the swap chain the surface came from.</summary>
        public static RenderTarget FromDXGI(Factory factory, SlimDX.DXGI.Surface surface, RenderTargetProperties properties)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            if (surface == null)
                throw new ArgumentNullException("surface");

            return new RenderTarget(surface.Buffer, false, false);
        }

        /// <summary>The size in DIPs, which at 96 dpi is the pixel size.</summary>
        public SizeF Size
        {
            get { return new SizeF(buffer.Size.Width, buffer.Size.Height); }
        }

        public Size PixelSize
        {
            get { return buffer.Size; }
        }

        /// <summary>Kept; drawing ignores it.</summary>
        public Matrix3x2 Transform { get; set; }

        /// <summary>A copy of the picture as it is now (for tests); the caller disposes it.</summary>
        public Gdi.Bitmap GetFrameCopy()
        {
            ThrowIfDisposed();
            return buffer.Copy();
        }

        public void BeginDraw()
        {
            ThrowIfDisposed();
            lock (buffer.Sync)
            {
                if (drawing == null)
                    drawing = buffer.OpenGraphics();
            }
        }

        /// <summary>
        /// Finishes the frame and, for a window target, shows it in the window. Without BeginDraw it throws
        /// SlimDXException (D2DERR_WRONG_STATE).
        /// </summary>
        public Result EndDraw()
        {
            ThrowIfDisposed();
            lock (buffer.Sync)
            {
                if (drawing == null)
                    throw new SlimDXException(Result.WrongState);

                drawing.Dispose();
                drawing = null;
            }

            if (presentsOnEndDraw)
                buffer.Present();

            return Result.Success;
        }

        /// <summary>Clears to opaque black.</summary>
        public void Clear()
        {
            Clear(new Color4(1f, 0f, 0f, 0f));
        }

        public void Clear(Color4 color)
        {
            Draw(g => g.Clear(color.ToGdiColor()));
        }

        public void DrawLine(Brush brush, PointF point1, PointF point2, float strokeWidth)
        {
            if (strokeWidth <= 0)
                return;

            Draw(g =>
            {
                using (Pen pen = new Pen(ColorOf(brush), strokeWidth))
                    g.DrawLine(pen, point1, point2);
            });
        }

        public void DrawRectangle(Brush brush, RectangleF rectangle, float strokeWidth)
        {
            if (strokeWidth <= 0)
                return;

            RectangleF r = Normalize(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            Draw(g =>
            {
                using (Pen pen = new Pen(ColorOf(brush), strokeWidth))
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            });
        }

        public void FillRectangle(Brush brush, RectangleF rectangle)
        {
            RectangleF r = Normalize(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            Draw(g =>
            {
                using (SolidBrush fill = new SolidBrush(ColorOf(brush)))
                    g.FillRectangle(fill, r);
            });
        }

        public void DrawRoundedRectangle(Brush brush, RoundedRectangle rectangle, float strokeWidth)
        {
            if (strokeWidth <= 0)
                return;

            Draw(g =>
            {
                using (GraphicsPath path = RoundedPath(rectangle))
                using (Pen pen = new Pen(ColorOf(brush), strokeWidth))
                    g.DrawPath(pen, path);
            });
        }

        public void FillRoundedRectangle(Brush brush, RoundedRectangle rectangle)
        {
            Draw(g =>
            {
                using (GraphicsPath path = RoundedPath(rectangle))
                using (SolidBrush fill = new SolidBrush(ColorOf(brush)))
                    g.FillPath(fill, path);
            });
        }

        /// <summary>
        /// Draws the layout's text from origin, wrapped at its maximum width and aligned as it says; with
        /// DrawTextOptions.Clip nothing shows outside its maximum width and height.
        /// </summary>
        public void DrawTextLayout(PointF origin, SlimDX.DirectWrite.TextLayout textLayout, Brush defaultBrush, DrawTextOptions options)
        {
            if (textLayout == null)
                throw new ArgumentNullException("textLayout");

            RectangleF box = new RectangleF(origin.X, origin.Y, textLayout.MaxWidth, textLayout.MaxHeight);
            DrawString(textLayout.Text, textLayout, box, defaultBrush, (options & DrawTextOptions.Clip) != 0);
        }

        /// <summary>Draws the text wrapped in the rectangle, aligned as the format says, not clipped.</summary>
        public void DrawText(string text, SlimDX.DirectWrite.TextFormat textFormat, Rectangle layoutRectangle, Brush defaultBrush)
        {
            if (textFormat == null)
                throw new ArgumentNullException("textFormat");

            DrawString(text, textFormat, layoutRectangle, defaultBrush, false);
        }

        /// <summary>
        /// Draws the bitmap stretched over the rectangle, with opacity from 0 to 1. Like Direct2D, an empty
        /// or non-finite rectangle draws nothing (GDI+ would leave its Graphics failed for good).
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, RectangleF destinationRectangle, float opacity)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");
            RectangleF r = destinationRectangle;
            if (!(opacity > 0f) || r.Width == 0f || r.Height == 0f || !IsFinite(r.Left + r.Top + r.Right + r.Bottom))
                return;

            Gdi.Bitmap image = bitmap.Image;
            PointF[] corners = { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Left, r.Bottom) };

            Draw(g =>
            {
                using (GdiImaging.ImageAttributes attributes = new GdiImaging.ImageAttributes())
                {
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    if (opacity < 1f)
                        attributes.SetColorMatrix(new GdiImaging.ColorMatrix { Matrix33 = opacity });

                    g.DrawImage(image, corners, new RectangleF(0, 0, image.Width, image.Height), GraphicsUnit.Pixel, attributes);
                }
            });
        }

        internal override void Release()
        {
            lock (buffer.Sync)
            {
                if (drawing != null)
                    drawing.Dispose();
                drawing = null;

                if (ownsBuffer)
                    buffer.Dispose();
            }
        }

        private void DrawString(string text, SlimDX.DirectWrite.TextFormat format, RectangleF box, Brush brush, bool clip)
        {
            if (string.IsNullOrEmpty(text))
                return;

            Font font = format.Font;
            if (font == null)
                return;

            Color color = ColorOf(brush);
            Draw(g =>
            {
                GraphicsState state = g.Save();
                try
                {
                    if (clip)
                        g.IntersectClip(box);

                    // Height 0 is unbounded: like Direct2D, lines below the box still show unless clipped.
                    RectangleF layout = new RectangleF(box.X, box.Y, SlimDX.DirectWrite.TextFormat.LayoutLength(box.Width), 0f);
                    using (StringFormat stringFormat = format.CreateStringFormat())
                    using (SolidBrush fill = new SolidBrush(color))
                        g.DrawString(text, font, fill, layout, stringFormat);
                }
                finally
                {
                    g.Restore(state);
                }
            });
        }

        private void Draw(Action<Graphics> paint)
        {
            ThrowIfDisposed();
            lock (buffer.Sync)
            {
                if (drawing != null)
                    paint(drawing);
            }
        }

        private static Color ColorOf(Brush brush)
        {
            if (brush == null)
                throw new ArgumentNullException("brush");

            return brush.GdiColor;
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        private static RectangleF Normalize(float left, float top, float right, float bottom)
        {
            float l = Math.Min(left, right), t = Math.Min(top, bottom);
            return new RectangleF(l, t, Math.Max(left, right) - l, Math.Max(top, bottom) - t);
        }

        private static GraphicsPath RoundedPath(RoundedRectangle rectangle)
        {
            RectangleF r = Normalize(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            float rx = Math.Min(Math.Abs(rectangle.RadiusX), r.Width / 2f);
            float ry = Math.Min(Math.Abs(rectangle.RadiusY), r.Height / 2f);

            GraphicsPath path = new GraphicsPath();
            if (!(rx > 0f) || !(ry > 0f))
            {
                path.AddRectangle(r);
                return path;
            }

            float dx = rx * 2f, dy = ry * 2f;
            path.AddArc(r.Left, r.Top, dx, dy, 180f, 90f);
            path.AddArc(r.Right - dx, r.Top, dx, dy, 270f, 90f);
            path.AddArc(r.Right - dx, r.Bottom - dy, dx, dy, 0f, 90f);
            path.AddArc(r.Left, r.Bottom - dy, dx, dy, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }

    /// <summary>
    /// A render target for a window: its picture has the PixelSize of the properties (the window's client
    /// size when that is empty) and EndDraw shows it in the WinForms control of the Handle. A handle with no
    /// control (e.g. IntPtr.Zero) just keeps the frames.
    /// </summary>
    public class WindowRenderTarget : RenderTarget
    {
        public WindowRenderTarget(Factory factory, RenderTargetProperties renderTargetProperties,
                                  WindowRenderTargetProperties windowRenderTargetProperties)
            : base(CreateBuffer(factory, windowRenderTargetProperties), true, true)
        {
        }

        private static FrameBuffer CreateBuffer(Factory factory, WindowRenderTargetProperties properties)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            Size size = properties.PixelSize;
            if (size.Width <= 0 || size.Height <= 0)
                size = FrameBuffer.ClientSizeOf(properties.Handle);

            return new FrameBuffer(properties.Handle, size);
        }
    }
}

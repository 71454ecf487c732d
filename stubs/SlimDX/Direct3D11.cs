// Stand-in for SlimDX on this machine (namespace SlimDX.Direct3D11): a device that only makes a swap chain
// (SlimDX.DXGI), clears render target views into their System.Drawing pictures and loads textures with
// System.Drawing. Viewports and render targets set on the context are stored, nothing is rasterized.
using System;
using SlimDX.DXGI;

namespace SlimDX.Direct3D11
{
    public enum DriverType
    {
        Hardware = 1,
    }

    [Flags]
    public enum DeviceCreationFlags
    {
        Debug = 2,
        BgraSupport = 0x20,
    }

    public struct Viewport
    {
        internal readonly float X;
        internal readonly float Y;
        internal readonly float Width;
        internal readonly float Height;

        public Viewport(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public class Device : ComObject
    {
        private Device()
        {
            ImmediateContext = new DeviceContext();
        }

        public DeviceContext ImmediateContext { get; private set; }

        /// <summary>
        /// Makes a device and a swap chain whose back buffer has the mode's size, or the client size of the
        /// OutputHandle's control when that is 0 x 0. A zero OutputHandle fails with DXGI_ERROR_INVALID_CALL.
        /// </summary>
        public static Result CreateWithSwapChain(DriverType driverType, DeviceCreationFlags flags, SwapChainDescription swapChainDescription,
                                                 out Device device, out SwapChain swapChain)
        {
            IntPtr handle = swapChainDescription.OutputHandle;
            if (handle == IntPtr.Zero)
                throw new SlimDXException(Result.DxgiInvalidCall);

            System.Drawing.Size size = new System.Drawing.Size(swapChainDescription.ModeDescription.Width,
                                                               swapChainDescription.ModeDescription.Height);
            if (size.Width <= 0 || size.Height <= 0)
                size = FrameBuffer.ClientSizeOf(handle);

            device = new Device();
            swapChain = new SwapChain(new FrameBuffer(handle, size));
            return Result.Success;
        }
    }

    /// <summary>Stores the viewports it is given.</summary>
    public class RasterizerWrapper
    {
        internal RasterizerWrapper()
        {
        }

        internal Viewport[] Viewports { get; private set; }

        public void SetViewports(Viewport viewport)
        {
            Viewports = new[] { viewport };
        }
    }

    /// <summary>Stores the render target it is given.</summary>
    public class OutputMergerWrapper
    {
        internal OutputMergerWrapper()
        {
        }

        internal RenderTargetView RenderTarget { get; private set; }

        public void SetTargets(RenderTargetView renderTargetView)
        {
            RenderTarget = renderTargetView;
        }
    }

    public class DeviceContext : ComObject
    {
        internal DeviceContext()
        {
            Rasterizer = new RasterizerWrapper();
            OutputMerger = new OutputMergerWrapper();
        }

        public RasterizerWrapper Rasterizer { get; private set; }

        public OutputMergerWrapper OutputMerger { get; private set; }

        /// <summary>Fills the view's picture with the colour; does nothing once the view or context is disposed.</summary>
        public void ClearRenderTargetView(RenderTargetView view, Color4 color)
        {
            if (view == null)
                throw new ArgumentNullException("view");
            if (IsDisposed || view.IsDisposed)
                return;

            view.Buffer.Clear(color.ToGdiColor());
        }
    }

    /// <summary>Something with a picture: a swap chain's back buffer or a loaded texture.</summary>
    public abstract class Resource : ComObject
    {
        internal Resource(FrameBuffer buffer, bool ownsBuffer)
        {
            Buffer = buffer;
            OwnsBuffer = ownsBuffer;
        }

        internal FrameBuffer Buffer { get; private set; }

        private bool OwnsBuffer { get; set; }

        /// <summary>The swap chain's back buffer as a resource; only Texture2D and index 0.</summary>
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            if (swapChain == null)
                throw new ArgumentNullException("swapChain");
            swapChain.ThrowIfDisposed();
            if (index != 0)
                throw new SlimDXException(Result.DxgiInvalidCall);
            if (typeof(T) != typeof(Texture2D))
                throw new SlimDXException(Result.NoInterface);

            return (T)(Resource)new Texture2D(swapChain.Buffer, false);
        }

        internal override void Release()
        {
            if (OwnsBuffer)
                Buffer.Dispose();
        }
    }

    public class Texture2D : Resource
    {
        internal Texture2D(FrameBuffer buffer, bool ownsBuffer)
            : base(buffer, ownsBuffer)
        {
        }

        /// <summary>Loads an image file; a missing file throws SlimDXException (D3D11_ERROR_FILE_NOT_FOUND).</summary>
        public static Texture2D FromFile(Device device, string fileName)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
                throw new SlimDXException(Result.D3D11FileNotFound);

            using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
                return new Texture2D(new FrameBuffer(image), true);
        }
    }

    /// <summary>Lets the context clear a resource's picture.</summary>
    public class RenderTargetView : ComObject
    {
        public RenderTargetView(Device device, Resource resource)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (resource == null)
                throw new ArgumentNullException("resource");

            Buffer = resource.Buffer;
        }

        internal FrameBuffer Buffer { get; private set; }
    }
}

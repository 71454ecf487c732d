// Stand-in for SlimDX on this machine (namespace SlimDX.DXGI): a swap chain whose back buffer is an
// off-screen System.Drawing picture for its OutputHandle window; Present shows it there (the WinForms
// control of that handle, on its UI thread). Used only by the test forms DxWindow and DXTestWindow.
using System;

namespace SlimDX.DXGI
{
    public enum Format
    {
        Unknown = 0,
        R8G8B8A8_UNorm = 28,
        B8G8R8A8_UNorm = 87,
    }

    [Flags]
    public enum Usage
    {
        RenderTargetOutput = 0x20,
    }

    [Flags]
    public enum SwapChainFlags
    {
        None = 0,
        AllowModeSwitch = 2,
    }

    public enum SwapEffect
    {
        Discard = 0,
    }

    [Flags]
    public enum PresentFlags
    {
        None = 0,
    }

    [Flags]
    public enum WindowAssociationFlags
    {
        IgnoreAltEnter = 2,
    }

    /// <summary>A display mode; width and height 0 mean "the size of the window".</summary>
    public struct ModeDescription
    {
        internal readonly int Width;
        internal readonly int Height;
        internal readonly Rational RefreshRate;
        internal readonly Format Format;

        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            Format = format;
        }
    }

    public struct SampleDescription
    {
        internal readonly int Count;
        internal readonly int Quality;

        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }
    }

    public struct SwapChainDescription
    {
        public int BufferCount { get; set; }
        public Usage Usage { get; set; }
        public IntPtr OutputHandle { get; set; }
        public bool IsWindowed { get; set; }
        public ModeDescription ModeDescription { get; set; }
        public SampleDescription SampleDescription { get; set; }
        public SwapChainFlags Flags { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public abstract class DXGIObject : ComObject
    {
        internal DXGIObject()
        {
        }

        /// <summary>The object this one came from; only a DXGI Factory can be asked for.</summary>
        public T GetParent<T>() where T : DXGIObject
        {
            ThrowIfDisposed();
            if (typeof(T) == typeof(Factory))
                return (T)(DXGIObject)new Factory();

            throw new SlimDXException(Result.NoInterface);
        }
    }

    public class Factory : DXGIObject
    {
        internal Factory()
        {
        }

        /// <summary>Accepted and ignored; succeeds.</summary>
        public Result SetWindowAssociation(IntPtr handle, WindowAssociationFlags flags)
        {
            ThrowIfDisposed();
            return Result.Success;
        }
    }

    /// <summary>
    /// Owns the back buffer. Calls on a disposed swap chain do nothing (the test form's timer may still tick
    /// once after the form has disposed it).
    /// </summary>
    public class SwapChain : DXGIObject
    {
        internal SwapChain(FrameBuffer buffer)
        {
            Buffer = buffer;
        }

        internal FrameBuffer Buffer { get; private set; }

        /// <summary>Shows the back buffer in the window; returns DXGI_ERROR_INVALID_CALL when disposed.</summary>
        public Result Present(int syncInterval, PresentFlags flags)
        {
            if (IsDisposed)
                return new Result(Result.DxgiInvalidCall);

            Buffer.Present();
            return Result.Success;
        }

        internal override void Release()
        {
            Buffer.Dispose();
        }
    }

    /// <summary>A view of a swap chain's back buffer, for Direct2D to draw into.</summary>
    public class Surface : DXGIObject
    {
        private Surface(FrameBuffer buffer)
        {
            Buffer = buffer;
        }

        internal FrameBuffer Buffer { get; private set; }

        /// <summary>The back buffer; only index 0 exists.</summary>
        public static Surface FromSwapChain(SwapChain swapChain, int index)
        {
            if (swapChain == null)
                throw new ArgumentNullException("swapChain");
            swapChain.ThrowIfDisposed();
            if (index != 0)
                throw new SlimDXException(Result.DxgiInvalidCall);

            return new Surface(swapChain.Buffer);
        }
    }
}

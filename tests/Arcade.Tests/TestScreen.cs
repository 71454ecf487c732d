using System;
using System.Drawing;

namespace Arcade.Tests
{
	/// <summary>
	/// Single frames drawn into an off-screen target of their own while the front end's window
	/// waits.
	/// </summary>
	static class TestScreen
	{
		/// <summary>
		/// The front end's window: one D2DWindow a process, as in the program.
		/// </summary>
		public static D2DWindow Window
		{
			get { return TestFrontEnd.Get(false).Window; }
		}

		public static Bitmap Frame(Action draw, int width = 640, int height = 480)
		{
			lock (typeof(TestScreen))
			{
				// A frame already under way ends before D2DDraw's shared target is taken.
				Window.Paused = true;
				TestFrontEnd.waitOut(Window, "renderLock");
				var factory = new SlimDX.Direct2D.Factory(SlimDX.Direct2D.FactoryType.SingleThreaded, SlimDX.Direct2D.DebugLevel.None);
				var target = new SlimDX.Direct2D.WindowRenderTarget(factory, new SlimDX.Direct2D.RenderTargetProperties(),
					new SlimDX.Direct2D.WindowRenderTargetProperties() { Handle = IntPtr.Zero, PixelSize = new Size(width, height) });
				try
				{
					target.BeginDraw();
					target.Clear(new SlimDX.Color4(1, 0, 0, 0));
					D2DDraw.RenderTarget = target;
					draw();
					D2DDraw.RenderTarget = null;
					target.EndDraw();
					return target.GetFrameCopy();
				}
				finally
				{
					target.Dispose();
					Window.Paused = false;
				}
			}
		}
	}
}

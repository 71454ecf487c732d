using System;

namespace Arcade.Tests
{
	/// <summary>
	/// One D2DWindow for the tests, drawing off screen, as the start makes one before any input.
	/// </summary>
	static class TestScreen
	{
		static D2DWindow window;

		public static D2DWindow Window
		{
			get
			{
				lock (typeof(TestScreen))
				{
					if (window == null)
						window = new D2DWindow(IntPtr.Zero, 640, 480, 96, 96);
					return window;
				}
			}
		}
	}
}

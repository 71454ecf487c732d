using System;
using System.Windows.Forms;
using SlimDX.Windows;

namespace Arcade
{
	/// <summary>
	/// The start: no argument opens the front end; "dxtest" and "dxwindow" run the two DX test forms.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string mode = args.Length > 0 ? args[0].ToLowerInvariant() : null;
			if (mode == "dxtest")
			{
				Application.Run(new DXTestWindow());
				return;
			}
			if (mode == "dxwindow")
			{
				Application.Run(new DxWindow());
				return;
			}

			RenderForm form = new RenderForm() { Text = "Arcade", ClientSize = new System.Drawing.Size(1280, 720) };
			D2DWindow window = new D2DWindow(form.Handle, form.ClientSize.Width, form.ClientSize.Height, 96, 96);
			form.FormClosed += (o, e) => window.Dispose();
			Application.Run(form);
		}
	}
}

// Stand-in for SlimDX on this machine (namespace SlimDX.Windows): RenderForm is a plain WinForms Form,
// 800 x 600 inside, wide enough for what the test forms draw (DXTestWindow's text reaches x = 500).
namespace SlimDX.Windows
{
    public class RenderForm : System.Windows.Forms.Form
    {
        public RenderForm()
        {
            ClientSize = new System.Drawing.Size(800, 600);
        }
    }
}

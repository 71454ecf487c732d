namespace Arcade
{
	public interface iDXRenderable
	{
		/// <summary>
		/// Sort key in D2DWindow: lower depths are drawn first. addRenderable may raise it to avoid
		/// a clash.
		/// </summary>
		float Depth { get; set; }
		void Render();
	}
}

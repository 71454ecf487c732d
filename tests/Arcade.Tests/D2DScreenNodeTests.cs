/*
 * Checks that a D2DScreenNode's world location, scale, size, depth and drawing bounds compose with
 * its parent's, and that clearing Parent reattaches the node to D2DScreenNode.Root.
 */
using System.Drawing;
using Xunit;

namespace Arcade.Tests
{
	public class D2DScreenNodeTests
	{
		[Fact]
		public void WorldValuesComposeThroughTheParentChain()
		{
			D2DScreenNode parent = new D2DScreenNode() { LLocation = new PointF(10, 10), LScale = 2, LDepth = 0.5f };
			D2DScreenNode child = new D2DScreenNode() { Parent = parent, LLocation = new PointF(5, 1), LSize = new SizeF(4, 3), LScale = 1.5f, LDepth = 0.1f };
			Assert.Equal(new PointF(10, 10), parent.WLocation);
			// 10 + 5×2 and 10 + 1×2 give (20, 12); the scale 2×1.5 = 3 turns the size (4, 3) into
			// (12, 9).
			Assert.Equal(new PointF(20, 12), child.WLocation);
			Assert.Equal(3f, child.WScale);
			Assert.Equal(new SizeF(12, 9), child.WSize);
			Assert.Equal(0.62f, child.WDepth, 4);
			Assert.Equal(new RectangleF(20, 12, 12, 9), child.DrawingBounds);

			child.Parent = null;
			Assert.Same(D2DScreenNode.Root, child.Parent);
			Assert.Equal(new PointF(5, 1), child.WLocation);
			Assert.Equal(0.11f, child.WDepth, 4);
		}
	}
}

/*
 * Builds the Standard control panel through a subclass that reads its displayedControls, then
 * checks where each label was placed relative to its control.
 */
using System;
using System.Linq;
using Arcade.ControlsDisplay;
using Xunit;

namespace Arcade.Tests
{
	public class LabelFitterTests
	{
		/// <summary>
		/// Each tuple holds the control's x and y, followed by its label's textX and textY.
		/// </summary>
		class PanelProbe : Standard
		{
			public System.Collections.Generic.List<Tuple<float, float, float, float>> Points()
			{
				return displayedControls.Values.Select(c => Tuple.Create(c.x, c.y, c.textX, c.textY)).ToList();
			}
		}

		[Fact]
		public void LabelsStayInsideThePanelAndApart()
		{
			var points = new PanelProbe().Points();
			Assert.NotEmpty(points);
			foreach (var p in points)
			{
				// Each label must lie inside the 400 by 200 area and must not sit exactly on its
				// control. Any two labels must differ by more than 1 in summed horizontal and
				// vertical distance.
				Assert.InRange(p.Item3, 0, 400);
				Assert.InRange(p.Item4, 0, 200);
				Assert.False(p.Item1 == p.Item3 && p.Item2 == p.Item4);
			}
			for (int i = 0; i < points.Count; i++)
				for (int j = i + 1; j < points.Count; j++)
					Assert.True(Math.Abs(points[i].Item3 - points[j].Item3) + Math.Abs(points[i].Item4 - points[j].Item4) > 1);
		}
	}
}

/*
 * Covers the data side of a Machine and the controls display. ROM files found in a folder become
 * game records that survive storing and reloading, launch entries are attached with or without
 * arguments, and config-tool paths are quoted. ControlsWindow, Standard panels, SelectionWindow
 * and DxVisualElement classes are checked for layout, scale, highlight and formula results.
 * Several tests read or set shared static state such as Standard.GlobalScale and
 * DxVisualElement.classes, and one restores the value it changes.
 */
using System;
using System.IO;
using System.Linq;
using Arcade.ControlsDisplay;
using Xunit;

namespace Arcade.Tests
{
	public class DataTests
	{
		[Fact]
		public void StoredKnownGamesLoadAgain()
		{
			string folder = Path.Combine(Path.GetTempPath(), "known-" + Guid.NewGuid());
			string roms = Path.Combine(folder, "roms");
			Directory.CreateDirectory(roms);
			// The file name carries both the title and the parenthesised note; its content does
			// not matter.
			File.WriteAllText(Path.Combine(roms, "Galaxy Run (1982).zip"), "");
			Machine machine = new Machine("arcade");
			machine.addRomDirectory(roms);
			machine.loadGames(Path.Combine(folder, "known"));
			// Storing after loading writes the records; the second Machine never adds the rom
			// folder, so everything it returns comes from the stored files.
			machine.storeAllKnownGames(Path.Combine(folder, "known"));

			Machine reloaded = new Machine("arcade");
			reloaded.loadGames(Path.Combine(folder, "known"));
			var game = Assert.Single(reloaded.Games);
			Assert.Equal("Galaxy Run", game["title"]);
			Assert.Equal("(1982)", game["note"]);
			// Record values are strings, so exists reads back as 'true'.
			Assert.Equal("true", game["exists"]);
		}

		[Fact]
		public void RomsGetALaunchEntryWhateverItsArguments()
		{
			string folder = Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid());
			string roms = Path.Combine(folder, "roms");
			Directory.CreateDirectory(roms);
			File.WriteAllText(Path.Combine(roms, "pacrat.zip"), "");
			// The xml beside the roms folder supplies the description that becomes pacrat's title.
			File.WriteAllText(Path.Combine(folder, "pacrat.xml"), "<mame><machine name=\"pacrat\"><description>Pac Rat</description></machine></mame>");

			// An entry with no arguments at all.
			Machine machine = new Machine("arcade");
			// With no Arguments set, the launch entry still yields its Executable as the launch
			// command.
			machine.launchValues.Add(new Machine.LaunchValues() { Executable = "/bin/true" });
			machine.addRomDirectory(roms);
			machine.loadGames(Path.Combine(folder, "known"));
			Assert.Equal("/bin/true", Assert.Single(machine.Games)["launchCommand"]);

			// A listed game while no entry uses {gameKey}.
			var launch = new System.Collections.Generic.List<Machine.LaunchValues> { new Machine.LaunchValues() { Executable = "/bin/true", Arguments = "{gameFile}" } };
			// addNewGame takes one rom path and returns its record; the title comes from the xml's
			// description rather than from the file name.
			ArcadeMachine arcade = new ArcadeMachine("Arcade", null, launch, System.Drawing.Point.Empty, System.Drawing.Point.Empty, System.Drawing.Size.Empty,
				System.Drawing.Size.Empty, "arcade", folder + "/", true, "", 0, true, 1, null);
			var game = arcade.addNewGame(Path.Combine(roms, "pacrat.zip"));
			Assert.Equal("Pac Rat", game["title"]);
			Assert.Equal("/bin/true", game["launchCommand"]);
			// {gameFile} becomes the rom path inside quotes, so the arguments end with the closing
			// quote.
			Assert.EndsWith("pacrat.zip\"", game["launchCommandArgs"]);
		}

		[Fact]
		public void ConfigToolPathsWithSpacesStayOneArgumentEach()
		{
			var settings = new Machine.ConfigSettings() { configFilePath = "my pads/pad.cfg", outfilePath = "my pads/out.cfg" };
			// Each path is wrapped in quotes so a space stays inside one argument; settings left
			// unset appear as empty quoted values.
			Assert.Equal("-config=\"my pads/pad.cfg\" -translate=\"\" -template=\"\" -export=\"\" -import=\"\" -outfile=\"my pads/out.cfg\"", settings.GetArgs());
		}

		[Fact]
		public void ControlsLegendDrawsTheShippedImages()
		{
			Standard legend = new Standard();
			legend.Location = new System.Drawing.PointF(0, 0);
			// TestScreen.Frame renders the legend and returns the drawn frame; mid-gray 0x80
			// pixels are counted in the top-left 400×200 area, and more than 900 of them counts as
			// the button images being drawn.
			using (var frame = TestScreen.Frame(legend.Render))
			{
				var lit = Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(0, 200).Select(y => frame.GetPixel(x, y)))
					.Count(c => c.R == 0x80 && c.G == 0x80 && c.B == 0x80);
				Assert.True(lit > 30 * 30, "button images drawn: " + lit);
			}
			// A button value with no image draws nothing.
			using (var bitmap = new System.Drawing.Bitmap(40, 40))
			using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
				PlayerControlImages.drawButtonImage(PlayerControlImages.ButtonImages.NONE, graphics, 20, 20, 1);
		}

		[Fact]
		public void ControlsWithoutATargetHeightLeaveTheGlobalScaleFinite()
		{
			// With TargetHeight left unset, building the window must still leave
			// Standard.GlobalScale a finite number.
			new ControlsWindow() { MaxWidth = 300 };
			Assert.False(float.IsInfinity(Standard.GlobalScale) || float.IsNaN(Standard.GlobalScale), "global scale " + Standard.GlobalScale);
		}

		[Fact]
		public void ControlsAreSpacedByThePaddingValueAtAnyScale()
		{
			// The players whose panels are laid out come with the front end.
			TestFrontEnd.Get();
			// GlobalScale is static and changed by the layout below, so it is put back in finally
			// for the other tests.
			float globalScale = Standard.GlobalScale;
			try
			{
				ControlsWindow controls = new ControlsWindow() { TargetHeight = 50 };
				// The assertions treat Location as the window's centre, so its left edge is 320
				// minus half the width.
				controls.Location = new System.Drawing.PointF(320, 480);
				var panels = TestFrontEnd.field<System.Collections.Generic.List<Standard>>(controls, "visibleControls");
				Assert.True(panels.Count > 1 && controls.Scale != 1, panels.Count + " panels at scale " + controls.Scale);
				// The first panel starts one padding in from the left edge and the next one
				// padding after the first one's right edge, compared to three decimal places.
				Assert.Equal(controls.padding_value, panels[0].Location.X - (320 - controls.Width / 2), 3);
				Assert.Equal(controls.padding_value, panels[1].Location.X - panels[0].Location.X - panels[0].Width, 3);
			}
			finally
			{
				Standard.GlobalScale = globalScale;
			}
		}

		[Fact]
		public void SelectionWindowFromTheShippedViewsMovesItsHighlight()
		{
			// The highlight classes are loaded into the static class table before the windows are
			// built.
			DxVisualElement.loadClassFromFile("themes/highlight.xml");
			SelectionWindow window = new SelectionWindow("Settings", null, 0);
			window.addSelctionWindow(new SelectionWindow("Classic", null, 0));
			window.addSelctionWindow(new SelectionWindow("Neon", null, 0));
			// Only rows carry an index formula, which separates them from the title and the other
			// child elements.
			var rows = window.MainElement.children.Where(c => c.formulas.ContainsKey("index")).ToList();
			Assert.Equal(2, rows.Count);
			Assert.Equal("Classic", rows[0].tryGetValue("text", ""));
			Assert.Contains("highlight", rows[0].activeClasses);

			window.inputEvent(WindowInputs.DOWN);
			Assert.DoesNotContain("highlight", rows[0].activeClasses);
			Assert.Contains("highlight", rows[1].activeClasses);
			// After the move the classes have been applied again: the highlighted row's r is 0.9
			// and the row it left is back to 0.2.
			Assert.Equal(0.9f, rows[1].tryGetValue("r", 0f));
			Assert.Equal(0.2f, rows[0].tryGetValue("r", 0f));
			Assert.True(rows[1].clipRectangle.Y > rows[0].clipRectangle.Y);
		}

		[Fact]
		public void SelectionsGivenToTheConstructorGetTheirRows()
		{
			DxVisualElement.loadClassFromFile("themes/highlight.xml");
			// The last argument, 1, starts the highlight on the second row.
			SelectionWindow window = new SelectionWindow("Settings", new iWindow[] { new SelectionWindow("Classic", null, 0), new SelectionWindow("Neon", null, 0) }, 1);
			var rows = window.MainElement.children.Where(c => c.formulas.ContainsKey("index")).ToList();
			Assert.Equal(new[] { "Classic", "Neon" }, rows.Select(r => r.tryGetValue("text", "")));
			Assert.Contains("highlight", rows[1].activeClasses);
			Assert.DoesNotContain("highlight", rows[0].activeClasses);

			// Moving down from the last row wraps round to the first.
			window.inputEvent(WindowInputs.DOWN);
			Assert.Contains("highlight", rows[0].activeClasses);
			Assert.DoesNotContain("highlight", rows[1].activeClasses);
		}

		[Fact]
		public void AClassSetsAKeyTheElementHasNoFormulaFor()
		{
			// classes is a static table, so this 'raised' entry stays for later tests; its value
			// is a formula string.
			DxVisualElement.classes["raised"] = new System.Collections.Generic.Dictionary<string, object> { { "depthOffset", "3 * 2" } };
			DxVisualElement element = new DxVisualElement(null);
			element.applyClass("raised");
			// The class adds a depthOffset formula the element lacked, and 3 * 2 evaluates to 6.
			Assert.Equal(6f, element.tryGetValue("depthOffset", 0f));
		}

		[Fact]
		public void QuotesAndBackslashesInTitlesAndLabelsShowAsWritten()
		{
			// Apostrophes and backslashes must come through the text formulas unchanged, in the
			// title and in a row label alike.
			SelectionWindow window = new SelectionWindow("Dad's \\ games", null, 0);
			window.addSelctionWindow(new SelectionWindow("Bob's", null, 0));
			Assert.Equal("Dad's \\ games", window.MainElement.tryGetValue("text", ""));
			Assert.Equal("Bob's", window.MainElement.children.Single(c => c.formulas.ContainsKey("index")).tryGetValue("text", ""));
		}
	}
}

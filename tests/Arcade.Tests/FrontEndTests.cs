/*
 * Runs the whole front end from TestFrontEnd.Get and checks it the way a user would. The tests
 * press keys on the Cabinet form, attach virtual DirectInput pads and read private fields through
 * the field helper. Expectations follow the data of that setup, such as the root list Arcade
 * Games, Asteroid Belt, Broken Game, Credits, Tutorial and Vintage Console. Tests select the entry
 * they need first, and they undo themes, pause state, the logging method and added renderables in
 * finally blocks. Asynchronous effects are checked with waitFor; fixed sleeps appear only where a
 * test must show that nothing more happens.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SlimDX.DirectInput;
using Xunit;
using static Arcade.Tests.TestFrontEnd;

namespace Arcade.Tests
{
	/// <summary>
	/// The jobs of the front end, driven through the start's own loading and wiring.
	/// </summary>
	public class FrontEndTests
	{
		FrontEnd frontEnd = Get();

		[Fact]
		public void OpensWithThePartsDrawnInDepthOrder()
		{
			// orderedRenderables is sorted by depth, so comparing list positions compares draw
			// order.
			var renderables = field<SortedList<float, iDXRenderable>>(frontEnd.Window, "orderedRenderables").Values.ToList();
			Func<object, int> at = part => renderables.IndexOf((iDXRenderable)part);
			Assert.True(at(frontEnd.Background) < at(frontEnd.SelectedGame));
			Assert.True(at(frontEnd.SelectedGame) < at(frontEnd.List));
			Assert.True(at(frontEnd.List) < at(frontEnd.Controls));
			Assert.True(at(frontEnd.Controls) < at(frontEnd.MusicBar));
			Assert.True(at(frontEnd.MusicBar) < at(DxVisualElement.rootElement));
			Assert.True(at(DxVisualElement.rootElement) < at(frontEnd.Loading));
			Assert.Equal("backgrounds/menuBackground1920x1080.png", frontEnd.Background.FileName);

			var target = field<SlimDX.Direct2D.RenderTarget>(frontEnd.Window, "renderTarget");
			// Setting Dirty asks for a fresh frame; the check waits for a frame with the expected
			// fill at (5, 300) and a red pixel somewhere in column 630.
			D2DWindow.Dirty = true;
			Assert.True(waitFor(() =>
			{
				using (Bitmap frame = target.GetFrameCopy())
					return frame.GetPixel(5, 300).ToArgb() == Color.FromArgb(255, 0x10, 0x18, 0x28).ToArgb()
						&& Enumerable.Range(0, 480).Any(y => frame.GetPixel(630, y).ToArgb() == Color.Red.ToArgb());
			}));
		}

		[Fact]
		public void BrowsingMovesOneEntryThroughTheFilteredSortedList()
		{
			Assert.Equal(new[] { "Arcade Games", "Asteroid Belt", "Broken Game", "Credits", "Tutorial", "Vintage Console" }, titles(frontEnd.List.GameList));
			select(frontEnd, "Broken Game");
			// The arrow keys step one entry and the change lands asynchronously, hence waitFor.
			Cabinet.press(Keys.Down);
			Assert.True(waitFor(() => frontEnd.List.GameList.SelectedGameEntry.Title == "Credits"));
			Cabinet.press(Keys.Up);
			Assert.True(waitFor(() => frontEnd.List.GameList.SelectedGameEntry.Title == "Broken Game"));
		}

		[Fact]
		public void AJumpDuringAStepLeavesTheSelectionWhereItJumped()
		{
			select(frontEnd, "Broken Game");
			int selections = 0;
			EventHandler count = (o, e) => selections++;
			frontEnd.List.GameList.NewGameSelected += count;
			try
			{
				// A stepped move starts and a jump follows before it ends; the sleep lets any
				// movement finish.
				frontEnd.List.move(-1, false);
				frontEnd.List.move(-2, true);
				System.Threading.Thread.Sleep(1500);
				// Only one NewGameSelected event fires, and the selection ends on Tutorial, two
				// entries below Broken Game.
				Assert.Equal(1, selections);
				Assert.Equal("Tutorial", frontEnd.List.GameList.SelectedGameEntry.Title);
			}
			finally
			{
				frontEnd.List.GameList.NewGameSelected -= count;
			}
		}

		[Fact]
		public void ASelectionHandlerMayReadTheListWhileItIsFiltered()
		{
			GameList list = GameList.CreateList();
			list.addGameEntry(new GameEntryV2("Zap") { InternalCommand = "credits" });
			list.addGameEntry(new GameEntryV2("Aim") { InternalCommand = "credits" });
			var read = new List<string>();
			// The handler reads from the list while filter is still running on another thread.
			list.NewGameSelected += (o, e) => read.AddRange(list.GameEntriesFromSelection(0, 1).Select(entry => entry.Title));
			// The five-second Wait turns a filter that blocks on its own handler into a failure
			// instead of a hung run.
			Assert.True(System.Threading.Tasks.Task.Run(() => list.filter()).Wait(5000));
			// Filtering also sorts, so Zap, added first, ends after Aim; the handler saw Zap among
			// the entries it read.
			Assert.Equal(new[] { "Aim", "Zap" }, titles(list));
			Assert.Contains("Zap", read);
		}

		[Fact]
		public void LetterJumpSelectsTheFirstTitleAtOrAfterTheLetter()
		{
			select(frontEnd, "Tutorial");
			// Setting the character moves the selection at once, with no wait; Right and Left then
			// move the letter and the selection with it.
			frontEnd.Jump.SelectedCharacter = "B";
			Assert.Equal("Broken Game", frontEnd.List.GameList.SelectedGameEntry.Title);
			Cabinet.press(Keys.Right);
			Assert.Equal("C", frontEnd.Jump.SelectedCharacter);
			Assert.Equal("Credits", frontEnd.List.GameList.SelectedGameEntry.Title);
			// Two Left presses go from C back to A.
			Cabinet.press(Keys.Left);
			Cabinet.press(Keys.Left);
			Assert.Equal("A", frontEnd.Jump.SelectedCharacter);
			Assert.Equal("Arcade Games", frontEnd.List.GameList.SelectedGameEntry.Title);
		}

		[Fact]
		public void SubMenusAreEnteredAndLeft()
		{
			iGameList root = frontEnd.List.GameList;
			select(frontEnd, "Arcade Games");
			// Enter on a list entry opens its sub-list. Escape returns to the very same root list
			// object, and a further Escape at the root changes nothing.
			Cabinet.press(Keys.Enter);
			Assert.True(SubMenuIndicator.InSubMenu);
			Assert.Equal(new[] { "Galaxy Run", "pacrat" }, titles(frontEnd.List.GameList));
			Cabinet.press(Keys.Escape);
			Assert.False(SubMenuIndicator.InSubMenu);
			Assert.Same(root, frontEnd.List.GameList);
			Cabinet.press(Keys.Escape);
			Assert.Same(root, frontEnd.List.GameList);
		}

		[Fact]
		public void FavoritesFollowButton3AndTheFile()
		{
			select(frontEnd, "Asteroid Belt");
			// Space toggles the favorite flag, adds or removes the entry in the favorites list and
			// rewrites favorites.xml, which holds the entry's launch command.
			Cabinet.press(Keys.Space);
			Assert.True(frontEnd.List.GameList.SelectedGameEntry.Favorite);
			Assert.Contains(frontEnd.Favorites.GameEntries, e => e.Title == "Asteroid Belt");
			Assert.Contains("/bin/sleep 1", File.ReadAllText("data/frontend/favorites.xml"));
			Cabinet.press(Keys.Space);
			Assert.False(frontEnd.List.GameList.SelectedGameEntry.Favorite);
			Assert.DoesNotContain("/bin/sleep 1", File.ReadAllText("data/frontend/favorites.xml"));
		}

		[Fact]
		public void TheSelectedGameShowsItsMachineScreenshotNoteAndControls()
		{
			select(frontEnd, "Arcade Games");
			// activate opens the Arcade Games sub-list directly, so its games can be selected by
			// title.
			frontEnd.activate(frontEnd.List.GameList.SelectedGameEntry);
			select(frontEnd, "pacrat");
			// Images load in the background; NewImage clears once the loaded image has been
			// swapped in.
			Assert.True(waitFor(() => !frontEnd.SelectedGame.screenshot.NewImage && frontEnd.SelectedGame.screenshot.AnimatedBuffer != null));
			Assert.Equal(new Size(30, 20), frontEnd.SelectedGame.machine.AnimatedBuffer.Size);
			Assert.Equal(new Size(32, 24), frontEnd.SelectedGame.screenshot.AnimatedBuffer.Size);
			Assert.Equal(new RectangleF(50, 40, 200, 120), frontEnd.SelectedGame.MachineScreenshotArea);

			select(frontEnd, "Galaxy Run");
			Assert.Equal("(1982)", frontEnd.Notes.Text);
			var panel = field<List<ControlsDisplay.Standard>>(frontEnd.Controls, "visibleControls").First();
			var controls = field<System.Collections.IDictionary>(panel, "displayedControls");
			Assert.Equal("Fire", controls["button1"].GetType().GetField("text").GetValue(controls["button1"]));
		}

		[Fact]
		public void AnAnimatedScreenshotShowsItsFramesInTurn()
		{
			select(frontEnd, "Arcade Games");
			frontEnd.activate(frontEnd.List.GameList.SelectedGameEntry);
			select(frontEnd, "Galaxy Run");
			// The Galaxy Run screenshot is an animated GIF, which ImageAnimator reports as
			// animatable once it is swapped in.
			Assert.True(waitFor(() => !frontEnd.SelectedGame.screenshot.NewImage && ImageAnimator.CanAnimate(frontEnd.SelectedGame.screenshot.AnimatedBuffer)));
			var seen = new HashSet<int>();
			Assert.True(waitFor(() =>
			{
				// The selected game alone, so no overlay lies over its screenshot.
				using (Bitmap frame = TestScreen.Frame(() => frontEnd.SelectedGame.Render()))
				{
					// Each pass renders only the selected game and samples the screenshot's centre
					// pixel; red and blue both appearing means the frames change.
					RectangleF shot = frontEnd.SelectedGame.screenshot.DrawingArea;
					seen.Add(frame.GetPixel((int)(shot.X + shot.Width / 2), (int)(shot.Y + shot.Height / 2)).ToArgb());
				}
				return seen.Contains(Color.Red.ToArgb()) && seen.Contains(Color.Blue.ToArgb());
			}), frontEnd.SelectedGame.screenshot.DrawingArea + " " + string.Join(",", seen.Select(c => c.ToString("X"))));
		}

		[Fact]
		public void AGdiBitmapOutsideAFrameDrawsNothingAndStaysUnlocked()
		{
			// Pausing stops new frames, and waitOut waits until no frame holds renderLock, so the
			// null RenderTarget stands for drawing outside any frame.
			frontEnd.Window.Paused = true;
			try
			{
				waitOut(frontEnd.Window, "renderLock");
				D2DDraw.RenderTarget = null;
				using (Bitmap bitmap = new Bitmap(4, 4))
				{
					D2DDraw.drawGdiBitmap(bitmap, new RectangleF(0, 0, 4, 4));
					// LockBits throws on a bitmap that is already locked, so this succeeds only if
					// drawGdiBitmap left the bitmap unlocked.
					bitmap.UnlockBits(bitmap.LockBits(new Rectangle(0, 0, 4, 4), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat));
				}
			}
			finally
			{
				frontEnd.Window.Paused = false;
			}
		}

		[Fact]
		public void ASelectionThatComesBackBeforeTheSwapShowsItsOwnImage()
		{
			AnimatedImage image = new AnimatedImage();
			image.changeImage("data/frontend/machine.png");
			image.useNewImage();
			// pacrat is requested and then replaced by machine.png before useNewImage swaps, so
			// the swap must show machine.png at 30×20.
			image.changeImage("data/frontend/snaps/pacrat.png");
			image.changeImage("data/frontend/machine.png");
			image.useNewImage();
			Assert.Equal("data/frontend/machine.png", field<string>(image, "fileName"));
			Assert.Equal(new Size(30, 20), image.AnimatedBuffer.Size);
		}

		[Fact]
		public void DisposingAnAnimatedImageStopsItsFrameTimer()
		{
			AnimatedImage image = new AnimatedImage();
			image.changeImage("data/frontend/snaps/Galaxy Run (1982).gif");
			image.useNewImage();
			// frameChange is the private timer that advances GIF frames; it runs once an animated
			// image is in use.
			HighResTimer frameChange = field<HighResTimer>(image, "frameChange");
			Assert.True(frameChange.IsEnabled);
			image.Dispose();
			Assert.False(frameChange.IsEnabled);
		}

		[Fact]
		public void StoppingTheFramesWhileAFrameWaitsForTheImageDoesNotHang()
		{
			AnimatedImage image = new AnimatedImage();
			image.changeImage("data/frontend/snaps/Galaxy Run (1982).gif");
			image.useNewImage();
			// Held as useNewImage holds it when it stops the frames; a frame tick then waits for it.
			System.Threading.Semaphore imageLock = field<System.Threading.Semaphore>(image, "imageLock");
			imageLock.WaitOne();
			// The 150 ms sleep gives a frame tick time to start waiting on the held lock.
			System.Threading.Thread.Sleep(150);
			// stop runs on a task so a hang shows as false after 2 s; the lock is released before
			// the assertion so the blocked tick can finish.
			bool stopped = System.Threading.Tasks.Task.Run(() => image.stop(null, EventArgs.Empty)).Wait(2000);
			imageLock.Release();
			Assert.True(stopped, "stopping the frames waited for the frame that waits for the image");
		}

		[Fact]
		public void AMachineWithoutAScreenshotAreaKeepsTheFramesComing()
		{
			int frames = 0;
			// A depth-8 renderable counts how many frames are drawn.
			var counter = new Broken(() => frames++) { Depth = 8 };
			frontEnd.Window.addRenderable(counter);
			try
			{
				select(frontEnd, "Vintage Console");
				frontEnd.activate(frontEnd.List.GameList.SelectedGameEntry);
				// Vintage Console's only entry, blink, is selected as soon as the list opens.
				Assert.Equal("blink", frontEnd.List.GameList.SelectedGameEntry.Title);
				Assert.True(waitFor(() => !frontEnd.SelectedGame.screenshot.NewImage));
				int drawn = frames;
				// More than ten further frames after the swap show the render loop kept going, and
				// the selected game is still among the renderables.
				Assert.True(waitFor(() => frames > drawn + 10));
				Assert.Contains(frontEnd.SelectedGame, field<SortedList<float, iDXRenderable>>(frontEnd.Window, "orderedRenderables").Values);
			}
			finally
			{
				frontEnd.Window.removeRenderable(counter);
			}
		}

		[Fact]
		public void LaunchingLocksTheMenuUntilTheGameExits()
		{
			select(frontEnd, "Asteroid Belt");
			// Enter launches the selected game. Until its process ends, the controls stay locked,
			// the loading screen shows and Down does not move the selection.
			Cabinet.press(Keys.Enter);
			Assert.True(InputEventManager.ControlsAreLocked);
			Assert.True(frontEnd.Loading.Visible);
			Cabinet.press(Keys.Down);
			Assert.Equal("Asteroid Belt", frontEnd.List.GameList.SelectedGameEntry.Title);
			Assert.True(waitFor(() => !frontEnd.Loading.Visible));
			Assert.True(waitFor(() => !InputEventManager.ControlsAreLocked));
		}

		[Fact]
		public void AFailedLaunchNotifiesAndLeavesTheMenuFree()
		{
			select(frontEnd, "Broken Game");
			// DepthStart rises when a dialog opens, so a larger value after Enter shows a notice
			// was put up.
			float dialogs = DialogBox.DepthStart;
			Cabinet.press(Keys.Enter);
			Assert.True(DialogBox.DepthStart > dialogs);
			Assert.False(InputEventManager.ControlsAreLocked);
			Assert.False(frontEnd.Loading.Visible);
		}

		[Fact]
		public void RomsBecomeGamesThatAreStoredAndFollowTheirFolder()
		{
			iGameList arcade = frontEnd.Model.GetList("Arcade Games");
			// Each rom gets a stored ini file under knownGames/arcade.
			Assert.True(File.Exists("data/frontend/knownGames/arcade/pacrat.ini"));
			iGameEntry galaxy = arcade.FullGameEntries.First(e => e.Title == "Galaxy Run");
			Assert.Equal("(1982)", galaxy.Note);
			Assert.Equal("/bin/true", galaxy.LaunchCommand);
			// The rom path reaches the arguments inside quotes.
			Assert.Contains("Galaxy Run (1982).zip\"", galaxy.LaunchCommandArgs);

			// A new zip written into the folder is picked up as a game titled by its file name,
			// and deleting the file removes that game again.
			string rom = Path.GetFullPath("data/frontend/roms/arcade/zonk.zip");
			File.WriteAllText(rom, "");
			try
			{
				Assert.True(waitFor(() => arcade.GameEntries.Any(e => e.Title == "zonk")));
			}
			finally
			{
				File.Delete(rom);
			}
			Assert.True(waitFor(() => !arcade.FullGameEntries.Any(e => e.Title == "zonk")));
		}

		[Fact]
		public void DisabledAndLockedGamesAreLeftOut()
		{
			var all = frontEnd.Model.RootList.FullGameEntries.Select(e => e.Title).ToList();
			Assert.DoesNotContain("Disabled Game", all);
			Assert.DoesNotContain("Listed Off", all);
			Assert.DoesNotContain("Locked Game", all);
			// A missing game stays in the list, unlike disabled and locked ones.
			Assert.Contains("Missing Game", all);
		}

		[Fact]
		public void AThemeReachesTheThemedParts()
		{
			try
			{
				frontEnd.applyTheme("classic.xml");
				// classic.xml colours the list border, the notes and the letter jump, and picks
				// the 1024×768 background.
				Assert.Equal(Color.FromArgb(255, 200, 150, 40), frontEnd.List.GameBorderColor);
				Assert.Equal(Color.FromArgb(255, 255, 230, 160), frontEnd.Notes.FontColor);
				Assert.Equal(Color.FromArgb(255, 255, 230, 160), frontEnd.Jump.FontColor);
				Assert.Equal("backgrounds/menuBackground1024x768.png", frontEnd.Background.FileName);
			}
			finally
			{
				// An unknown theme name falls back to the default, whose border colour is red.
				frontEnd.applyTheme("no such theme");
			}
			Assert.Equal(Color.Red, frontEnd.List.GameBorderColor);
		}

		[Fact]
		public void AFontScaleAboveOneWidensTheList()
		{
			iTheme theme = frontEnd.Themes.getTheme("_default");
			try
			{
				// The same theme is applied at font scale 1 and then 1.2 on a 640×480 screen; the
				// larger font must give a wider list.
				frontEnd.List.applyTheme(theme, new SizeF(640, 480), 1);
				float width = frontEnd.List.Width;
				frontEnd.List.applyTheme(theme, new SizeF(640, 480), 1.2f);
				Assert.True(frontEnd.List.Width > width, frontEnd.List.Width + " <= " + width);
			}
			finally
			{
				frontEnd.applyTheme("_default");
			}
		}

		[Fact]
		public void ThemeFractionsReadTheSameInEveryCulture()
		{
			string folder = Path.Combine(Path.GetTempPath(), "themes-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			// The theme file writes its fraction with a point.
			File.WriteAllText(Path.Combine(folder, "narrow.xml"), "<themes><theme><width value=\"0.3\" /></theme></themes>");
			var culture = CultureInfo.CurrentCulture;
			try
			{
				// de-DE uses a comma as decimal separator, so a parse that follows the current
				// culture would not read 0.3.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(0.3f, new ThemeManager(folder, 1f).getTheme("narrow.xml").GameListWidth);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ADrawingPartThatThrowsIsDroppedAndTheRestStillDraws()
		{
			int calls = 0;
			// Broken throws on its first Render, and depth 7 puts it among the drawn parts.
			var broken = new Broken(() => { calls++; throw new InvalidOperationException(); }) { Depth = 7 };
			frontEnd.Window.addRenderable(broken);
			Assert.True(waitFor(() => calls > 0));
			// The 200 ms pause leaves room for more frames; a single call shows the part was
			// dropped after throwing.
			System.Threading.Thread.Sleep(200);
			Assert.Equal(1, calls);
			Assert.DoesNotContain(broken, field<SortedList<float, iDXRenderable>>(frontEnd.Window, "orderedRenderables").Values);
		}

		[Fact]
		public void APartThatThrowsEndsItsFrame()
		{
			var target = field<SlimDX.Direct2D.RenderTarget>(frontEnd.Window, "renderTarget");
			bool thrown = false;
			// The part pauses the window before it throws, so the frame it breaks is the last one
			// drawn.
			var broken = new Broken(() => { frontEnd.Window.Paused = true; thrown = true; throw new InvalidOperationException(); }) { Depth = 7 };
			frontEnd.Window.addRenderable(broken);
			try
			{
				Assert.True(waitFor(() => thrown));
				// Once renderLock is free, the failed frame must have cleared both the static
				// RenderTarget and the target's private drawing Graphics.
				waitOut(frontEnd.Window, "renderLock");
				Assert.Null(D2DDraw.RenderTarget);
				Assert.Null(field<Graphics>(target, "drawing"));
			}
			finally
			{
				frontEnd.Window.Paused = false;
			}
		}

		[Fact]
		public void AResizeLeavesOneRenderTimerRunning()
		{
			// The timer is read before the resize so that the old and new instances can be
			// compared.
			HighResTimer before = field<HighResTimer>(frontEnd.Window, "renderTimer");
			// Paused, a tick only stops and starts its timer again.
			frontEnd.Window.Paused = true;
			try
			{
				// updateSize replaces renderTimer. The old timer must be stopped within 100 ms,
				// and after the window resumes the new one runs.
				frontEnd.Window.updateSize(Cabinet.Handle, Cabinet.ClientSize.Width, Cabinet.ClientSize.Height, 96, 96);
				System.Threading.Thread.Sleep(100);
				Assert.False(before.IsEnabled);
			}
			finally
			{
				frontEnd.Window.Paused = false;
			}
			HighResTimer after = field<HighResTimer>(frontEnd.Window, "renderTimer");
			Assert.True(waitFor(() => after.IsEnabled));
		}

		/// <summary>
		/// Minimal renderable whose Render runs the given action, used to count frames or to throw
		/// inside the render loop.
		/// </summary>
		class Broken : iDXRenderable
		{
			Action render;
			public Broken(Action render) { this.render = render; }
			public float Depth { get; set; }
			public void Render() { render(); }
		}

		[Fact]
		public void LogLinesReachTheOverlay()
		{
			Assert.Contains(frontEnd.DebugViewer, field<SortedList<float, iDXRenderable>>(frontEnd.Window, "orderedRenderables").Values);
			Logger.Log("overlay check", Logger.FILTER.ERROR);
			// An ERROR line must appear in the overlay's private message queue.
			Assert.True(waitFor(() => field<Queue<string>>(frontEnd.DebugViewer, "messages").Any(m => m.Contains("overlay check"))));

			// A caller that waits on Busy sees the queue drain at the fast pace.
			for (int i = 0; i < 5; i++)
				Logger.Log("busy check " + i, Logger.FILTER.ERROR);
			// Polling Busy without sleeping must not slow the drain: five lines must clear in
			// under 2 s, and the loop gives up after 5 s.
			var waiting = System.Diagnostics.Stopwatch.StartNew();
			while (Logger.Busy && waiting.ElapsedMilliseconds < 5000) { }
			Assert.True(waiting.ElapsedMilliseconds < 2000, "the queue took " + waiting.ElapsedMilliseconds + " ms to drain while Busy was polled");

			// A logging method that throws ends neither the program nor the logging.
			FieldInfo loggingMethod = typeof(Logger).GetField("loggingMethod", BindingFlags.NonPublic | BindingFlags.Static);
			object method = loggingMethod.GetValue(null);
			int thrown = 0;
			// The replacement throws every time; logging must survive it and deliver the next
			// line.
			Logger.LoggingMethod = m => { thrown++; throw new ObjectDisposedException("log window"); };
			try
			{
				Logger.Log("throw check", Logger.FILTER.ERROR);
				Assert.True(waitFor(() => thrown > 0));
				System.Threading.Thread.Sleep(200);
			}
			finally
			{
				loggingMethod.SetValue(null, method);
			}
			Logger.Log("after throw", Logger.FILTER.ERROR);
			Assert.True(waitFor(() => field<Queue<string>>(frontEnd.DebugViewer, "messages").Any(m => m.Contains("after throw"))));
		}

		[Fact]
		public void ControllersBecomePlayersBeforeTheKeyboard()
		{
			Guid pad = Guid.NewGuid(), ignored = Guid.NewGuid();
			// The two product Guids come from the test setup; the device attached with the first
			// one is expected to get no player.
			Guid product = new Guid("00000000-0000-0000-0000-0000000000bb");
			DirectInput.AttachVirtualDevice(ignored, new Guid("00000000-0000-0000-0000-0000000000aa"), "Ignored pad");
			VirtualDevice device = DirectInput.AttachVirtualDevice(pad, product, "Pad");
			try
			{
				Assert.True(waitFor(() => Player.getPlayer(pad) != null));
				// The pad becomes player 1 and the keyboard moves to player 2; a Controller panel
				// then joins the controls display.
				Assert.Equal(pad, Player.getPlayer(1).InstanceGuid);
				Assert.Equal(InputEventManager.getKeyboardGuid(), Player.getPlayer(2).InstanceGuid);
				Assert.Null(Player.getPlayer(ignored));
				Assert.Equal("controller", Player.getPlayer(1).InputDevice.DeviceType);
				Assert.True(waitFor(() => field<List<ControlsDisplay.Standard>>(frontEnd.Controls, "visibleControls").Any(c => c is ControlsDisplay.Controller)));

				select(frontEnd, "Broken Game");
				device.Buttons[0] = false;
				// 18000 on the hat moves the selection one entry down, from Broken Game to
				// Credits; the hat is set back to -1 before detaching.
				device.PointOfViewControllers[0] = 18000;
				Assert.True(waitFor(() => frontEnd.List.GameList.SelectedGameEntry.Title == "Credits"));
				device.PointOfViewControllers[0] = -1;
			}
			finally
			{
				DirectInput.DetachVirtualDevice(pad);
				DirectInput.DetachVirtualDevice(ignored);
			}
			// With the pad gone, the keyboard is player 1 again.
			Assert.True(waitFor(() => Player.getPlayer(pad) == null));
			Assert.Equal(InputEventManager.getKeyboardGuid(), Player.getPlayer(1).InstanceGuid);
		}

		[Fact]
		public void MouseButtonsReachHandlersWithTheirLocation()
		{
			PointF clicked = PointF.Empty;
			// The handler is registered for lButton down events under MOUSE_NC and stores the
			// location carried by the event args.
			var handler = InputEventManager.registerEvent((o, e) => clicked = ((MouseManager.MouseEventArgs)e).Location, "lButton", InputEventManager.InputState.DOWN, InputEventManager.FILTER.MOUSE_NC);
			try
			{
				// OnMouseDown and OnMouseUp are protected on Control, so they are invoked through
				// reflection on the Cabinet form with a left click at (12, 34).
				foreach (string method in new[] { "OnMouseDown", "OnMouseUp" })
					typeof(Control).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.Invoke(Cabinet, new object[] { new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, 12, 34, 0) });
				Assert.Equal(new PointF(12, 34), clicked);
			}
			finally
			{
				InputEventManager.unregisterEvent(handler);
			}
		}
	}
}

/*
 * Drives the front end with simulated cabinet key presses and checks each overlay by the input
 * filter it sets, the text it shows, and what it leaves when closed. Opening an overlay moves
 * Filter off MAIN so the menu ignores the overlay's keys, and closing it restores MAIN. Several
 * checks read private fields through the field helper. waitFor polls for results that arrive on
 * timers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Arcade.Tests.TestFrontEnd;

namespace Arcade.Tests
{
	/// <summary>
	/// The screens over the menu: settings window, dialogs, EULA, tutorial, credits, music bar and
	/// the DX test windows.
	/// </summary>
	public class OverlaysTests
	{
		FrontEnd frontEnd = Get();

		[Fact]
		public void ConfigOpensTheSettingsWindowWhichSwitchesTheTheme()
		{
			// Credits is selected first, so the check below shows that Down moved the settings
			// highlight and not the menu selection.
			select(frontEnd, "Credits");
			Cabinet.press(Keys.Tab);
			try
			{
				Assert.NotEqual(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
				var rows = frontEnd.SettingsWindow.MainElement.children.Where(c => c.formulas.ContainsKey("index")).ToList();
				// Rows are the children with an "index" formula, and their text lists the themes
				// with the default first.
				Assert.Equal(new[] { "_default", "classic" }, rows.Select(r => r.tryGetValue("text", "")));
				Cabinet.press(Keys.Down);
				Assert.Contains("highlight", rows[1].activeClasses);
				Assert.Equal("Credits", frontEnd.List.GameList.SelectedGameEntry.Title);
				// Enter applies the highlighted classic theme, detaches the window from the root
				// element and returns Filter to MAIN. The border colour checked below comes from
				// that theme.
				Cabinet.press(Keys.Enter);
				Assert.Equal(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
				Assert.NotSame(DxVisualElement.rootElement, frontEnd.SettingsWindow.MainElement.parent);
				Assert.Equal(Color.FromArgb(255, 200, 150, 40), frontEnd.List.GameBorderColor);
			}
			finally
			{
				// Restores the default theme so later tests see the usual colours.
				frontEnd.applyTheme("_default");
			}
		}

		[Fact]
		public void ExitClosesTheSettingsWindowAndGivesTheMenuBack()
		{
			Cabinet.press(Keys.Tab);
			// Tab opens the settings window and Escape closes it again.
			Cabinet.press(Keys.Escape);
			Assert.Equal(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
			Assert.NotSame(DxVisualElement.rootElement, frontEnd.SettingsWindow.MainElement.parent);
		}

		[Fact]
		public void NotificationsCloseOnTheirTimeout()
		{
			bool closed = false;
			DialogBox notification = DialogBox.CreateNotification("Note", "text", 2000);
			notification.Closed += (o, e) => closed = true;
			// The notification must close itself after its timeout; waitFor polls until Closed has
			// fired.
			Assert.True(waitFor(() => closed));
		}

		[Fact]
		public void DialogsAnswerWithButton1AndChooseWithLeftAndRight()
		{
			string answer = null;
			// As under the EULA, the menu does not hear the keys that answer a dialog.
			InputEventManager.Filter = InputEventManager.FILTER.DEVICE_ALL;
			DialogBox message = DialogBox.CreateMessageBox("Message", "text");
			message.Triggered += (o, e) => answer = ((DialogBoxResult)e).Result;
			// Enter answers the message box with "OK".
			Cabinet.press(Keys.Enter);
			message.Close();
			Assert.Equal("OK", answer);

			DialogBox selection = DialogBox.CreateSelectionBox("Choose", "text", 0, "One", "Two", "Three");
			selection.Triggered += (o, e) => answer = ((DialogBoxResult)e).Result;
			// Starting from index 0, Right, Right, Left lands on index 1, so Enter answers "Two".
			Cabinet.press(Keys.Right);
			Cabinet.press(Keys.Right);
			Cabinet.press(Keys.Left);
			Cabinet.press(Keys.Enter);
			selection.Close();
			Assert.Equal("Two", answer);
		}

		[Fact]
		public void AClosedBoxTakesItsButtonsHandlersAlong()
		{
			DialogBox selection = DialogBox.CreateSelectionBox("Choose", "text", 0, "One", "Two");
			// Gathers, from private fields, the handlers each button of the box registered.
			var buttonHandlers = field<List<DialogBox>>(selection, "children").SelectMany(button => field<List<InputEventManager.ManagedEventHandler>>(button, "inputEvents")).ToList();
			Assert.NotEmpty(buttonHandlers);
			selection.Close();
			// After Close, none of the buttons' handlers may remain in the manager's private
			// static handler list.
			var handlers = (List<InputEventManager.ManagedEventHandler>)typeof(InputEventManager).GetField("handlers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			lock (handlers)
				Assert.Empty(handlers.Intersect(buttonHandlers));
		}

		[Fact]
		public void ABoxClosedBeforeItsTimeoutClosesOnce()
		{
			int closed = 0;
			DialogBox notification = DialogBox.CreateNotification("Note", "text", 300);
			notification.Closed += (o, e) => closed++;
			// Closing by hand before the 300 timeout must keep the timer from raising Closed a
			// second time. The sleep runs well past the timeout.
			notification.Close();
			System.Threading.Thread.Sleep(800);
			Assert.Equal(1, closed);
		}

		[Fact]
		public void TheEulaPagesAndIsRememberedOnceAccepted()
		{
			// Marking the EULA unaccepted makes showEulaIfNeeded open it.
			frontEnd.Settings.getElements("eula").First().setAttribute("accepted", "false");
			frontEnd.showEulaIfNeeded();
			DialogBox terms = field<DialogBox>(frontEnd.Eula, "textDisplay");
			string firstPage = terms.Text;
			Assert.NotEqual(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
			// Down shows the next page and Up returns to the first.
			Cabinet.press(Keys.Down);
			Assert.NotEqual(firstPage, terms.Text);
			Cabinet.press(Keys.Up);
			Assert.Equal(firstPage, terms.Text);
			// Enter accepts the EULA, hands input back to the menu and saves accepted as true in
			// the settings file.
			Cabinet.press(Keys.Enter);
			Assert.Equal(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
			Assert.Matches("accepted=.true.", File.ReadAllText(Settings));
		}

		[Fact]
		public void DecliningTheEulaLeavesTheContactMessageUp()
		{
			bool declined = false;
			InputEventManager.Filter = InputEventManager.FILTER.DEVICE_ALL;
			Eula eula = new Eula(string.Join("\n", Enumerable.Range(1, 70)), new PointF(320, 240), 12);
			eula.Declined += (o, e) => declined = true;
			// Right then Enter chooses the declining button, and the text switches to the contact
			// message.
			Cabinet.press(Keys.Right);
			Cabinet.press(Keys.Enter);
			// This Eula was built outside the front end, so its handlers are removed and the box
			// closed here.
			eula.unregisterInputs();
			eula.Close();
			Assert.True(declined);
			Assert.StartsWith("Please contact", field<DialogBox>(eula, "textDisplay").Text);
		}

		[Fact]
		public void TheTutorialAdvancesOnAButtonAndExitCancelsIt()
		{
			select(frontEnd, "Tutorial");
			// Enter on the Tutorial entry opens it. Space advances the image without moving the
			// menu selection, and Escape closes the tutorial.
			Cabinet.press(Keys.Enter);
			TutorialDisplay tutorial = frontEnd.Tutorial;
			Assert.NotNull(tutorial);
			Assert.NotEqual(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
			string first = field<LinkedListNode<string>>(tutorial, "currentImage").Value;
			Cabinet.press(Keys.Space);
			Assert.NotEqual(first, field<LinkedListNode<string>>(tutorial, "currentImage").Value);
			Assert.Equal("Tutorial", frontEnd.List.GameList.SelectedGameEntry.Title);
			Cabinet.press(Keys.Escape);
			Assert.Null(frontEnd.Tutorial);
			Assert.Equal(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
		}

		[Fact]
		public void ASlideshowTutorialMovesOnByItself()
		{
			// A slideshow changes images on its own. The finally block stops its timer and removes
			// its handlers.
			TutorialDisplay tutorial = new TutorialDisplay() { TutorialType = TutorialDisplay.TutorialTypes.SLIDESHOW };
			try
			{
				string first = field<LinkedListNode<string>>(tutorial, "currentImage").Value;
				// The ?. guards against currentImage reading null while waitFor polls.
				Assert.True(waitFor(() => field<LinkedListNode<string>>(tutorial, "currentImage")?.Value != first));
			}
			finally
			{
				tutorial.stop();
				tutorial.unregisterInputs();
			}
		}

		[Fact]
		public void CreditsScrollTheirRowsAndCloseWhenComplete()
		{
			select(frontEnd, "Credits");
			Cabinet.press(Keys.Enter);
			Credits credits = frontEnd.Credits;
			Assert.NotEqual(InputEventManager.FILTER.MAIN, InputEventManager.Filter);
			// rows keeps the sections in order, and each row holds its names in columns.
			Assert.Equal(new[] { "Programming", "Art" }, credits.rows.Keys);
			Assert.Equal(new[] { "Alice", "Dave" }, credits.rows["Programming"].Select(r => r.Column1));
			Assert.Equal("Carol", credits.rows["Programming"][0].Column3);
			// A large speed makes the scroll finish quickly. Credits then closes itself, sets
			// complete and returns Filter to MAIN.
			credits.speed = 1000000;
			Assert.True(waitFor(() => frontEnd.Credits == null));
			Assert.True(credits.complete);
			Assert.Equal(InputEventManager.FILTER.MAIN, InputEventManager.Filter);

			// Credits is still selected, so Enter reopens it and Escape closes it early.
			Cabinet.press(Keys.Enter);
			Assert.NotNull(frontEnd.Credits);
			Cabinet.press(Keys.Escape);
			Assert.Null(frontEnd.Credits);
		}

		[Fact]
		public void TheMusicBarPlaysTheFolderAndPauseToggles()
		{
			Assert.Equal(new[] { "First Song", "Second Song" }, Player.MediaPlayer.CurrentPlaylist.Songs.Select(song => song.ArtistTitle));
			// P toggles between play and pause, so it is pressed here only when the player is not
			// already playing.
			if (Player.MediaPlayer.Status != MusicPlayer.SongStatus.Play)
				Cabinet.press(Keys.P);
			Assert.Equal(MusicPlayer.SongStatus.Play, Player.MediaPlayer.Status);
			// The bar's track text may update later than the player, so it is polled.
			Assert.True(waitFor(() => field<string>(frontEnd.MusicBar, "trackInfo") == Player.MediaPlayer.CurrentPlaylist.NowPlaying.ArtistTitle));
			Cabinet.press(Keys.P);
			Assert.Equal(MusicPlayer.SongStatus.Pause, Player.MediaPlayer.Status);
			Cabinet.press(Keys.P);
			Assert.Equal(MusicPlayer.SongStatus.Play, Player.MediaPlayer.Status);
		}

		[Fact]
		public void TheMusicBarsIconsStayOnTheBarWhereverItIsPlaced()
		{
			// The bar sits at x 300, y 100 with size 300 by 40.
			MusicPlayerDisplay bar = new MusicPlayerDisplay(300, 40) { Location = new PointF(300, 100), FontSize = 1 };
			using (Bitmap frame = TestScreen.Frame(bar.Render))
			{
				// Counts pixels of the icon grey in columns from to to-1 within rows 100 to 139,
				// the band the bar covers.
				Func<int, int, int> icons = (from, to) => Enumerable.Range(from, to - from).Sum(x => Enumerable.Range(100, 40).Count(y => frame.GetPixel(x, y).ToArgb() == Color.FromArgb(160, 160, 160).ToArgb()));
				// No icon pixel may appear left of the bar, and more than 4 * 30 * 30 must appear
				// on it.
				Assert.Equal(0, icons(0, 300));
				Assert.True(icons(300, 600) > 4 * 30 * 30, "icon pixels on the bar: " + icons(300, 600));
			}
		}

		/// <summary>
		/// A static field keeps the window referenced after the test ends.
		/// </summary>
		static DXTestWindow dxTest;

		[Fact]
		public void TheDxTestWindowsDraw()
		{
			// The window draws on its timer for as long as the process runs, as when it is started.
			dxTest = new DXTestWindow();
			AppDomain.CurrentDomain.ProcessExit += (o, e) => field<HighResTimer>(dxTest, "renderTimer").Stop();
			{
				// Polls frame copies until some pixel in the top-left 300 by 40 area has green
				// above 200.
				var target = field<SlimDX.Direct2D.RenderTarget>(dxTest, "renderTarget");
				Assert.True(waitFor(() =>
				{
					using (Bitmap frame = target.GetFrameCopy())
						return Enumerable.Range(0, 300).Any(x => Enumerable.Range(0, 40).Any(y => frame.GetPixel(x, y).G > 200));
				}));
			}
			using (DxWindow window = new DxWindow())
			{
				// Rendering this window with null must complete without throwing.
				window.Render(null);
			}
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using SlimDX.Windows;
using Xunit;

namespace Arcade.Tests
{
	/// <summary>
	/// The front end started once, as Program.Main starts it, on the small data folder
	/// data/frontend; keys reach it through its form's own key events.
	/// </summary>
	static class TestFrontEnd
	{
		public const string Settings = "data/frontend/settings.xml";
		static FrontEnd frontEnd;

		public class TestForm : RenderForm
		{
			public void press(Keys key)
			{
				OnKeyDown(new KeyEventArgs(key));
				OnKeyUp(new KeyEventArgs(key));
			}
		}

		public static TestForm Cabinet { get; private set; }

		/// <summary>
		/// The front end, started on first use; home unless a test draws what it left on screen.
		/// </summary>
		public static FrontEnd Get(bool goHome = true)
		{
			lock (typeof(TestFrontEnd))
			{
				if (frontEnd == null)
				{
					if (Directory.Exists("data/frontend/knownGames"))
						Directory.Delete("data/frontend/knownGames", true);
					File.Delete("data/frontend/favorites.xml");
					Directory.CreateDirectory("data/frontend/music");
					MusicPlayerTests.writeWav("data/frontend/music/First Song.wav", 8000, 80000);
					MusicPlayerTests.writeWav("data/frontend/music/Second Song.wav", 8000, 80000);
					File.WriteAllText(Settings, Regex.Replace(File.ReadAllText(Settings), "accepted=.(true|false).", "accepted=\"true\""));
					Cabinet = new TestForm();
					frontEnd = new FrontEnd(Settings, Cabinet);
					// Closed as the program closes it, so drawing and polling end before Mono shuts down.
					AppDomain.CurrentDomain.ProcessExit += (o, e) => typeof(FrontEnd).GetMethod("close", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frontEnd, null);
				}
				if (goHome)
					home(frontEnd);
				return frontEnd;
			}
		}

		/// <summary>
		/// Back to the root list, the menu's input context, nothing over it, no list move under way
		/// (other tests fire controls that the menu also hears).
		/// </summary>
		static void home(FrontEnd frontEnd)
		{
			Assert.True(waitFor(() => field<int>(frontEnd.List, "moveCount") == 0), "list still moving");
			waitOut(frontEnd.List, "animationTimingLock");
			while (SubMenuIndicator.InSubMenu)
				frontEnd.leaveSubMenu();
			if (frontEnd.SettingsWindow != null)
				frontEnd.SettingsWindow.close();
			InputEventManager.Filter = InputEventManager.FILTER.MAIN;
			Assert.True(waitFor(() => !InputEventManager.ControlsAreLocked), "controls still locked");
		}

		/// <summary>
		/// Takes the owner's lock and gives it back, so whatever was running under it has ended.
		/// </summary>
		public static void waitOut(object owner, string lockName)
		{
			Semaphore held = field<Semaphore>(owner, lockName);
			held.WaitOne();
			held.Release();
		}

		public static bool waitFor(Func<bool> condition, int milliseconds = 8000)
		{
			// A list read while the program's own threads change it counts as not yet.
			Func<bool> holds = () => { try { return condition(); } catch (InvalidOperationException) { return false; } };
			for (int waited = 0; waited < milliseconds && !holds(); waited += 20)
				Thread.Sleep(20);
			return holds();
		}

		public static void select(FrontEnd frontEnd, string title)
		{
			frontEnd.List.GameList.jumpTo(frontEnd.List.GameList.GameEntries.First(e => e.Title == title));
		}

		public static string[] titles(iGameList list)
		{
			return list.GameEntries.Select(e => e.Title).ToArray();
		}

		/// <summary>
		/// Reads a private field of a part, for what the part shows but does not expose.
		/// </summary>
		public static T field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (info != null)
					return (T)info.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}
	}
}

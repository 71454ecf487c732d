/*
 * Exercises the static input dispatcher: handlers are registered, synthetic presses and releases
 * are fed in, and the test counts which handlers fire. The handler registry and the Filter and
 * ControlsAreLocked flags are static and outlive a single test. So every test unregisters its
 * handlers and restores the flags in a finally block, or a leftover handler or filter would change
 * what the next test sees. The constructor reads TestScreen.Window, which runs TestScreen's static
 * setup before any input is sent.
 */
using System;
using System.Collections.Generic;
using Arcade;
using Xunit;

namespace Arcade.Tests
{
	public class InputTests
	{
		/// <summary>
		/// Source device for every keyboard-style press in these tests.
		/// </summary>
		static readonly Guid keyboard = InputEventManager.getKeyboardGuid();

		public InputTests()
		{
			Assert.NotNull(TestScreen.Window);
		}

		[Fact]
		public void HandlersGetTheirControlAndStateOnly()
		{
			List<string> calls = new List<string>();
			// Two handlers bind bindType "down" for the DOWN and UP states, and a third binds
			// "up". Sending "dPad-down" must reach only the first two, in the order pressed and
			// then released.
			var down = InputEventManager.registerEvent((o, e) => calls.Add("down"), "dPad", InputEventManager.InputState.DOWN, bindType: "down");
			var up = InputEventManager.registerEvent((o, e) => calls.Add("up"), "dPad", InputEventManager.InputState.UP, bindType: "down");
			var other = InputEventManager.registerEvent((o, e) => calls.Add("other"), "dPad", InputEventManager.InputState.DOWN, bindType: "up");
			try
			{
				InputEventManager.controlDown("dPad-down", keyboard, EventArgs.Empty);
				InputEventManager.controlUp("dPad-down", keyboard, EventArgs.Empty);
				Assert.Equal(new[] { "down", "up" }, calls);
			}
			finally
			{
				InputEventManager.unregisterEvent(down);
				InputEventManager.unregisterEvent(up);
				InputEventManager.unregisterEvent(other);
			}
			// Once the handlers are unregistered, the same press and release must add nothing, so
			// the count stays at the 2 recorded above.
			InputEventManager.controlDown("dPad-down", keyboard, EventArgs.Empty);
			InputEventManager.controlUp("dPad-down", keyboard, EventArgs.Empty);
			Assert.Equal(2, calls.Count);
		}

		[Fact]
		public void RepeatsReachOnlyHandlersThatAreNotOnTrigger()
		{
			int once = 0, repeated = 0;
			// The second controlDown comes with no release in between, so it is a repeat. The
			// onTrigger handler fires only on the first DOWN, so once ends at 1 and repeated at 2.
			var a = InputEventManager.registerEvent((o, e) => once++, "button6", InputEventManager.InputState.DOWN, onTrigger: true);
			var b = InputEventManager.registerEvent((o, e) => repeated++, "button6", InputEventManager.InputState.DOWN, onTrigger: false);
			try
			{
				InputEventManager.controlDown("button6", keyboard, EventArgs.Empty);
				InputEventManager.controlDown("button6", keyboard, EventArgs.Empty);
				InputEventManager.controlUp("button6", keyboard, EventArgs.Empty);
				Assert.Equal(1, once);
				Assert.Equal(2, repeated);
			}
			finally
			{
				InputEventManager.unregisterEvent(a);
				InputEventManager.unregisterEvent(b);
			}
		}

		[Fact]
		public void MainHandlersWaitForTheMenuContextAndUnlockedControls()
		{
			int main = 0, any = 0;
			var a = InputEventManager.registerEvent((o, e) => main++, "button5", InputEventManager.InputState.DOWN, InputEventManager.FILTER.MAIN);
			var b = InputEventManager.registerEvent((o, e) => any++, "button5", InputEventManager.InputState.DOWN);
			// Each call sends a full down and up, so every press is a fresh trigger.
			Action press = () => { InputEventManager.controlDown("button5", keyboard, EventArgs.Empty); InputEventManager.controlUp("button5", keyboard, EventArgs.Empty); };
			try
			{
				// Under DEVICE_ALL only the unfiltered handler fires (main 0, any 1). Under MAIN
				// with controls locked, again only it fires (0, 2). Under MAIN unlocked both fire
				// (1, 3).
				InputEventManager.Filter = InputEventManager.FILTER.DEVICE_ALL;
				press();
				InputEventManager.Filter = InputEventManager.FILTER.MAIN;
				InputEventManager.ControlsAreLocked = true;
				press();
				InputEventManager.ControlsAreLocked = false;
				press();
				Assert.Equal(1, main);
				Assert.Equal(3, any);
			}
			finally
			{
				// Restores MAIN and unlocked controls, the state the other tests start from.
				InputEventManager.Filter = InputEventManager.FILTER.MAIN;
				InputEventManager.ControlsAreLocked = false;
				InputEventManager.unregisterEvent(a);
				InputEventManager.unregisterEvent(b);
			}
		}

		[Fact]
		public void DeviceAndMouseFiltersCheckTheSource()
		{
			List<string> calls = new List<string>();
			// The Player1 handler must accept only the source ControllerManager.getGuid(1), and
			// the MOUSE_NC handler only MouseGuid.
			var a = InputEventManager.registerEvent((o, e) => calls.Add("p1"), "lButton", InputEventManager.InputState.DOWN, InputEventManager.FILTER.Player1);
			var b = InputEventManager.registerEvent((o, e) => calls.Add("mouse"), "lButton", InputEventManager.InputState.DOWN, InputEventManager.FILTER.MOUSE_NC);
			try
			{
				// A random Guid matches neither filter, so this press adds nothing.
				InputEventManager.controlDown("lButton", Guid.NewGuid(), EventArgs.Empty);
				InputEventManager.controlDown("lButton", ControllerManager.getGuid(1), EventArgs.Empty);
				InputEventManager.controlUp("lButton", ControllerManager.getGuid(1), EventArgs.Empty);
				// Only the MOUSE_NC handler takes the mouse press, so calls ends as p1 then mouse.
				InputEventManager.controlDown("lButton", InputEventManager.MouseGuid, new MouseManager.MouseEventArgs(new System.Drawing.PointF(3, 4)));
				InputEventManager.controlUp("lButton", InputEventManager.MouseGuid, new MouseManager.MouseEventArgs(new System.Drawing.PointF(3, 4)));
				Assert.Equal(new[] { "p1", "mouse" }, calls);
			}
			finally
			{
				InputEventManager.unregisterEvent(a);
				InputEventManager.unregisterEvent(b);
			}
		}

		[Fact]
		public void InputWakesTheScreen()
		{
			// The flag is cleared first, so the assertion shows that a coin press and release,
			// with no handler registered in this test, set it again.
			D2DWindow.Dirty = false;
			InputEventManager.controlDown("coin", keyboard, EventArgs.Empty);
			InputEventManager.controlUp("coin", keyboard, EventArgs.Empty);
			Assert.True(D2DWindow.Dirty);
		}
	}
}

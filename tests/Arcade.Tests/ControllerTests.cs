/*
 * Drives ControllerManager through a virtual DirectInput device. Attaching the device creates a
 * player. Button and hat changes come back as ControllerStateChanged events keyed by index, and
 * they also fire the registered InputEventManager handlers. A second test reaches the manager's
 * private joystick semaphore through reflection to check how a poll that times out treats it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SlimDX.DirectInput;
using Xunit;
using static Arcade.Tests.TestFrontEnd;

namespace Arcade.Tests
{
	public class ControllerTests
	{
		/// <summary>
		/// Reading TestScreen.Window makes sure the shared test window exists before any controller
		/// is attached.
		/// </summary>
		public ControllerTests()
		{
			Assert.NotNull(TestScreen.Window);
		}

		[Fact]
		public void ControllerChangesAreReportedByIndexAndDriveControls()
		{
			Guid instance = Guid.NewGuid();
			VirtualDevice pad = DirectInput.AttachVirtualDevice(instance, Guid.NewGuid(), "Test pad");
			ControllerManager.ControllerInputEventArgs seen = null;
			// Only events for this test's device are kept, since every attached controller reports
			// through the same static event.
			EventHandler changed = (o, e) => { var a = (ControllerManager.ControllerInputEventArgs)e; if (a.InstanceId == instance) seen = a; };
			List<string> controls = new List<string>();
			// Button index 5 is registered under the name button6 and the hat under dPad with
			// bindType right; both are unregistered in the finally block.
			var button = InputEventManager.registerEvent((o, e) => controls.Add("button6"), "button6", InputEventManager.InputState.DOWN);
			var right = InputEventManager.registerEvent((o, e) => controls.Add("right"), "dPad", InputEventManager.InputState.DOWN, bindType: "right");
			ControllerManager.ControllerStateChanged += changed;
			try
			{
				// A player is made once the controller is added with its first state.
				Assert.True(waitFor(() => Player.getPlayer(instance) != null));

				pad.Buttons[5] = true;
				Assert.True(waitFor(() => seen != null));
				Assert.Equal(new Dictionary<int, bool> { { 5, true } }, seen.ChangedButtons);
				Assert.Empty(seen.ChangedAnalogs);

				seen = null;
				// 9000 on the first hat is one analog change that is also listed in PovInputs, and
				// it fires the right-bound dPad handler.
				pad.PointOfViewControllers[0] = 9000;
				Assert.True(waitFor(() => seen != null));
				Assert.Empty(seen.ChangedButtons);
				Assert.Single(seen.ChangedAnalogs);
				Assert.Contains(seen.ChangedAnalogs.Keys, seen.PovInputs.Contains);
				Assert.True(waitFor(() => controls.Count == 2));
				Assert.Equal(new[] { "button6", "right" }, controls);
			}
			finally
			{
				ControllerManager.ControllerStateChanged -= changed;
				InputEventManager.unregisterEvent(button);
				InputEventManager.unregisterEvent(right);
				DirectInput.DetachVirtualDevice(instance);
			}
			// The manager drops the detached controller only after a while, so the check polls.
			Assert.True(waitFor(() => !ControllerManager.ControllerExists(instance)));
		}

		[Fact]
		public void APollThatGivesUpWaitingLeavesTheLockWithItsHolder()
		{
			// The manager instance is private and static, so it and its joystickLock semaphore are
			// read through reflection.
			object manager = typeof(ControllerManager).GetField("controllerManager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Semaphore joystickLock = field<Semaphore>(manager, "joystickLock");
			joystickLock.WaitOne();
			try
			{
				// Held past the poll's 100 ms wait, as a long refresh holds it.
				Thread.Sleep(400);
				// Had a timed-out poll released the lock, the count would be up and this
				// zero-timeout wait would succeed.
				Assert.False(joystickLock.WaitOne(0), "a poll released the lock it did not take");
			}
			finally
			{
				// Gives back the hold taken above so later polls can proceed.
				joystickLock.Release();
			}
		}
	}
}

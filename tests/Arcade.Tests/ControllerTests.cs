using System;
using System.Collections.Generic;
using System.Threading;
using SlimDX.DirectInput;
using Xunit;

namespace Arcade.Tests
{
	public class ControllerTests
	{
		public ControllerTests()
		{
			Assert.NotNull(TestScreen.Window);
		}

		static bool waitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(10);
			return condition();
		}

		[Fact]
		public void ControllerChangesAreReportedByIndexAndDriveControls()
		{
			Guid instance = Guid.NewGuid();
			VirtualDevice pad = DirectInput.AttachVirtualDevice(instance, Guid.NewGuid(), "Test pad");
			ControllerManager.ControllerInputEventArgs seen = null;
			EventHandler changed = (o, e) => { var a = (ControllerManager.ControllerInputEventArgs)e; if (a.InstanceId == instance) seen = a; };
			List<string> controls = new List<string>();
			var button = InputEventManager.registerEvent((o, e) => controls.Add("button6"), "button6", InputEventManager.InputState.DOWN);
			var right = InputEventManager.registerEvent((o, e) => controls.Add("right"), "dPad", InputEventManager.InputState.DOWN, bindType: "right");
			ControllerManager.ControllerStateChanged += changed;
			try
			{
				ControllerManager.refreshControllers();
				Assert.True(ControllerManager.ControllerExists(instance));

				pad.Buttons[5] = true;
				Assert.True(waitFor(() => seen != null));
				Assert.Equal(new Dictionary<int, bool> { { 5, true } }, seen.ChangedButtons);
				Assert.Empty(seen.ChangedAnalogs);

				seen = null;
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
				ControllerManager.refreshControllers();
			}
			Assert.False(ControllerManager.ControllerExists(instance));
		}

		[Fact]
		public void ControllersAreNumberedBeforeTheKeyboardAndRemovalRenumbers()
		{
			Guid keyboard = InputEventManager.getKeyboardGuid();
			Guid instance = Guid.NewGuid(), product = Guid.NewGuid();
			int changes = 0;
			EventHandler counter = (o, e) => changes++;
			Player.PlayersChanged += counter;
			try
			{
				if (Player.getPlayer(keyboard) == null)
					Player.addPlayer(new Player(keyboard, Guid.Empty, Device.DEFAULT));
				DirectInput.AttachVirtualDevice(instance, product, "Test pad");
				ControllerManager.refreshControllers();
				Player.addPlayer(new Player(instance, product, new Device("controller", null)));

				Assert.Equal(2, Player.TotalPlayers);
				Assert.Equal(instance, Player.getPlayer(1).InstanceGuid);
				Assert.Equal(keyboard, Player.getPlayer(2).InstanceGuid);
				Assert.Null(Player.getPlayer(3));

				changes = 0;
				DirectInput.DetachVirtualDevice(instance);
				ControllerManager.refreshControllers();
				Assert.Equal(1, Player.TotalPlayers);
				Assert.Equal(keyboard, Player.getPlayer(1).InstanceGuid);
				Assert.True(changes > 0);
			}
			finally
			{
				Player.PlayersChanged -= counter;
				DirectInput.DetachVirtualDevice(instance);
				Player.removePlayer(instance);
			}
		}

		[Fact]
		public void IgnoredProductsAreSkipped()
		{
			Guid instance = Guid.NewGuid(), product = Guid.NewGuid();
			Device.IgnoredGuids.Add(product);
			try
			{
				DirectInput.AttachVirtualDevice(instance, product, "Ignored pad");
				ControllerManager.refreshControllers();
				Assert.False(ControllerManager.ControllerExists(instance));
			}
			finally
			{
				Device.IgnoredGuids.Remove(product);
				DirectInput.DetachVirtualDevice(instance);
			}
		}
	}
}

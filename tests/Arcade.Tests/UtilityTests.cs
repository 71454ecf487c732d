/*
 * xUnit tests for the static helpers in Utility and for HighResTimer. They cover size fitting,
 * bracketed expressions read from own and parent dictionaries, semaphore-guarded actions, calls
 * marshalled onto a control's thread, menu sounds, and display and volume calls. Tests that change
 * shared static state (MuteSounds, MainHandle) restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Arcade.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void SizesFitInsideTheMaximumsKeepingTheirShape()
		{
			// 400x200 into 200x200 scales by the smaller ratio, 0.5, giving 200x100; the next case
			// shows small sizes are scaled up as well.
			Assert.Equal(new SizeF(200, 100), Utility.FitToMaximums(new SizeF(400, 200), 200, 200));
			Assert.Equal(new SizeF(400, 200), Utility.FitToMaximums(new SizeF(100, 50), 400, 400));
			Assert.Equal(new SizeF(50, 100), Utility.FitToMaximums(new SizeF(100, 200), 300, 100));
			// A zero maximum leaves the size unchanged.
			Assert.Equal(new SizeF(400, 200), Utility.FitToMaximums(new SizeF(400, 200), 0, 100));
		}

		[Fact]
		public void ExpressionsReadOwnAndParentValues()
		{
			var own = new Dictionary<string, object> { { "x", 3 }, { "w", 2.5 } };
			var parent = new Dictionary<string, object> { { "x", 10 } };
			// [x] reads the own dictionary and [p.x] the parent, so 3 * 2 + 10 = 16.
			Assert.Equal(16.0, Convert.ToDouble(Utility.evaluateExpression("[x] * 2 + [p.x]", own, parent)));
			Assert.Equal(12.5, Convert.ToDouble(Utility.evaluateExpression("[w] + [p.x]", own, parent)));
			Assert.Equal(2.0, Convert.ToDouble(Utility.evaluateExpression("1 + 1", null, null)));
			// A parent name with no parent dictionary, and a malformed expression, both yield null
			// rather than throwing.
			Assert.Null(Utility.evaluateExpression("[p.x] + 1", own, null));
			Assert.Null(Utility.evaluateExpression("1 +", own, parent));
		}

		[Fact]
		public void ExpressionNamesMatchWhateverTheirCase()
		{
			var own = new Dictionary<string, object> { { "x", 1 } };
			var parent = new Dictionary<string, object> { { "x", 10 } };
			// 1 + 10 = 11, so name lookup ignores case both for own values and for the "p."
			// prefix.
			Assert.Equal(11.0, Convert.ToDouble(Utility.evaluateExpression("[X] + [P.X]", own, parent)));
		}

		[Fact]
		public void ASleepingTimerHoldsUpNoCollection()
		{
			const int period = 2000;
			var timer = new HighResTimer(period);
			var ticked = new ManualResetEventSlim();
			timer.Elapsed += (o, e) => ticked.Set();
			timer.Start();
			try
			{
				// Waits up to two periods for a tick, so the timer has started before the
				// collection is timed.
				Assert.True(ticked.Wait(period * 2));
				var collecting = System.Diagnostics.Stopwatch.StartNew();
				GC.Collect();
				// The full collection must finish within period / 4 (500 ms) while the timer
				// sleeps toward its next tick.
				Assert.True(collecting.ElapsedMilliseconds < period / 4, "the collection took " + collecting.ElapsedMilliseconds + " ms");
			}
			finally
			{
				timer.Stop();
			}
		}

		[Fact]
		public void LockedActionHoldsTheSemaphoreAndAlwaysReleasesIt()
		{
			Semaphore semaphore = new Semaphore(1, 1);
			bool heldInside = true;
			// A zero-timeout wait fails only if lockedAction still holds the semaphore's single
			// slot.
			Utility.lockedAction(semaphore, () => heldInside = !semaphore.WaitOne(0));
			Assert.True(heldInside);
			// The exception reaches the caller, yet the slot is still free at the final check.
			Assert.Throws<InvalidOperationException>(() => Utility.lockedAction(semaphore, () => { throw new InvalidOperationException(); }));
			Utility.lockedAction(semaphore, null);
			// With a null semaphore the action still runs, which clears heldInside.
			Utility.lockedAction(null, () => heldInside = false);
			Assert.False(heldInside);
			Assert.True(semaphore.WaitOne(0));
		}

		[Fact]
		public void CrossThreadInvokeRunsOnTheControlsThread()
		{
			using (Control control = new Control())
			{
				// Creating the handle lets calls be marshalled to this thread.
				control.CreateControl();
				int owner = Thread.CurrentThread.ManagedThreadId, ranOn = 0, argument = 0;
				Utility.crossThreadInvoke(control, (int a) => argument = a, 7);
				Assert.Equal(7, argument);

				bool done = false;
				Thread other = new Thread(() =>
				{
					Utility.crossThreadInvoke(control, (int a) => { ranOn = Thread.CurrentThread.ManagedThreadId; argument = a; }, 8);
					// An exception inside the marshalled delegate does not reach the worker, which
					// still sets done.
					Utility.crossThreadInvoke(control, () => { throw new InvalidOperationException(); });
					done = true;
				});
				other.Start();
				// This thread owns the control, so it pumps messages for up to 5 s (500 × 10 ms)
				// to run the worker's calls.
				for (int i = 0; i < 500 && !done; i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.True(done);
				Assert.Equal(owner, ranOn);
				Assert.Equal(8, argument);
				// A null control means the action is skipped.
				Utility.crossThreadInvoke(null, () => argument = 0);
				Assert.Equal(8, argument);
			}
		}

		[Fact]
		public void MenuSoundsComeFromTheSoundsFolderAndMutingSkipsPlaying()
		{
			Assert.True(File.Exists(Utility.FailedSound.SoundLocation), Utility.FailedSound.SoundLocation);
			Assert.True(File.Exists(Utility.MenuMoveSound.SoundLocation), Utility.MenuMoveSound.SoundLocation);
			Utility.playSound(Utility.MenuMoveSound);
			Utility.playSound(null);
			try
			{
				// Under Mono a file that cannot be loaded fails on a pool thread, so it must not be played at all.
				Utility.MuteSounds = true;
				Utility.playSound(new SoundPlayer(Path.Combine(Path.GetTempPath(), "no-such-sound-" + Guid.NewGuid() + ".wav")));
			}
			finally
			{
				Utility.MuteSounds = false;
			}
		}

		[Fact]
		public void DisplayAndVolumeCallsAnswerNotDoneWithoutFailing()
		{
			Assert.False(Utility.changeResolution(1024, 768, 96));
			Assert.Empty(Utility.SupportedResolutions());
			IntPtr saved = Utility.MainHandle;
			try
			{
				Utility.volumeUp();
				Utility.volumeDown();
				Utility.volumeMute();
				// A nonzero handle covers the other branch of the volume calls; neither branch may
				// throw.
				Utility.MainHandle = new IntPtr(1);
				Utility.volumeUp();
				Utility.volumeDown();
				Utility.volumeMute();
			}
			finally
			{
				Utility.MainHandle = saved;
			}
		}
	}
}

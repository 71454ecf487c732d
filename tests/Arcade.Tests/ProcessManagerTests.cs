/*
 * Starts real programs through ProcessManager and reads /proc to confirm whether they run. The
 * tests check that processes appear in status and are stopped by id, by name, all at once, or back
 * to a snapshot. Processes start and exit asynchronously, so every check goes through a polling
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Arcade.Tests
{
	public class ProcessManagerTests
	{
		/// <summary>
		/// Polls up to 500 times, 10 ms apart (about five seconds). Errors of these two kinds,
		/// raised while reading a process that is exiting, count as not yet true.
		/// </summary>
		static bool waitFor(Func<bool> condition)
		{
			for (int i = 0; i < 500; i++)
			{
				try
				{
					if (condition())
						return true;
				}
				catch (Exception e) when (e is InvalidOperationException || e is IOException)
				{
				}
				Thread.Sleep(10);
			}
			return false;
		}

		static bool running(int id)
		{
			// A process counts as running while its stat file exists and its state is not Z,
			// meaning exited but not yet reaped.
			return File.Exists("/proc/" + id + "/stat") && !File.ReadAllText("/proc/" + id + "/stat").Contains(") Z ");
		}

		static int start(string file, string arguments, EventHandler onExit = null)
		{
			int id;
			Assert.True(ProcessManager.startProcess(file, out id, arguments, Path.GetTempPath(), onExit));
			// Waits until the comm name matches the program's file name, so the program has
			// actually replaced the starting process before the test acts on it.
			Assert.True(waitFor(() => File.ReadAllText("/proc/" + id + "/comm").Trim() == Path.GetFileName(file)));
			return id;
		}

		[Fact]
		public void StartedProcessesAreListedAndStoppedById()
		{
			int exits = 0;
			// The sleep arguments differ between tests, giving each one a distinct command line to
			// search for.
			int id = start("/bin/sleep", "301", (o, e) => Interlocked.Increment(ref exits));
			Assert.Contains(" /bin/sleep 301\n", ProcessManager.status());

			ProcessManager.stopProcess(id);
			Assert.True(waitFor(() => !running(id)));
			Assert.True(waitFor(() => !ProcessManager.status().Contains(" 301\n")));
			// The exit handler must run exactly once.
			Assert.Equal(1, exits);

			int none;
			// A missing program or an empty path fails and gives id -1.
			Assert.False(ProcessManager.startProcess("/bin/no-such-program", out none));
			Assert.Equal(-1, none);
			Assert.False(ProcessManager.startProcess("", out none));
		}

		[Fact]
		public void StatusLeavesOutAProcessThatExitedBeforeItWasTakenOut()
		{
			// The caller's exit handler runs before the one that takes the process out of the list.
			ManualResetEventSlim exited = new ManualResetEventSlim(), release = new ManualResetEventSlim();
			int id;
			// The handler blocks until release is set, holding the process in the window described
			// above. status runs on another task with a timeout, so a blocked call fails the test
			// instead of hanging it.
			Assert.True(ProcessManager.startProcess("/bin/true", out id, "", "", (o, e) => { exited.Set(); release.Wait(); }));
			try
			{
				Assert.True(exited.Wait(5000));
				var status = System.Threading.Tasks.Task.Run(() => ProcessManager.status());
				Assert.True(status.Wait(5000));
				Assert.DoesNotContain(" /bin/true ", status.Result);
			}
			finally
			{
				release.Set();
			}
		}

		[Fact]
		public void StopByNameAndStopAllStarted()
		{
			// Sleep is copied under a unique name. Stopping by that name then hits both this
			// test's managed copy and an unmanaged one, but not the plain sleep.
			string name = "arcsl" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string copy = Path.Combine(Path.GetTempPath(), name);
			File.Copy("/bin/sleep", copy);
			int first = start(copy, "302");
			Process other = Process.Start(new ProcessStartInfo(copy, "302") { UseShellExecute = false });
			Assert.True(waitFor(() => File.ReadAllText("/proc/" + other.Id + "/comm").Trim() == name));
			int unrelated = start("/bin/sleep", "303");
			ProcessManager.stopProcess(name);
			Assert.True(waitFor(() => !running(first) && !running(other.Id)));
			Assert.True(running(unrelated));

			int second = start("/bin/sleep", "304");
			ProcessManager.stopAllStarted();
			Assert.True(waitFor(() => !running(unrelated) && !running(second)));
			// Once everything started is stopped, status reports no running processes.
			Assert.StartsWith("Processes Running: 0\n", ProcessManager.status());
			File.Delete(copy);
		}

		[Fact]
		public void ReturnToSnapshotStopsWhatStartedSince()
		{
			// Only runs returnToSnapshot when the one new process on the machine is this test's own.
			for (int attempt = 0; attempt < 20; attempt++)
			{
				HashSet<int> known = new HashSet<int>(Process.GetProcesses().Select(p => p.Id));
				ProcessManager.takeSnapshot();
				int id = start("/bin/sleep", "305");
				// Proceeds only when the sole new process is the one started here, so
				// returnToSnapshot cannot stop anything else. Otherwise it stops its own process
				// and retries, up to 20 attempts.
				if (Process.GetProcesses().Select(p => p.Id).Where(p => !known.Contains(p)).SequenceEqual(new[] { id }))
				{
					ProcessManager.returnToSnapshot();
					Assert.True(waitFor(() => !running(id)));
					return;
				}
				ProcessManager.stopProcess(id);
			}
			Assert.Fail("the machine never stayed still long enough");
		}
	}
}

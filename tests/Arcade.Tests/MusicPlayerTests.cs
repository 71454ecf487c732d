/*
 * Drives MediaPlayer over temporary folders of silent WAV files. It checks which song plays, the
 * status and the position as songs end, as repeat and shuffle are switched on, and across a pause.
 */
using System;
using System.IO;
using MusicPlayer;
using Xunit;

namespace Arcade.Tests
{
	public class MusicPlayerTests
	{
		/// <summary>
		/// Each song is 4000 samples at 8000 per second, so it lasts half a second.
		/// </summary>
		static string folderOfSongs(params string[] names)
		{
			string folder = Path.Combine(Path.GetTempPath(), "songs-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			foreach (string name in names)
				writeWav(Path.Combine(folder, name), 8000, 4000);
			return folder;
		}

		/// <summary>
		/// Writes a minimal PCM WAV: mono, 8-bit, byte rate equal to the sample rate, block align
		/// 1, then samples zero bytes of data. The RIFF size counts the 36 header bytes that follow
		/// the size field plus the data.
		/// </summary>
		internal static void writeWav(string path, int rate, int samples)
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + samples); w.Write("WAVE".ToCharArray());
				w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(samples); w.Write(new byte[samples]);
			}
		}

		[Fact]
		public void SongsPlayInOrderAndStopAfterTheLast()
		{
			// notes.txt is left out and the two WAVs play sorted by name, so "a" comes before "b"
			// despite the order written. The title is the file name without its extension.
			MediaPlayer player = new MediaPlayer(folderOfSongs("b.wav", "a.wav", "notes.txt"));
			Assert.Equal(2, player.CurrentPlaylist.Songs.Count);
			player.play();
			Assert.Equal("a", player.CurrentPlaylist.NowPlaying.ArtistTitle);
			// 4000 samples / 8000 per second = 0.5 s.
			Assert.Equal(TimeSpan.FromSeconds(0.5), player.Duration);
			player.songEnded();
			Assert.Equal("b", player.CurrentPlaylist.NowPlaying.ArtistTitle);
			// Ending the last song with repeat off stops the player.
			player.songEnded();
			Assert.Equal(SongStatus.Stop, player.Status);
		}

		[Fact]
		public void RepeatStartsOverAndShufflePicksAnotherSong()
		{
			MediaPlayer player = new MediaPlayer(folderOfSongs("a.wav", "b.wav", "c.wav"));
			player.CurrentPlaylist.Repeat = true;
			player.play();
			// With repeat on, three endings over three songs go a, b, c and then back to a, and
			// the player keeps playing.
			player.songEnded();
			player.songEnded();
			player.songEnded();
			Assert.Equal("a", player.CurrentPlaylist.NowPlaying.ArtistTitle);
			Assert.Equal(SongStatus.Play, player.Status);

			player.CurrentPlaylist.Shuffle = true;
			// Shuffle must never choose the song that just ended; this is checked over ten
			// endings.
			for (int i = 0; i < 10; i++)
			{
				Song before = player.CurrentPlaylist.NowPlaying;
				player.songEnded();
				Assert.NotSame(before, player.CurrentPlaylist.NowPlaying);
			}
			player.stop();
		}

		[Fact]
		public void PauseHoldsThePosition()
		{
			MediaPlayer player = new MediaPlayer(folderOfSongs("a.wav"));
			player.play();
			// The sleeps let the position advance before the pause and show that it stays fixed
			// afterwards.
			System.Threading.Thread.Sleep(100);
			player.pause();
			TimeSpan held = player.Position;
			System.Threading.Thread.Sleep(100);
			Assert.Equal(SongStatus.Pause, player.Status);
			Assert.Equal(held, player.Position);
			Assert.True(held > TimeSpan.Zero);
			player.stop();
		}

		[Fact]
		public void AnEmptyFolderDoesNotPlay()
		{
			// A folder that does not exist gives an empty playlist, so play leaves the player
			// stopped with nothing playing.
			MediaPlayer player = new MediaPlayer(Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid()));
			player.play();
			Assert.Equal(SongStatus.Stop, player.Status);
			Assert.Null(player.CurrentPlaylist.NowPlaying);
		}
	}
}

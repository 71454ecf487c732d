/*
 * Exercises the FileSystem helpers on throwaway folders under the temp path. The copy tests take a
 * tree with or without the source path in front, with progress counters passed by ref. The other
 * checks list, move, copy and remove files and folders, including missing sources and a repeated
 * removal.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Arcade.Tests
{
	public class FileSystemTests
	{
		/// <summary>
		/// Returns a unique path without creating it; the helpers under test create it when they
		/// copy into it.
		/// </summary>
		static string tempFolder()
		{
			return Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid());
		}

		static string sourceTree()
		{
			string source = tempFolder();
			// The x folder does not exist yet, so it is created before the file is written.
			FileSystem.checkAndCreateParentDirectory(Path.Combine(source, "x", "a.rom"));
			File.WriteAllText(Path.Combine(source, "x", "a.rom"), "a");
			File.WriteAllText(Path.Combine(source, "b.txt"), "b");
			return source;
		}

		[Fact]
		public void DirectoriesAreCopiedWithOrWithoutTheSourcePath()
		{
			string source = sourceTree();
			string destination = tempFolder() + "/";
			// Starting at -1 shows that copyDirectory sets copied and total itself; status ends as
			// the name of a copied file.
			int copied = -1, total = -1;
			string status = "";
			FileSystem.copyDirectory(source, destination, ref copied, ref total, ref status);
			Assert.Equal(2, copied);
			Assert.Equal(2, total);
			Assert.Contains(status, new[] { "a.rom", "b.txt" });
			// The default copy keeps the whole source path below the destination, so the absolute
			// source is appended to it.
			Assert.Equal("a", File.ReadAllText(destination + source + "/x/a.rom"));

			string flat = tempFolder() + "/";
			FileSystem.copyDirectory(source, flat, false);
			Assert.Equal("a", File.ReadAllText(flat + "x/a.rom"));
			Assert.Equal("b", File.ReadAllText(flat + "b.txt"));

			// A destination given without a closing separator is still the folder copied into.
			string bare = tempFolder();
			FileSystem.copyDirectory(source, bare, false);
			Assert.Equal("a", File.ReadAllText(Path.Combine(bare, "x", "a.rom")));

			// A missing source copies nothing: copied becomes 0 while total keeps the 2 from the
			// previous call.
			FileSystem.copyDirectory(source + "-missing", flat, ref copied, ref total, ref status);
			Assert.Equal(0, copied);
			Assert.Equal(2, total);
		}

		[Fact]
		public void CopyingWithoutTheSourcePathCutsOnlyTheLeadingSource()
		{
			// A relative source, as callers give it, whose name stands again inside the tree.
			FileSystem.checkAndCreateParentDirectory("roms/roms/a.rom");
			// The tree sits in the working directory, so the finally block deletes the roms folder
			// again.
			File.WriteAllText("roms/roms/a.rom", "a");
			File.WriteAllText("roms/romset.zip", "z");
			string flat = tempFolder() + "/";
			try
			{
				FileSystem.copyDirectory("roms", flat, false);
				Assert.Equal("z", File.ReadAllText(flat + "romset.zip"));
				// Only the leading 'roms' is cut; the inner roms folder keeps its name.
				Assert.Equal("a", File.ReadAllText(flat + "roms/a.rom"));

				string kept = tempFolder();
				FileSystem.copyDirectory("roms", kept);
				Assert.Equal("z", File.ReadAllText(Path.Combine(kept, "roms", "romset.zip")));
			}
			finally
			{
				Directory.Delete("roms", true);
			}
		}

		[Fact]
		public void FilesAreListedMovedAndRemoved()
		{
			string source = sourceTree();
			// getFiles lists only the top folder, so x/a.rom is not returned and '*.rom' finds
			// nothing.
			Assert.Equal(new[] { Path.Combine(source, "b.txt") }, FileSystem.getFiles(source));
			Assert.Empty(FileSystem.getFiles(source, "*.rom"));
			Assert.Empty(FileSystem.getFiles(source + "-missing"));
			Assert.True(FileSystem.parentDirectoryExists(Path.Combine(source, "x", "a.rom")));
			// A bare file name counts as having an existing parent, the current directory.
			Assert.True(FileSystem.parentDirectoryExists("log.txt"));
			Assert.False(FileSystem.parentDirectoryExists(Path.Combine(source, "y", "a.rom")));

			string b = Path.Combine(source, "b.txt"), c = Path.Combine(source, "c.txt");
			FileSystem.renameFile(b, c);
			Assert.False(File.Exists(b));
			File.WriteAllText(b, "new");
			// When the target already exists, moveFile leaves both files as they were.
			FileSystem.moveFile(b, c);
			Assert.Equal("new", File.ReadAllText(b));
			Assert.Equal("b", File.ReadAllText(c));

			// Missing folders on the target path are created.
			FileSystem.copyFile(c, Path.Combine(source, "deep", "er", "c.txt"));
			Assert.Equal("b", File.ReadAllText(Path.Combine(source, "deep", "er", "c.txt")));
			FileSystem.removeFile(c);
			Assert.False(File.Exists(c));
			FileSystem.removeParentDirectory(Path.Combine(source, "x", "a.rom"));
			Assert.False(Directory.Exists(Path.Combine(source, "x")));
			FileSystem.removeDirectory(source);
			Assert.False(Directory.Exists(source));
			// Removing a folder that is already gone must not throw.
			FileSystem.removeDirectory(source);
		}
	}
}

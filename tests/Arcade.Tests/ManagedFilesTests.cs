/*
 * Checks the XML file registry. Files are added by path or by stream under a name, and elements
 * are found with backslash-separated paths in which "*" matches any parent. Files are then edited,
 * written back, and dropped so that the next getFile parses them from disk again. A file added
 * with true is written in place. A file only fetched with getFile keeps its contents when written
 * to itself, though it can still be written to another path.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using XmlFile = Arcade.ManagedFiles.XmlFile;

namespace Arcade.Tests
{
	public class ManagedFilesTests
	{
		/// <summary>
		/// The sample has a comment, an entity, a self-closing tab, and a tab under another parent.
		/// So "settings\\tab" finds two tabs and "*\\tab" finds three.
		/// </summary>
		const string Sample = "<?xml version=\"1.0\"?>\n<config>\n <!-- players -->\n <settings>\n  <tab name=\"video\">on &amp; off</tab>\n"
			+ "  <tab name=\"sound\" level=\"5\"/>\n </settings>\n <other><tab name=\"misc\"/></other>\n</config>\n";

		static string sampleFile()
		{
			// A fresh Guid in the name keeps tests from sharing a temp file.
			string file = Path.Combine(Path.GetTempPath(), "managed-" + Guid.NewGuid() + ".xml");
			File.WriteAllText(file, Sample);
			return file;
		}

		[Fact]
		public void ElementsAreFoundEditedAndWrittenBack()
		{
			string file = sampleFile();
			// addFile returns 0 on success, and true lets the file be written back.
			Assert.Equal(0, ManagedFiles.addFile(file, true));
			XmlFile xml = ManagedFiles.getFile(file);
			Assert.Equal(new[] { "video", "sound" }, ManagedFiles.getElementsInFile(file, "settings\\tab").Select(e => e.getAttribute("name")));
			Assert.Equal(3, xml.getElements("*\\tab").Count);
			Assert.Equal("misc", ManagedFiles.getAttributeOfFirstElementInFile(file, "other\\tab", "name"));
			Assert.Equal("on & off", ManagedFiles.getFirstElementInFile(file, "settings\\tab").Text);
			Assert.Equal("sound", xml.getFirstElementWithAttribute("*\\tab", "level", "5").getAttribute("name"));

			XmlFile.Element settings = xml.getElements("settings").Single();
			// Values with apostrophes, ampersands and angle brackets must come back unchanged
			// after writing and rereading.
			Assert.True(settings.setTextOfFirstElement("tab", "it's <on>"));
			settings.getElements("tab")[1].setAttribute("level", "it's & <7>");
			XmlFile.Element added = new XmlFile.Element("added", "new");
			xml.addElement(added);
			xml.removeElement(xml.getElements("other").Single());
			xml.writeFile();
			// Dropping the file makes the next getFile read the written text instead of returning
			// the object already held.
			ManagedFiles.dropFile(file);

			XmlFile reread = ManagedFiles.getFile(file);
			Assert.Equal("it's <on>", reread.getElements("settings\\tab")[0].Text);
			Assert.Equal("it's & <7>", reread.getElements("settings\\tab")[1].getAttribute("level"));
			Assert.Equal("new", reread.getElements("added").Single().Text);
			Assert.Empty(reread.getElements("other"));
			string written = File.ReadAllText(file);
			// The written declaration has a space before "?>", unlike the sample, and the comment
			// survives the round trip.
			Assert.StartsWith("<?xml version=\"1.0\" ?>", written);
			Assert.Contains("<config>", written);
			Assert.Contains("<!-- players -->", written);
			ManagedFiles.dropFile(file);
		}

		[Fact]
		public void ACommentAfterATextOnlyElementIsWrittenAfterIt()
		{
			string file = Path.Combine(Path.GetTempPath(), "managed-" + Guid.NewGuid() + ".xml");
			// A comment directly after a text-only element must be written on its own line after
			// that element, with one space of indent, not folded into the element.
			File.WriteAllText(file, "<machine><romFolder>roms/nes</romFolder><!-- second folder is optional --></machine>");
			ManagedFiles.addFile(file, true);
			ManagedFiles.getFile(file).writeFile();
			ManagedFiles.dropFile(file);
			// Carriage returns are removed so the check holds for either line ending.
			Assert.Contains("<romFolder>roms/nes</romFolder>\n <!-- second folder is optional -->", File.ReadAllText(file).Replace("\r", ""));
		}

		[Fact]
		public void ReadOnlyFilesRefuseToOverwriteThemselves()
		{
			string file = sampleFile();
			XmlFile xml = ManagedFiles.getFile(file);
			xml.addElement(new XmlFile.Element("added"));
			// This file was never added as writable, so the write leaves the sample untouched.
			// Writing to another path does produce the new element.
			xml.writeFile();
			Assert.Equal(Sample, File.ReadAllText(file));

			string copy = file + ".copy";
			xml.writeFile(copy);
			Assert.Single(new XmlFile(copy).getElements("added"));
			ManagedFiles.dropFile(file);

			// A writable file that breaks off part way is not cut down to the part read.
			const string broken = "<favorites><game id=\"a\"/><game id=\"b\"></favorites>";
			File.WriteAllText(copy, broken);
			ManagedFiles.addFile(copy, true);
			ManagedFiles.getFile(copy).writeFile();
			ManagedFiles.dropFile(copy);
			Assert.Equal(broken, File.ReadAllText(copy));
		}

		[Fact]
		public void PathsAndStreams()
		{
			string file = sampleFile();
			XmlFile xml = new XmlFile(file);
			// An empty path, forward slashes, or an unknown child all give no elements. "*" alone
			// gives both children of the root. An empty sub-path gives null rather than an empty
			// list.
			Assert.Empty(xml.getElements(""));
			Assert.Empty(xml.getElements("settings/tab"));
			Assert.Empty(xml.getElements("settings\\nothing"));
			Assert.Equal(2, xml.getElements("*").Count);
			Assert.Null(xml.getElements("settings").Single().getSubElements(""));
			// A missing attribute reads as null.
			Assert.Null(ManagedFiles.getAttributeOfFirstElementInFile(file, "settings\\tab", "missing"));

			string name = "stream-" + Guid.NewGuid();
			// A null stream is refused with 1. A real stream is then added under the same name
			// with 0.
			Assert.Equal(1, ManagedFiles.addFile((Stream)null, name));
			Assert.Equal(0, ManagedFiles.addFile(new MemoryStream(Encoding.UTF8.GetBytes(Sample)), name));
			Assert.Equal(new[] { "video", "sound", "misc" }, ManagedFiles.getElementsInFile(name, "*\\tab").Select(e => e.getAttribute("name")));
			ManagedFiles.dropFile(name);
		}
	}
}

/*
 * Checks how ConfigTranslator fills the templates of a translation file. Each test writes
 * key=value lines to a fresh temporary file, builds a translator on it, and compares the strings
 * that convertInput, convertController and the getters return. The expected strings fix which
 * argument feeds which bracketed placeholder, how lookups fall back, and what an absent file or
 * key yields.
 */
using System;
using System.IO;
using Xunit;

namespace Arcade.Tests
{
	public class ConfigTranslatorTests
	{
		/// <summary>
		/// Every call gets its own file, named with a new Guid, so tests never read each other's
		/// translations; the files are left in the temp folder.
		/// </summary>
		static ConfigTranslator translator(params string[] lines)
		{
			string file = Path.Combine(Path.GetTempPath(), "translations-" + Guid.NewGuid() + ".txt");
			File.WriteAllLines(file, lines);
			return new ConfigTranslator(file);
		}

		[Fact]
		public void InputTemplateFillsEveryPlaceholder()
		{
			ConfigTranslator t = translator(
				"input=[input] [inputId] [inputId+1] [inputIdPsx] [analogAxisName] [analogAxisNamePsx] [analogAxisNamePsx8] [joystickId] [controllerIndex] [controllerIndex+1] [function] [functionIndex] [keyName]",
				"analog+=AXIS", "X+=2", "fire=7", "enter=Return");
			// Traced: the arguments are controller 1, joystick 5, input 3, 'analog+', axis 'X',
			// function 'fire', format 'D2' and key 'enter'. Input 3 with D2 gives '03', 'analog+'
			// looks up AXIS, 'X+' gives axis 2 (290 and 10 in its Psx forms), 'fire' gives 7 and
			// 'enter' gives Return.
			Assert.Equal("AXIS 03 4 307 2 290 10 5 1 2 fire 7 Return",
				t.convertInput(1, 5, 3, "analog+", "X", "fire", "D2", "enter"));
		}

		[Fact]
		public void AxisNamesPreferTheBareKeyAndFallBackTo192()
		{
			ConfigTranslator t = translator("input=[analogAxisName] [analogAxisNamePsx] [analogAxisNamePsx8] [keyName]", "X=1", "X-=9", "Y-=slider");
			// The axis name 1 comes from the bare 'X=1', even though 'X-=9' matches the analog-
			// direction.
			Assert.Equal("1 289 9 Q", t.convertInput(1, 0, 0, "analog-", "X", keyName: "Q"));
			// A non-numeric axis name passes through as text while both Psx forms fall back to
			// 192; with no keyName the last placeholder is empty.
			Assert.Equal("slider 192 192 ", t.convertInput(1, 0, 0, "analog-", "Y"));
			// There is no 'Y' or 'Y+' line, so the name is empty and the Psx forms again give 192.
			Assert.Equal(" 192 192 ", t.convertInput(0, 0, 0, "analog+", "Y"));
		}

		[Fact]
		public void ComputeEvaluatesTheFilledExpression()
		{
			// controllerIndex 1 and inputId 3 fill the text to P2_compute(3*2+1), which becomes
			// P2_7.
			Assert.Equal("P2_7", translator("input=P[controllerIndex+1]_compute([inputId]*2+[controllerIndex])").convertInput(1, 0, 3, "button", ""));
			// The expression is still evaluated without its closing bracket: 3+2 gives 5.
			Assert.Equal("5", translator("input=compute([inputId]+2").convertInput(0, 0, 3, "button", ""));
			// 3/2 does not come out whole, and the expected value shows the filled text kept
			// unevaluated.
			Assert.Equal("compute(3/2)", translator("input=compute([inputId]/2)").convertInput(0, 0, 3, "button", ""));
		}

		[Fact]
		public void ControllersAndLinesOfTheFile()
		{
			Guid a = Guid.NewGuid(), b = Guid.NewGuid();
			// 'empty=a=b' splits at its first '=', the second playerEnabled line replaces the
			// first, and the line with an empty key feeds none of the asserted values.
			ConfigTranslator t = translator("controller=<pad id=\"[instanceGuid]\"/>", "empty=a=b", "playerEnabled=1", "playerEnabled=2", "=x", "playerDisabled=");
			// [instanceGuid] is filled with the Guid in upper case.
			Assert.Equal("<pad id=\"" + a.ToString().ToUpper() + "\"/>", t.convertController(a));
			// convertControllers concatenates one filled template per Guid in order; an empty
			// array gives an empty string.
			Assert.Equal(t.convertController(a) + t.convertController(b), t.convertControllers(new[] { a, b }));
			Assert.Equal("", t.convertControllers(new Guid[0]));
			Assert.Equal("a=b", t.getEmpty());
			Assert.Equal("2", t.getPlayerEnabled());
			Assert.Equal("", t.getPlayerDisabled());
			// The file has no input line, so convertInput gives an empty string.
			Assert.Equal("", t.convertInput(0, 0, 0, "button", ""));

			// A path that does not exist gives a translator whose results are all empty, with no
			// exception.
			ConfigTranslator missing = new ConfigTranslator(Path.Combine(Path.GetTempPath(), "no-such-" + Guid.NewGuid()));
			Assert.Equal("", missing.convertController(a));
			Assert.Equal("", missing.getEmpty());
		}
	}
}

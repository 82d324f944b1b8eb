/*
 * Tests AnalArgs.SepQuoteStr and AnalArgs.ExpandArgs with argument items that start with a family
 * character (!, ^, @ or #), then compares the expanded list with an expected one. Before each call
 * the test prepares its sources: shift_jis temporary files, environment variables that hold a
 * value or a file path, and Console.SetIn for standard input. The mode passed to ExpandArgs
 * decides which families expand. Items of a family that is off stay as they are.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Mode = Fenvitra.Sys.AnalArgs.DVLPARAM_MODE;

namespace Fenvitra.Sys.Tests
{
	public class AnalArgsTests
	{
		/// <summary>
		/// Writes the text to a new temporary file in shift_jis and returns its path.
		/// </summary>
		static string SjisFile(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text, Encoding.GetEncoding("shift_jis"));
			return path;
		}
		/// <summary>
		/// Expands "p" and the items, and returns what follows the program name.
		/// </summary>
		static string[] Expand(Mode mode, params string[] items)
		{
			// "p" stands in as the program name at index 0, and the assertion checks that it
			// passes through unexpanded, so each test compares only the items after it.
			string[] args = AnalArgs.ExpandArgs(new[] { "p" }.Concat(items).ToArray(), mode);
			Assert.Equal("p", args[0]);
			return args.Skip(1).ToArray();
		}

		[Fact]
		public void SepQuoteStrSplitsOnSpacesAndControlsAndGroupsQuotes()
		{
			// Tab, CR and LF split items just as spaces do. A doubled quote inside the same kind
			// of quote gives one quote ('d''e' gives d'e), and '' gives an empty item.
			Assert.Equal(new[] { "a", "b c", "d'e", "", "x\"y", "z" }, AnalArgs.SepQuoteStr(" a\t\"b c\" 'd''e' '' \"x\"\"y\"\r\nz"));
		}

		[Fact]
		public void ExFamilyAddsALineAnArgument()
		{
			string file = SjisFile("あ\n\nb\n");
			Environment.SetEnvironmentVariable("FSYS_EX_VALUE", "v1\nv2");
			Environment.SetEnvironmentVariable("FSYS_EX_FILE", file);
			Console.SetIn(new StringReader("s1\ns2\n"));
			// Stdin lines come first, then the variable's lines wrapped in [ ], then the file
			// lines, then the file lines wrapped in < >. An empty file line here still becomes an
			// empty item.
			Assert.Equal(new[] { "s1", "s2", "[v1]", "[v2]", "あ", "", "b", "<あ>", "<>", "<b>" },
				Expand(Mode.STD, "!!", "!@[[]{]}FSYS_EX_VALUE", "!:FSYS_EX_FILE", "!(<)(>)" + file));
			// Under Mode.AT the ! items come back unchanged.
			Assert.Equal(new[] { "!!", "!@X", "!:X", "!" + file }, Expand(Mode.AT, "!!", "!@X", "!:X", "!" + file));
		}

		[Fact]
		public void UpFamilyAddsTabSeparatedFields()
		{
			string file = SjisFile("a\t\tb\n\nc\n");
			Environment.SetEnvironmentVariable("FSYS_UP_FILE", file);
			Console.SetIn(new StringReader("x\ty\n"));
			// A blank line adds no items, but the empty field between two tabs becomes "". The
			// last item wraps each field in braces.
			Assert.Equal(new[] { "x", "y", "a", "", "b", "c", "{a}", "{}", "{b}", "{c}" },
				Expand(Mode.STD, "^^", "^:FSYS_UP_FILE", "^{{}{}}}" + file));
		}

		[Fact]
		public void AtFamilySplitsEachLineAsSepQuoteStr()
		{
			string file = SjisFile("a \"b c\"\n\nd\n");
			Environment.SetEnvironmentVariable("FSYS_AT_FILE", file);
			Console.SetIn(new StringReader("x 'y z'\n"));
			Assert.Equal(new[] { "x", "y z", "a", "b c", "d", "a-", "b c-", "d-" },
				Expand(Mode.STD, "@@", "@:FSYS_AT_FILE", "@(){-}" + file));
			Assert.Equal(new[] { "@user" }, Expand(Mode.LITE, "@user"));
		}

		[Fact]
		public void ShFamilyAddsTheWholeSourceOnlyWhenItsBitsAreOn()
		{
			string file = SjisFile("a b\nc\n");
			Environment.SetEnvironmentVariable("FSYS_SH_FILE", file);
			Console.SetIn(new StringReader("x\ny"));
			// The #: and # items each add the whole file as one item. The ## item adds stdin as
			// read, and that input has no final newline.
			Assert.Equal(new[] { "x\ny", "a b\nc\n", "a b\nc\n" }, Expand(Mode.ALL, "##", "#:FSYS_SH_FILE", "#" + file));
			// Under STD the three # items add nothing and only "z" remains.
			Assert.Equal(new[] { "z" }, Expand(Mode.STD, "##", "#:FSYS_SH_FILE", "#" + file, "z"));
		}

		[Fact]
		public void LoneFamilyCharacterTurnsItsFamilyOff()
		{
			// Here the program name is "!!", and it comes back unexpanded at index 0.
			Assert.Equal(new[] { "!!", "!", "!!", "^", "^^", "@", "@@", "#" },
				AnalArgs.ExpandArgs(new[] { "!!", "", "!", "!", "!!", "^", "^", "^^", "@", "@", "@@", "#", "#", "##" }, Mode.ALL));
		}

		[Fact]
		public void CommandOutputFeedsTheFamilies()
		{
			string cmd = "printf 'a\\tb\\nc\\n'";
			// Per the expected list, "!#" adds output lines, "^#" adds tab fields and "#!" adds
			// the whole output. "!^1+2;3*4" adds "3" and "12", while "!^^1+2" and "!^" add
			// nothing.
			Assert.Equal(new[] { "a\tb", "c", "a", "b", "c", "a\tb\nc\n", "3", "12" },
				Expand(Mode.ALL, "!#" + cmd, "^#" + cmd, "#!" + cmd, "!^1+2;3*4", "!^^1+2", "!^"));
		}

		[Fact]
		public void AtShTokenizesCommandOutput()
		{
			// The escaped quotes reach the command's output, so @ groups "b c" into one token.
			Assert.Equal(new[] { "a", "b c", "<a>", "<b c>" }, Expand(Mode.ALL, "@#echo a \\'b c\\'", "@#{<}{>}echo a \\'b c\\'"));
		}

		[Fact]
		public void ExEqAddsRepargcLinesInsteadOfTheItem()
		{
			// Under ALL, "!=abc" comes back as "=abc". Under LITE it stays "!=abc".
			Assert.Equal(new[] { "=abc", "z" }, Expand(Mode.ALL, "!=abc", "z"));
			Assert.Equal(new[] { "!=abc", "z" }, Expand(Mode.LITE, "!=abc", "z"));
		}
	}
}

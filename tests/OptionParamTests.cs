/*
 * Tests OptionParam with a file callback and option tags that record their calls in the shared
 * list seen. Each check therefore compares the order and arguments of those calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace Fenvitra.Sys.Tests
{
	public class OptionParamTests
	{
		List<string> seen = new List<string>();

		OptionParam Param(bool result, params OptionTag[] table)
		{
			return new OptionParam(table, (fname, param, optional) => {
				// A missing file name is recorded as "null". A second name of a pair is appended
				// after a comma.
				seen.Add((fname ?? "null") + (optional == null ? "" : "," + optional));
				// Returns false for "stop", so the tests can check that file processing ends
				// early.
				return result && fname != "stop";
			}, null);
		}
		OptionTag Tag(char code, bool result)
		{
			// Records the tag's code followed by the text after the option letter.
			return new OptionTag(code, (s, param) => { seen.Add(code + s); return result; });
		}

		[Fact]
		public void OptionsCallTheirTagsAndThrowWhenNoneTakesThem()
		{
			OptionParam op = Param(true, Tag('X', false), Tag('x', true), Tag('Y', false));
			op.AnalOption(new[] { "-Xa", "-xb", "f" });
			// "-Xa" is skipped as the program name. For "-xb", X gets "b" first and declines, so x
			// gets "b" next.
			Assert.Equal(new[] { "Xb", "xb" }, seen);
			Assert.Equal(1, op.filecount);
			// -Y is handled only by a tag that returns false, and -Z has no tag, so both throw.
			Assert.Throws<SystemException>(() => op.AnalOption(new[] { "p", "-Y" }));
			Assert.Throws<SystemException>(() => op.AnalOption(new[] { "p", "-Z" }));
			op.CaseSensive = true;
			seen.Clear();
			op.FirstSkip = false;
			// With CaseSensive on, only tag x matches, and with FirstSkip off, index 0 is parsed
			// as well.
			op.AnalOption(new[] { "-xa" });
			Assert.Equal(new[] { "xa" }, seen);
			Assert.Throws<SystemException>(() => op.AnalOption(new[] { "-y" }));
		}

		[Fact]
		public void LoneDashEndsOptions()
		{
			OptionParam op = Param(true, Tag('X', true));
			// After the lone "-", "-xb" counts as a file. Before it, "-xa" reached tag X because
			// matching ignores case.
			Assert.True(op.AnalFileAndOption(new[] { "p", "-xa", "-", "-xb", "c" }));
			Assert.Equal(new[] { "Xa", "-xb", "c" }, seen);
			Assert.Equal(new[] { "a", "-b" }, op.FileList(new[] { "p", "a", "-x", "-", "-b" }));
			Assert.Equal(2, op.filecount);
		}

		[Fact]
		public void FilesGoToTheCallback()
		{
			OptionParam op = Param(true);
			// "-x" is taken as an option. The false result for "stop" ends the run, so "c" is
			// never seen.
			Assert.False(op.AnalFile(new[] { "p", "a", "-x", "stop", "c" }));
			// With no files, AnalFileNull calls the callback once with null, while AnalFileOneMore
			// throws.
			Assert.True(op.AnalFileNull(new[] { "p", "-x" }));
			Assert.Throws<SystemException>(() => op.AnalFileOneMore(new[] { "p", "-x" }));
			Assert.True(op.AnalFileOneMore(new[] { "p", "d" }));
			Assert.Equal(new[] { "a", "stop", "null", "d" }, seen);
			Assert.Equal(1, op.filecount);
		}

		[Fact]
		public void AnalFilePairTakesFilesInPairs()
		{
			OptionParam op = Param(true);
			// Each pair gives its first name as fname and its second as optional.
			Assert.True(op.AnalFilePair(new[] { "p", "a", "-x", "b", "c", "d" }));
			Assert.Equal(new[] { "a,b", "c,d" }, seen);
			Assert.Throws<SystemException>(() => op.AnalFilePair(new[] { "p", "a", "b", "c" }));
			Assert.Throws<SystemException>(() => op.AnalFilePair(new[] { "p", "a" }));
		}

		[Fact]
		public void ConOutWritesWhereTheLastOfOAndNSays()
		{
			Encoding sjis = Encoding.GetEncoding("shift_jis");
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "old text");
			ConOut conout = new ConOut();
			OptionParam op = new OptionParam(new[] { new OptionTag('O', conout.optionO), new OptionTag('N', conout.optionN) }, null, conout);
			// -O comes after -N and wins. The shift_jis text replaces the old contents.
			op.AnalOption(new[] { "p", "-N", "-O" + file });
			conout.Open();
			conout.tw.Write("あ");
			conout.Close();
			Assert.Equal("あ", File.ReadAllText(file, sjis));
			// "-n" matches tag N because case is ignored. Output then goes to TextWriter.Null.
			op.AnalOption(new[] { "p", "-O" + file, "-n" });
			conout.Open();
			Assert.Same(TextWriter.Null, conout.tw);
		}
	}
}

/*
 * Runs the built Example.exe and this test assembly as mono child processes, then checks their
 * exit codes, standard streams and output files. The other test classes use RunMono as their way
 * to launch a process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Fenvitra.Sys.Tests
{
	public class ExampleTests
	{
		/// <summary>
		/// Runs a program of the test's folder under mono and returns its exit code.
		/// </summary>
		internal static int RunMono(string exe, string args, out string stdout, out string stderr)
		{
			// The path is quoted so that a base directory with spaces stays one argument. The args
			// string is appended untouched, so callers quote their own items.
			ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
			si.UseShellExecute = false;
			si.RedirectStandardOutput = true;
			si.RedirectStandardError = true;
			using(Process p = Process.Start(si)) {
				// Both streams are read to the end before WaitForExit, so ExitCode is read only
				// after the child has ended.
				stdout = p.StandardOutput.ReadToEnd();
				stderr = p.StandardError.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Fact]
		public void WritesEachExpandedFileToTheOptionOFile()
		{
			Encoding sjis = Encoding.GetEncoding("shift_jis");
			string output = Path.GetTempFileName();
			string list = Path.GetTempFileName();
			File.WriteAllText(list, "あい\nb c\n", sjis);
			string stdout, stderr;
			// Program's file callback writes x, each line of the list file, then y, in argument
			// order.
			Assert.Equal(0, RunMono("Example.exe", "-O" + output + " x \"!" + list + "\" y", out stdout, out stderr));
			// The file is compared as shift_jis text, with each line ended by the platform
			// newline.
			Assert.Equal("x\nあい\nb c\ny\n".Replace("\n", Environment.NewLine), File.ReadAllText(output, sjis));
			Assert.Equal("", stdout);
		}

		[Fact]
		public void UnknownOptionEndsWithExitCode1()
		{
			string stdout, stderr;
			// No tag handles -Z, so AnalOption throws. Program's Main writes the message to stderr
			// and returns 1 before writing any output.
			Assert.Equal(1, RunMono("Example.exe", "a -Z b", out stdout, out stderr));
			Assert.NotEqual("", stderr.Trim());
			Assert.Equal("", stdout);
		}
	}
}

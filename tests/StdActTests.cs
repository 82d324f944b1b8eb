using System;
using System.IO;
using Xunit;

namespace Fenvitra.Sys.Tests
{
	public class StdActTests
	{
		/// <summary>
		/// Run as a child process by the test below: writes its argument through FileStreams on
		/// StdAct's output and error handles, so that the test host's own streams stay open, then
		/// through Console once a handle of StdAct's has been disposed.
		/// </summary>
		static void Main(string[] args)
		{
			// Mono knows the standard handles once Console is set up.
			Console.Out.Flush();
			byte[] b = System.Text.Encoding.ASCII.GetBytes(args[0]);
			using(FileStream fs = new FileStream(StdAct.GetStdOutHandle(), FileAccess.Write)) {
				fs.Write(b, 0, b.Length);
			}
			using(FileStream fs = new FileStream(StdAct.GetStdErrHandle(), FileAccess.Write)) {
				fs.Write(b, 0, b.Length);
			}
			StdAct.GetStdOutHandle().Dispose();
			Console.Write(args[0]);
		}

		[Fact]
		public void HandlesWriteToTheStandardStreams()
		{
			string stdout, stderr;
			Assert.Equal(0, ExampleTests.RunMono("Fenvitra.Sys.Tests.exe", "xyz", out stdout, out stderr));
			Assert.Equal("xyzxyz", stdout);
			Assert.Equal("xyz", stderr);
		}
	}
}

/*
 * Gives access to the process's standard streams, either as SafeFileHandle wrappers around handles
 * from kernel32's GetStdHandle or as the Stream objects Console opens. The constants are the Win32
 * identifiers for standard input, output and error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Fenvitra.Sys
{
	public class StdAct
	{
		private const int STD_IN=-10;
		private const int STD_OUT=-11;
		private const int STD_ERR=-12;
		[DllImport("kernel32", SetLastError = true)]
		static extern IntPtr GetStdHandle(int val);
		/// <summary>
		/// The returned handle does not own the standard handle, so disposing it leaves the
		/// process's standard stream open.
		/// </summary>
		static private SafeFileHandle GetStdSafeHandle(int val) {
			return new SafeFileHandle(GetStdHandle(val), false);
		}
		static public SafeFileHandle GetStdInHandle() {
			return GetStdSafeHandle(STD_IN);
		}
		static public SafeFileHandle GetStdOutHandle() {
			return GetStdSafeHandle(STD_OUT);
		}
		static public SafeFileHandle GetStdErrHandle() {
			return GetStdSafeHandle(STD_ERR);
		}
		/// <summary>
		/// These use Console rather than the raw handles.
		/// </summary>
		static public Stream GetStdIn() {
			return Console.OpenStandardInput();
		}
		static public Stream GetStdOut() {
			return Console.OpenStandardOutput();
		}
		static public Stream GetStdErr() {
			return Console.OpenStandardError();
		}
		public StdAct()
		{
		}
	}
}

using System;
using Fenvitra.Sys;

namespace Fenvitra.Sys.Example
{
	/// <summary>
	/// Writes each file argument on its own line, to standard output, to the file that -O names,
	/// or nowhere with -N.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			ConOut conout = new ConOut();
			OptionTag[] table = {
				new OptionTag('O', conout.optionO),
				new OptionTag('N', conout.optionN)
			};
			OptionParam op = new OptionParam(table, WriteFile, conout);
			try {
				op.AnalOption();
			} catch(SystemException e) {
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			conout.Open();
			op.AnalFile();
			conout.Close();
			return 0;
		}
		static bool WriteFile(string fname, object param, string optional)
		{
			((ConOut)param).tw.WriteLine(fname);
			return true;
		}
	}
}

/*
 * Chooses where text output goes: optionO and optionN match OptionTagCallback for use as option
 * handlers, and Open then sets tw to a discard writer, Console.Out, or a new Shift_JIS file
 * overwriting filename.
 */
using System;
using System.IO;

namespace Fenvitra.Sys
{
	public class ConOut
	{
		public TextWriter tw;
		private string filename;
		private bool nullflag;

		public ConOut()
		{
			tw = null;
			filename = null;
			nullflag = false;
		}
		public bool optionO(string s, object param)
		{
			filename = s;
			nullflag = false;
			return true;
		}
		public bool optionN(string s, object param)
		{
			nullflag = true;
			return true;
		}
		
		public void Open()
		{
			if(nullflag) {
				tw = TextWriter.Null;
			} else {
				if(filename==null) {
					tw = Console.Out;
				} else {
					tw = new StreamWriter(filename, false, System.Text.Encoding.GetEncoding("shift_jis"));
				}
			}
		}
		public void Close()
		{
			tw.Close();
		}
	}
}

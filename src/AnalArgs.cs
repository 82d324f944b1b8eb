/*
 * Expands a command line by replacing tokens that start with '!', '^', '@' or '#' with text read
 * from standard input, environment variables, Shift_JIS files, or the output of docmd.exe,
 * expr.exe and repargc.exe; other tokens pass through. ExpandArgs tokenises with SepQuoteStr,
 * keeps the first token as is, and hands each marked token to one of four expanders (Ex, Up, At,
 * Sh) that differ mainly in how they cut what they read into arguments. Most forms read optional
 * bracketed prefix and postfix strings with prefix() and wrap every produced argument in them. A
 * DVLPARAM_MODE flag set decides which forms are live.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Fenvitra.Sys
{
	/// <summary>
	/// Instances only hold the expanded array in param; all the work is in static methods, which
	/// callers may also use directly.
	/// </summary>
	public class AnalArgs
	{
		/// <summary>
		/// Bit flags, one per token form, each name spelling its characters: AT is '@', SH '#', EX
		/// '!', UP '^', CO ':', EQ '=', so EXAT enables tokens starting "!@". FILE means any other
		/// second character, which begins a file name. A bare family name (AT, SH, EX, UP) enables
		/// the lone-marker token that switches that family off. STD leaves out the '#' family.
		/// </summary>
		public enum DVLPARAM_MODE {
			AT		=0x000001,
			ATAT	=0x000002,
			ATSH	=0x000004,
			ATCO	=0x000008,
			ATFILE	=0x000010,
			SH		=0x000020,
			SHSH	=0x000040,
			SHCO	=0x000080,
			SHEX	=0x000100,
			SHFILE	=0x000200,
			EX		=0x000400,
			EXEX	=0x000800,
			EXAT	=0x001000,
			EXCO	=0x002000,
			EXSH	=0x004000,
			EXUP	=0x008000,
			EXFILE	=0x010000,
			EXEQ	=0x020000,
			UP		=0x040000,
			UPUP	=0x080000,
			UPCO	=0x100000,
			UPSH	=0x200000,
			UPFILE	=0x400000,
			ATALL	=AT|ATAT|ATSH|ATCO|ATFILE,
			SHALL	=SH|SHSH|SHCO|SHEX|SHFILE,
			EXALL	=EX|EXEX|EXAT|EXCO|EXSH|EXUP|EXFILE|EXEQ,
			UPALL	=UP|UPUP|UPCO|UPSH|UPFILE,
			LITE	=EX|EXEX|EXAT|EXFILE,
			ALL		=ATALL|SHALL|EXALL|UPALL,
			STD		=ATALL|EXALL|UPALL
		}
		/// <summary>
		/// Each ordinal equals the bit position of the same-named DVLPARAM_MODE flag, e.g. EXEQ is
		/// 17 and 0x020000 is 1&lt;&lt;17.
		/// </summary>
		private enum DVLPARAM_MODE_BIT {
			AT,
			ATAT,
			ATSH,
			ATCO,
			ATFILE,
			SH,
			SHSH,
			SHCO,
			SHEX,
			SHFILE,
			EX,
			EXEX,
			EXAT,
			EXCO,
			EXSH,
			EXUP,
			EXFILE,
			EXEQ,
			UP,
			UPUP,
			UPCO,
			UPSH,
			UPFILE
		}
		public AnalArgs() {
		}
		/// <summary>
		/// Expands the current process's command line at once; the parameterless constructor leaves
		/// param null, and nothing here sets it later.
		/// </summary>
		public AnalArgs(DVLPARAM_MODE mode) {
			param = ExpandArgs(mode);
		}
		public string[] param { get; private set; }
		/// <summary>
		/// Starts docmd.exe with the text as one double-quoted argument, inner quotes doubled (a
		/// "b" becomes "a ""b"""), and returns its redirected standard output for the caller to
		/// read and close.
		/// </summary>
		private static StreamReader tsout(string cml) {
			cml = "\"" + cml.Replace("\"", "\"\"") + "\"";
			Process p = new Process();
			ProcessStartInfo si = new ProcessStartInfo("docmd.exe", cml);
			si.UseShellExecute = false;
			si.RedirectStandardOutput = true;
			p.StartInfo = si;
			p.Start();
			return p.StandardOutput;
		}
		/// <summary>
		/// Same as tsout but for expr.exe, with ';' added inside the closing quote: 1+2 is passed
		/// as "1+2;".
		/// </summary>
		private static StreamReader exprout(string cml) {
			cml = "\"" + cml.Replace("\"", "\"\"") + ";\"";
			Process p = new Process();
			ProcessStartInfo si = new ProcessStartInfo("expr.exe", cml);
			si.UseShellExecute = false;
			si.RedirectStandardOutput = true;
			p.StartInfo = si;
			p.Start();
			return p.StandardOutput;
		}
		/// <summary>
		/// Same as tsout but starts repargc.exe.
		/// </summary>
		private static StreamReader argout(string cml) {
			cml = "\"" + cml.Replace("\"", "\"\"") + "\"";
			Process p = new Process();
			ProcessStartInfo si = new ProcessStartInfo("repargc.exe", cml);
			si.UseShellExecute = false;
			si.RedirectStandardOutput = true;
			p.StartInfo = si;
			p.Start();
			return p.StandardOutput;
		}
		/// <summary>
		/// A null or empty name and an unset variable all give "", so callers never receive null.
		/// </summary>
		private static string GetEnvironmentVariable(string envname) {
			string envval;
			if(envname == null || envname=="")	envval = "";
			else envval = Environment.GetEnvironmentVariable(envname);
			if(envval==null)	envval = "";
			return envval;
		}
		/// <summary>
		/// Every character up to and including the space, tabs and line breaks too, separates
		/// tokens.
		/// </summary>
		private static bool isSkipChar(char c) {
			return (c <= ' ');
		}
		/// <summary>
		/// Returns the first non-separator index at or after index, or cml.Length if none remains.
		/// </summary>
		private static int SkipSpaceAt(string cml, int index) {
			for(;index<cml.Length;index++) {
				if(!isSkipChar(cml[index]))	break;
			}
			return index;
		}
		/// <summary>
		/// index must point at the opening mark. A doubled mark inside yields one literal mark
		/// ('it''s' gives it's). On return index is just past the closing mark; an unclosed quote
		/// takes the rest of the text.
		/// </summary>
		private static string quotestr(string cml, ref int index, char mark) {
			StringBuilder sb = new StringBuilder();
			index++; // mark skip
			for(;index<cml.Length;index++) {
				char c = cml[index];
				if(c==mark) {
					// It was the closing mark if the text ends here or the next character differs;
					// otherwise this second mark is appended and skipped.
					index++;
					if(index>=cml.Length)	break;
					if(cml[index]!=mark)	break;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Reads an unquoted token up to the next separator; quote characters inside it are kept
		/// literally.
		/// </summary>
		private static string normstr(string cml, ref int index) {
			StringBuilder sb = new StringBuilder();
			for(;index<cml.Length;index++) {
				char c = cml[index];
				if(isSkipChar(c))	break;
				sb.Append(c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// A closing quote ends a token even with no space after it: "ab"cd gives two tokens, ab
		/// and cd. Empty quotes give an empty token; empty or all-space text gives an empty array.
		/// </summary>
		public static string[] SepQuoteStr(string cml) {
			List<string> args = new List<string>();
			int idx = 0;
			while((idx=SkipSpaceAt(cml,idx))<cml.Length) {
				
				switch(cml[idx]) {
					case '\"':
						args.Add(quotestr(cml, ref idx, '\"'));
						break;
					case '\'':
						args.Add(quotestr(cml, ref idx, '\''));
						break;
					default:
						args.Add(normstr(cml, ref idx));
						break;
				}
			}
			return args.ToArray();
		}
		/// <summary>
		/// If item[index] opens {, [ or (, returns the text up to the matching closer and leaves
		/// index just past it; a doubled closer stands for one literal closer ({a}}b} gives a}b),
		/// and an unclosed bracket takes the rest. Otherwise returns "" with index unchanged.
		/// Called twice it reads prefix then postfix: for "@{p-}[.txt]list" that gives p- and .txt,
		/// with index left on "list".
		/// </summary>
		private static string prefix(string item, ref int index) {
			if(index<item.Length) {
				char mark;
				switch(item[index]) {
				case '{':
					mark = '}';
					break;
				case '[':
					mark = ']';
					break;
				case '(':
					mark = ')';
					break;
				default:
					return "";
				}
				index++;
				StringBuilder sb = new StringBuilder();
				while(index<item.Length) {
					int idx = item.IndexOf(mark, index);
					if(idx<0) {
						sb.Append(item.Substring(index));
						index = item.Length;
						break;
					}
					sb.Append(item.Substring(index,idx-index));
					index=idx;
					index++;
					if(index>=item.Length)	break;
					if(item[index]!=mark)	break;
					sb.Append(mark);
					index++;
				}
				return sb.ToString();
			} else return "";
		}
		/// <summary>
		/// Adds every line, empty ones included, unchanged between prestr and poststr.
		/// </summary>
		private static void ExpandArgs_ExDo(List<string> plist, TextReader tr, string prestr, string poststr) {
			string s;
			while((s=tr.ReadLine())!=null) {
				plist.Add(prestr + s + poststr);
			}
		}
		/// <summary>
		/// Handles tokens of two or more characters starting with '!'; the second character picks
		/// the source. A form whose flag is clear adds the token unchanged. File and process errors
		/// propagate; only the environment lookup is caught, and a failure there drops the token.
		/// </summary>
		private static void ExpandArgs_Ex(List<string> plist, string item, DVLPARAM_MODE mode) {
			string prefix;
			string postfix;
			int index = 1;
			switch(item[index]) {
			case '!':
				if((mode&DVLPARAM_MODE.EXEX)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					ExpandArgs_ExDo(plist, Console.In, prefix, postfix);
					return;
				}
				break;
			// '!@' uses the variable's value itself as the text, one argument per line, whereas
			// ':' forms treat the value as a file name.
			case '@':
				if((mode&DVLPARAM_MODE.EXAT)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					string enval;
					try {
						enval = GetEnvironmentVariable(item.Substring(index));
					} catch {
						return;
					}
					TextReader tr = new StringReader(enval);
					ExpandArgs_ExDo(plist, tr, prefix, postfix);
					tr.Close();
					return;
				}
				break;
			case ':':
				if((mode&DVLPARAM_MODE.EXCO)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					string enval;
					try {
						enval = GetEnvironmentVariable(item.Substring(index));
					} catch {
						return;
					}
					StreamReader sr = new StreamReader(enval, System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_ExDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			case '#':
				if((mode&DVLPARAM_MODE.EXSH)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader spout = tsout(item.Substring(index));
					ExpandArgs_ExDo(plist, spout, prefix, postfix);
					spout.Close();
					return;
				}
				break;
			case '^':
				if((mode&DVLPARAM_MODE.EXUP)!=0) {
					index++;
					// '!^^' runs expr.exe and discards its output, adding nothing; a single '!^'
					// adds each output line.
					if(index<item.Length && item[index]=='^') {
						index++;
						StreamReader formout = exprout(item.Substring(index));
						formout.ReadToEnd();
						formout.Close();
					} else {
						prefix = AnalArgs.prefix(item, ref index);
						postfix = AnalArgs.prefix(item, ref index);
						StreamReader formout = exprout(item.Substring(index));
						ExpandArgs_ExDo(plist, formout, prefix, postfix);
						formout.Close();
					}
					return;
				}
				break;
			// repargc receives the text from '=' on, '=' included, and no prefix or postfix is
			// read.
			case '=':
				if((mode&DVLPARAM_MODE.EXEQ)!=0) {
					StreamReader argfiler = argout(item.Substring(index));
					ExpandArgs_ExDo(plist, argfiler, "", "");
					argfiler.Close();
					return;
				}
				break;
			default:
				// index stays 1, so "!list.txt" reads list.txt.
				if((mode&DVLPARAM_MODE.EXFILE)!=0) {
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader sr = new StreamReader(item.Substring(index), System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_ExDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			}
			plist.Add(item);
		}
		/// <summary>
		/// Splits each non-empty line at tabs and keeps empty fields: a, tab, tab, b yields a, an
		/// empty string and b.
		/// </summary>
		private static void ExpandArgs_UpDo(List<string> plist, TextReader tr, string prestr, string poststr) {
			string s;
			while((s=tr.ReadLine())!=null) {
				if(s.Length>0) {
					string[] ss = s.Split('\t');
					foreach(string os in ss) {
						plist.Add(prestr + os + poststr);
					}
				}
			}
		}
		/// <summary>
		/// Same dispatch as ExpandArgs_Ex for '^' tokens, with fewer sources and tab-split lines.
		/// </summary>
		private static void ExpandArgs_Up(List<string> plist, string item, DVLPARAM_MODE mode) {
			string prefix;
			string postfix;
			int index = 1;
			switch(item[index]) {
			case '^':
				if((mode&DVLPARAM_MODE.UPUP)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					ExpandArgs_UpDo(plist, Console.In, prefix, postfix);
					return;
				}
				break;
			case ':':
				if((mode&DVLPARAM_MODE.UPCO)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					string enval;
					try {
						enval = GetEnvironmentVariable(item.Substring(index));
					} catch {
						return;
					}
					StreamReader sr = new StreamReader(enval, System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_UpDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			case '#':
				if((mode&DVLPARAM_MODE.UPSH)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader spout = tsout(item.Substring(index));
					ExpandArgs_UpDo(plist, spout, prefix, postfix);
					spout.Close();
					return;
				}
				break;
			default:
				if((mode&DVLPARAM_MODE.UPFILE)!=0) {
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader sr = new StreamReader(item.Substring(index), System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_UpDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			}
			plist.Add(item);
		}
		/// <summary>
		/// Tokenises each non-empty line with SepQuoteStr, so a list file may hold several quoted
		/// arguments per line.
		/// </summary>
		private static void ExpandArgs_AtDo(List<string> plist, TextReader tr, string prestr, string poststr) {
			string s;
			while((s=tr.ReadLine())!=null) {
				if(s.Length>0) {
					string[] ss = SepQuoteStr(s);
					foreach(string os in ss) {
						plist.Add(prestr + os + poststr);
					}
				}
			}
		}
		/// <summary>
		/// Dispatch for '@' tokens; here a failed '@:' lookup leaves the switch and keeps the token
		/// as is.
		/// </summary>
		private static void ExpandArgs_At(List<string> plist, string item, DVLPARAM_MODE mode) {
			string prefix;
			string postfix;
			int index = 1;
			switch(item[index]) {
			case '@':
				if((mode&DVLPARAM_MODE.ATAT)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					ExpandArgs_AtDo(plist, Console.In, prefix, postfix);
					return;
				}
				break;
			case ':':
				if((mode&DVLPARAM_MODE.ATCO)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					string enval;
					try {
						enval = GetEnvironmentVariable(item.Substring(index));
					} catch {
						break;
					}
					StreamReader sr = new StreamReader(enval, System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_AtDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			case '#':
				// docmd's output, each line split as in ExpandArgs_AtDo.
				if((mode&DVLPARAM_MODE.ATSH)!=0) {
					index++;
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader spout = tsout(item.Substring(index));
					ExpandArgs_AtDo(plist, spout, prefix, postfix);
					spout.Close();
					return;
				}
				break;
			default:
				if((mode&DVLPARAM_MODE.ATFILE)!=0) {
					prefix = AnalArgs.prefix(item, ref index);
					postfix = AnalArgs.prefix(item, ref index);
					StreamReader sr = new StreamReader(item.Substring(index), System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_AtDo(plist, sr, prefix, postfix);
					sr.Close();
					return;
				}
				break;
			}
			plist.Add(item);
		}
		/// <summary>
		/// The whole source, line breaks included, becomes one argument; empty input adds nothing.
		/// </summary>
		private static void ExpandArgs_ShDo(List<string> plist, TextReader tr) {
			string s = tr.ReadToEnd();
			if(s.Length>0)	plist.Add(s);
		}
		/// <summary>
		/// Dispatch for '#' tokens; no prefix or postfix is read. With no add after the switch, a
		/// disabled form or failed lookup makes the token vanish.
		/// </summary>
		private static void ExpandArgs_Sh(List<string> plist, string item, DVLPARAM_MODE mode) {
			int index = 1;
			switch(item[index]) {
			case '#':
				if((mode&DVLPARAM_MODE.SHSH)!=0) {
					ExpandArgs_ShDo(plist, Console.In);
					return;
				}
				break;
			case ':':
				if((mode&DVLPARAM_MODE.SHCO)!=0) {
					index++;
					string enval;
					try {
						enval = GetEnvironmentVariable(item.Substring(index));
					} catch {
						break;
					}
					StreamReader sr = new StreamReader(enval, System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_ShDo(plist, sr);
					sr.Close();
					return;
				}
				break;
			case '!':
				if((mode&DVLPARAM_MODE.SHEX)!=0) {
					index++;
					StreamReader spout = tsout(item.Substring(index));
					ExpandArgs_ShDo(plist, spout);
					spout.Close();
					return;
				}
				break;
			default:
				if((mode&DVLPARAM_MODE.SHFILE)!=0) {
					StreamReader sr = new StreamReader(item.Substring(index), System.Text.Encoding.GetEncoding("shift_jis"));
					ExpandArgs_ShDo(plist, sr);
					sr.Close();
					return;
				}
				break;
			}
		}
		/// <summary>
		/// The first token is copied unexpanded and empty ones are dropped. mode is a local copy: a
		/// lone marker whose family flag is set clears that family, so in "prog ! !x" the '!' is
		/// consumed and "!x" passes through literally; a lone marker already off is kept.
		/// </summary>
		public static string[] ExpandArgs(string[] args, DVLPARAM_MODE mode) {
			bool skip = true;
			List<string> plist = new List<string>();
			foreach(string item in args) {
				if(skip) {
					plist.Add(item);
					skip = false;
				} else {
					if(item.Length > 0) {
						switch(item[0]) {
						case '!':
							if(item.Length==1) {
								if((mode&DVLPARAM_MODE.EX)!=0) {
									mode&=~(DVLPARAM_MODE.EX|DVLPARAM_MODE.EXEX|DVLPARAM_MODE.EXAT|DVLPARAM_MODE.EXCO|DVLPARAM_MODE.EXSH|DVLPARAM_MODE.EXUP|DVLPARAM_MODE.EXFILE|DVLPARAM_MODE.EXEQ);
									break;
								} else {
									plist.Add(item);
								}
							} else {
								ExpandArgs_Ex(plist, item, mode);
							}
							break;
						case '^':
							if(item.Length==1) {
								if((mode&DVLPARAM_MODE.UP)!=0) {
									mode&=~(DVLPARAM_MODE.UP|DVLPARAM_MODE.UPUP|DVLPARAM_MODE.UPCO|DVLPARAM_MODE.UPSH|DVLPARAM_MODE.UPFILE);
								} else {
									plist.Add(item);
								}
							} else {
								ExpandArgs_Up(plist, item, mode);
							}
							break;
						case '@':
							if(item.Length==1) {
								if((mode&DVLPARAM_MODE.AT)!=0) {
									mode&=~(DVLPARAM_MODE.AT|DVLPARAM_MODE.ATAT|DVLPARAM_MODE.ATCO|DVLPARAM_MODE.ATSH|DVLPARAM_MODE.ATFILE);
								} else {
									plist.Add(item);
								}
							} else {
								ExpandArgs_At(plist, item, mode);
							}
							break;
						case '#':
							if(item.Length==1) {
								if((mode&DVLPARAM_MODE.SH)!=0) {
									mode&=~(DVLPARAM_MODE.SH|DVLPARAM_MODE.SHSH|DVLPARAM_MODE.SHCO|DVLPARAM_MODE.SHEX|DVLPARAM_MODE.SHFILE);
								} else {
									plist.Add(item);
								}
							} else {
								ExpandArgs_Sh(plist, item, mode);
							}
							break;
						default:
							plist.Add(item);
							break;
						}
					}
				}
			}
			return plist.ToArray();
		}
		/// <summary>
		/// The first token of cml is the one left unexpanded.
		/// </summary>
		public static string[] ExpandArgs(string cml, DVLPARAM_MODE mode) {
			return ExpandArgs(SepQuoteStr(cml), mode);
		}
		/// <summary>
		/// Environment.CommandLine begins with the program path, which becomes the unexpanded first
		/// token.
		/// </summary>
		public static string[] ExpandArgs(DVLPARAM_MODE mode) {
			return ExpandArgs(Environment.CommandLine, mode);
		}
	}
}

/*
 * Parses options and file names from an argument array, by default the one AnalArgs expands from
 * the process command line. An item starting with '-' is an option whose second character is
 * looked up in the OptionTag table, the rest going to that tag's callback; a lone "-" ends option
 * parsing, so later items are files even if they start with '-'. Files go to the
 * OptionParamCallback. The first item is skipped unless FirstSkip is set false, and filecount
 * records the files each pass saw.
 */
using System;
using System.Collections.Generic;

namespace Fenvitra.Sys
{
	public delegate bool OptionParamCallback(string fname, object param, string optional);
	public delegate bool OptionTagCallback(string str, object param);
	public class OptionTag
	{
		public OptionTag(char code, OptionTagCallback func)
		{
			this.code = code;
			this.func = func;
		}
		public char code;
		public OptionTagCallback func;
	}

	public class OptionParam
	{
		private OptionTag[] table;
		private OptionParamCallback func;
		private object param;
		private bool firstskipflag;
		private AnalArgs analarg;
		
		public OptionParam(OptionTag[] table, OptionParamCallback func, object param)
		{
			this.table = table;
			this.func = func;
			this.param = param;
			firstskipflag = true;
			CaseSensive = false;
			Mode = AnalArgs.DVLPARAM_MODE.STD;
			analarg = null;
		}
		public OptionParam(OptionTag[] table, OptionParamCallback func, object param, AnalArgs.DVLPARAM_MODE mode)
		{
			this.table = table;
			this.func = func;
			this.param = param;
			firstskipflag = true;
			CaseSensive = false;
			Mode = mode;
			analarg = null;
		}
		public bool FirstSkip {
			set {
				firstskipflag = value;
			}
		}
		public bool CaseSensive {
			private get; set;
		}

		public AnalArgs.DVLPARAM_MODE Mode {
			private get; set;
		}
		
		public int filecount {
			get; private set;
		}

		/// <summary>
		/// Builds the AnalArgs on first use and caches it; later calls, fixargs(mode) included,
		/// reuse the same expanded list, since only Mode changes.
		/// </summary>
		private AnalArgs fixargs()
		{
			if(analarg == null) {
				analarg = new AnalArgs(Mode);
			}
			return analarg;
		}
		private AnalArgs fixargs(AnalArgs.DVLPARAM_MODE mode)
		{
			Mode = mode;
			return fixargs();
		}		
		/// <summary>
		/// A lone "-" counts as an option here, so that the callers' item.Length==1 branch ends
		/// option parsing.
		/// </summary>
		private bool isOption(string item)
		{
			if(item.Length > 0 && item[0] == '-')	return true;
			return false;
		}
		private char enc(char c)
		{
			if(CaseSensive) {
				return c;
			} else {
				return Char.ToUpper(c);
			}
		}
		/// <summary>
		/// For "-ofoo", compares 'O' (case folded unless CaseSensive) with each tag code in table
		/// order and passes "foo"; the first callback returning true ends the search, and if none
		/// does a SystemException is thrown.
		/// </summary>
		private void srchOption(string item)
		{
			string optional = item.Substring(2);
			char code = enc(item[1]);
			foreach(OptionTag tag in table) {
				if(enc(tag.code) == code) {
					if(tag.func(optional, param))	return;
				}
			}
			throw new SystemException("オプション指定の誤り");
		}
		/// <summary>
		/// Applies options only; file items are just counted.
		/// </summary>
		public void AnalOption(string[] args)
		{
			bool optionenableflag = true;
			bool skip = firstskipflag;
			filecount = 0;
			foreach(string item in args) {
				if(skip) {
					skip = false;
				} else {
					if(optionenableflag && isOption(item)){						
						if(item.Length==1) {
							optionenableflag = false;
						} else {
							srchOption(item);
						}
					} else {
						filecount++;
					}
				}
			}
		}
		public void AnalOption(AnalArgs.DVLPARAM_MODE mode)
		{
			AnalOption(fixargs(mode).param);
		}
		public void AnalOption()
		{
			AnalOption(fixargs().param);
		}
		
		/// <summary>
		/// Options are skipped, not applied. Stops and returns false at the first callback
		/// returning false; filecount then counts only the files before it.
		/// </summary>
		public bool AnalFile(string[] args)
		{
			bool optionenableflag = true;
			bool skip = firstskipflag;
			filecount = 0;
			foreach(string item in args) {
				if(skip) {
					skip = false;
				} else {
					if(optionenableflag && isOption(item)){
						if(item.Length==1) {
							optionenableflag = false;
						}
					} else {
						if(!func(item, param, null))	return false;
						filecount++;
					}
				}
			}
			return true;
		}
		public bool AnalFile(AnalArgs.DVLPARAM_MODE mode)
		{
			return AnalFile(fixargs(mode).param);
		}
		public bool AnalFile()
		{
			return AnalFile(fixargs().param);
		}

		/// <summary>
		/// When no file was given, calls func once with a null name.
		/// </summary>
		public bool AnalFileNull(string[] args)
		{
			if(AnalFile(args)) {
				if(filecount==0) {
					return func(null, param, null);
				} else {
					return true;
				}
			} else {
				return false;
			}
		}
		public bool AnalFileNull(AnalArgs.DVLPARAM_MODE mode)
		{
			return AnalFileNull(fixargs(mode).param);
		}
		public bool AnalFileNull()
		{
			return AnalFileNull(fixargs().param);
		}
		
		/// <summary>
		/// Throws SystemException when no file item is present.
		/// </summary>
		public bool AnalFileOneMore(string[] args)
		{
			if(AnalFile(args)) {
				if(filecount==0)	throw new SystemException("ファイルの指定は一つ以上必要です");
				return true;
			} else {
				return false;
			}
		}
		public bool AnalFileOneMore(AnalArgs.DVLPARAM_MODE mode)
		{
			return AnalFileOneMore(fixargs(mode).param);
		}
		public bool AnalFileOneMore()
		{
			return AnalFileOneMore(fixargs().param);
		}

		
		/// <summary>
		/// Needs an even count of at least two files and passes them pairwise, the second as
		/// optional: a b c d gives func(a, param, b) and func(c, param, d). Options are not
		/// applied.
		/// </summary>
		public bool AnalFilePair(string[] args)
		{
			string[] files = FileList(args);
			if(files.Length<2)	throw new SystemException("ファイル名を二つ以上指定してください");
			if((files.Length&1)!=0)	throw new SystemException("ファイル名は二つを組にして指定してください");
			for(int i=0;i<files.Length;i+=2) {
				if(!func(files[i], param, files[i+1]))	return false;
			}
			return true;
		}
		public bool AnalFilePair(AnalArgs.DVLPARAM_MODE mode)
		{
			return AnalFilePair(fixargs(mode).param);
		}
		public bool AnalFilePair()
		{
			return AnalFilePair(fixargs().param);
		}

		/// <summary>
		/// Returns the file items and sets filecount to their number.
		/// </summary>
		public string[] FileList(string[] args)
		{
			bool optionenableflag = true;
			bool skip = firstskipflag;
			List<string> list = new List<string>();
			foreach(string item in args) {
				if(skip) {
					skip = false;
				} else {
					if(optionenableflag && isOption(item)){
						if(item.Length==1) {
							optionenableflag = false;
						}
					} else {
						list.Add(item);
					}
				}
			}
			filecount = list.Count;
			return list.ToArray();
		}
		public string[] FileList(AnalArgs.DVLPARAM_MODE mode)
		{
			return FileList(fixargs(mode).param);
		}
		public string[] FileList()
		{
			return FileList(fixargs().param);
		}

		/// <summary>
		/// Handles options and files in one pass in command-line order; a false callback stops it
		/// as in AnalFile.
		/// </summary>
		public bool AnalFileAndOption(string[] args)
		{
			bool optionenableflag = true;
			bool skip = firstskipflag;
			filecount = 0;
			foreach(string item in args) {
				if(skip) {
					skip = false;
				} else {
					if(optionenableflag && isOption(item)){
						if(item.Length==1) {
							optionenableflag = false;
						} else {
							srchOption(item);
						}
					} else {
						if(!func(item, param, null))	return false;
						filecount++;
					}
				}
			}
			return true;
		}
		public bool AnalFileAndOption(AnalArgs.DVLPARAM_MODE mode)
		{
			return AnalFileAndOption(fixargs(mode).param);
		}
		public bool AnalFileAndOption()
		{
			return AnalFileAndOption(fixargs().param);
		}
	}
}

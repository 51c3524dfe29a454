/*
 * Runs an unformat command-line tool on top of CLtfsCmd. SetupArgParser maps "E" and "LW" to
 * handlers that set the eject and long-erase flags on m_roUnformatOption, and maps the empty key
 * to drive-letter handling. ExecuteCmd then passes the drive letter and those options to Unformat.
 * A nonzero code is returned as is; on zero it prints a completion label and each entry of
 * OperationResult.Results.
 */
using System;
using System.Collections.Generic;
using LtfsCmdLib;
using LtfsApi10;
using Properties = LtfsMgmtRes.Properties;

namespace LtfsCmdUnformat
{
	public class CUnformatCmd : CLtfsCmd
	{
		protected CLtfsUnformatOption m_roUnformatOption = new CLtfsUnformatOption();
		public override IEnumerable<string> HelpText
		{
			get
			{
				return new string[]{
					GetHelpLine(Properties.StringResources.cmdUnformat_Help_Summary),
					GetHelpLine(Properties.StringResources.cmdUnformat_Help_Syntax, CmdName),
					GetHelpLine(Properties.StringResources.cmdUnformat_Help_Description)
				};
			}
		}

		public bool HandleArg_E(string strOpt, IEnumerable<string> astrVal)
		{
			// The flag is set only when HandleArg_OptNoVal returns true, and that result goes back
			// to the parser either way.
			bool blnRet = HandleArg_OptNoVal(strOpt, astrVal);
			if (blnRet)
			{
				this.m_roUnformatOption.EjectAfterFormat = true;
			}
			return blnRet;
		}

		public bool HandleArg_LW(string strOpt, IEnumerable<string> astrVal)
		{
			bool blnRet = HandleArg_OptNoVal(strOpt, astrVal);
			if (blnRet)
			{
				this.m_roUnformatOption.LongErase = true;
			}
			return blnRet;
		}

		public override void SetupArgParser()
		{
			ArgParser.SetArgHandler("E", new DArgHandler(this.HandleArg_E));
			ArgParser.SetArgHandler("LW", new DArgHandler(this.HandleArg_LW));
			ArgParser.SetArgHandler("", new DArgHandler(HandleArg_DriveLetterOnly));
		}

		protected override int ExecuteCmd()
		{
			int nRet = Unformat(m_strDriveLetter, this.m_roUnformatOption);
			if (nRet != 0)
			{
				return nRet;
			}
			Console.WriteLine(Properties.StringResources.formComplete_Unformat_Label1);
			foreach (object o in OperationResult.Results)
			{
				Console.WriteLine(o.ToString());
			}
			return nRet;
		}
	}
}

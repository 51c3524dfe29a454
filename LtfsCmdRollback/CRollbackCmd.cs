/*
 * Parses the rollback command's options into three shared fields, then either lists a drive's
 * rollback points or rolls the drive back to a chosen generation. The argument handlers are
 * registered in SetupArgParser and check one another through these fields, so -L and -G exclude
 * each other and -E is accepted only once a generation is set. ExecuteCmd uses m_flgListOnly to
 * pick the list path or the rollback path. Both paths call PrepareRollback first and go on only
 * when it returns 0, and the list path ends with CancelRollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using LtfsCmdLib;
using LtfsApi10;
using LtfsMgmtRes.Properties;

namespace LtfsCmdRollback
{
    public class CRollbackCmd : CLtfsCmd
    {
        /// <summary>
        /// -1 means no valid generation has been parsed. HandleArg_G sets it to 0 or more, or
        /// resets it to -1 when the value overflows.
        /// </summary>
        protected int m_nRollbackGeneration = -1;
        protected bool m_flgListOnly = false;
        protected bool m_flgEraseRecentGenerations = false;

        //--------------------------------------------------------------------------

        public override IEnumerable<string> HelpText {
            get {
                return new String[] {
                    GetHelpLine(StringResources.cmdRollback_Help_Summary),
                    GetHelpLine(StringResources.cmdRollback_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdRollback_Help_Description)
                };
            }
        }

        //--------------------------------------------------------------------------

        public bool HandleArg_L(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgSuccess = false;
            if (HandleArg_OptNoVal(strOpt, astrVal)) {
                // Rejects -L when -G has already set a generation, and HandleArg_G rejects -G
                // after -L, so the two never combine in either order.
                if (0 <= m_nRollbackGeneration) {
                    string strArg = MakeArg(strOpt, astrVal);
                    ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
                } else {
                    m_flgListOnly = true;
                    flgSuccess    = true;
                }
            }
            return flgSuccess;
        }

        //--------------------------------------------------------------------------

        public bool HandleArg_E(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgSuccess = false;
            if (HandleArg_OptNoVal(strOpt, astrVal)) {
                // -E only modifies a rollback, so it fails under -L or when no -G has set a
                // generation yet.
                if (m_flgListOnly || (m_nRollbackGeneration < 0)) {
                    string strArg = MakeArg(strOpt, astrVal);
                    ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
                } else {
                    m_flgEraseRecentGenerations = true;
                    flgSuccess   = true;
                }
            }
            return flgSuccess;
        }

        //--------------------------------------------------------------------------

        public bool HandleArg_G(string strOpt, IEnumerable<string> astrVal)
        {
            bool flgSuccess = false;

            // Accepts exactly one all-digit value, so "-G 3" gives generation 3, while "-G -3",
            // "-G" with no value, or two values all fail here.
            if (((astrVal.Count() == 1) && (!m_flgListOnly) &&
                 (Regex.IsMatch(astrVal.ElementAt(0), "^[0-9]+$")))) {
                try {
                    m_nRollbackGeneration = Convert.ToInt32(astrVal.ElementAt(0));
                    flgSuccess   = true;
                } catch ( Exception ) {
                    m_nRollbackGeneration = -1;
                }
            }
            // Every rejected form, including overflow, records the same message built from the
            // option and its values.
            if (!flgSuccess) {
                string strArg = MakeArg(strOpt, astrVal);
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }
            return flgSuccess;
        }

        //--------------------------------------------------------------------------

        public override void SetupArgParser()
        {
            ArgParser.SetArgHandler("E", HandleArg_E);
            ArgParser.SetArgHandler("G", HandleArg_G);
            ArgParser.SetArgHandler("L", HandleArg_L);
            // The empty option name sends arguments that carry no option to
            // HandleArg_DriveLetterOnly.
            ArgParser.SetArgHandler("",  HandleArg_DriveLetterOnly);
        }

        //--------------------------------------------------------------------------

        protected override int ExecuteCmd()
        {
            if (! m_flgListOnly) {
                return ExecuteCmd_PerformRollback();
            } else {
                return ExecuteCmd_PrepareRollback();
            }
        }

        //--------------------------------------------------------------------------

        protected int ExecuteCmd_PrepareRollback()
        {
            int nRet = 0;

            if ((nRet = PrepareRollback(m_strDriveLetter)) == 0) {
                string strLineFormat = StringResources.cmdRollback_Line_Format;
                Console.WriteLine(string.Format(
                    strLineFormat, StringResources.cmdRollback_Header_Generations,
                    StringResources.cmdRollback_Header_DateTime));
                Console.WriteLine(StringResources.cmdRollback_Header_Separator);
                // RollbackPoints is read only after PrepareRollback has returned 0.
                foreach (CLtfsRollbackPoint rp in RollbackPoints) {
                    Console.WriteLine(string.Format(strLineFormat, rp.Generation, rp.DateTime));
                }
                // The points were only listed, so the prepared rollback is cancelled, and nRet
                // keeps PrepareRollback's 0 whatever this call does.
                CancelRollback(m_strDriveLetter);
            }

            return nRet;
        }

        //--------------------------------------------------------------------------

        protected int ExecuteCmd_PerformRollback()
        {
            int nRet = 0;

            if ((nRet = PrepareRollback(m_strDriveLetter)) == 0) {
                // A nonzero result from PrepareRollback is returned as is and skips the rollback.
                nRet = PerformRollback(m_strDriveLetter, m_nRollbackGeneration, m_flgEraseRecentGenerations);
            }

            return nRet;
        }
    }
}

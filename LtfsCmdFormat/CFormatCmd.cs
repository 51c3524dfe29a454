/*
 * Turns command-line options for a tape format command into one CLtfsFormatOption and passes it,
 * with the drive letter, to Format. SetupArgParser maps each option name to a handler. Each
 * value-taking handler checks its values, stores them on m_roFormatOption, and on rejection adds
 * an LTFS60240E message to ArgErrMsgs and returns false. The three flag handlers leave that check
 * to the base HandleArg_OptNoVal. ExecuteCmd then formats using whatever the handlers stored and
 * prints the results only when Format returns zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LtfsApi10;
using LtfsCmdLib;
using LtfsMgmtRes.Properties;

namespace LtfsCmdFormat
{
    public class CFormatCmd : CLtfsCmd
    {
        /// <summary>
        /// Written by the HandleArg_ handlers and read by ExecuteCmd; any option not given keeps
        /// the CLtfsFormatOption default.
        /// </summary>
        protected CLtfsFormatOption m_roFormatOption = new CLtfsFormatOption();

        public override IEnumerable<string> HelpText
        {
            get
            {
                return new string[]{GetHelpLine(StringResources.cmdFormat_Help_Summary),
                                    GetHelpLine(StringResources.cmdFormat_Help_Syntax, CmdName),
                                    GetHelpLine(StringResources.cmdFormat_Help_Description)};
            }
        }

        public bool HandleArg_S(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = false;
            // Exactly one value is allowed; zero or several values fall through to the error
            // below.
            if (astrVal.Count() == 1)
            {
                string strSerial = astrVal.ElementAt(0);
                // The match is case-sensitive and needs exactly six uppercase letters or digits,
                // so "ABC123" is accepted while "abc123" and "ABC1234" are rejected.
                if (!string.IsNullOrEmpty(strSerial) && Regex.IsMatch(strSerial, @"^[A-Z0-9]{6}$"))
                {
                    bRet = true;
                    m_roFormatOption.TapeSerialNumber = strSerial;
                }
            }
            // Every rejection path, whether a wrong count, an empty value or a mismatch, ends
            // here, so each bad option adds one error message.
            if (!bRet)
            {
                string strArg = MakeArg(strOpt, astrVal);
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }
            return bRet;
        }

        public bool HandleArg_N(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = false;
            if (astrVal.Count() == 1)
            {
                string strVolName = astrVal.ElementAt(0);
                if (!string.IsNullOrEmpty(strVolName))
                {
                    char[] achInvalidChars = new char[] { ':', '/', '\\', '*', '?', '"', '<', '>', '|' };
                    // A name is rejected if it is longer than 255 characters or contains any of
                    // the nine listed characters, so "Vol:1" fails.
                    if ((strVolName.Length <= 255) && (strVolName.IndexOfAny(achInvalidChars) < 0))
                    {
                        bRet = true;
                        m_roFormatOption.TapeVolumeName = strVolName;
                    }
                }
            }
            if (!bRet)
            {
                string strArg = MakeArg(strOpt, astrVal);
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }
            return bRet;
        }

        public bool HandleArg_SF(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = false;
            if (astrVal.Count() == 1)
            {
                string strSizeFilter = astrVal.ElementAt(0);
                // This takes up to ten digits, then an optional K, M or G and an optional B, in
                // any case. "100", "512kb" and "4G" pass, but "1.5G" and "10TB" fail. The text is
                // stored unconverted.
                if (!string.IsNullOrEmpty(strSizeFilter) && Regex.IsMatch(strSizeFilter, @"^[0-9]{1,10}[KMG]?B?$", RegexOptions.IgnoreCase))
                {
                    m_roFormatOption.SizeFilter = strSizeFilter;
                    bRet = true;
                }
            }
            if (!bRet)
            {
                string strArg = MakeArg(strOpt, astrVal);
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }
            return bRet;
        }

        public bool HandleArg_NF(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = false;
            // Unlike the other options, this one takes several values and joins them with spaces,
            // so "*.txt" and "*.log" become "*.txt *.log".
            if (astrVal.Count() >= 1)
            {
                string strNameFilter = string.Join(" ", astrVal);

                if (!string.IsNullOrEmpty(strNameFilter))
                {
                    char[] achSeparator = new char[] { ' ', '/' };
                    string[] astrPatterns = strNameFilter.Split(achSeparator);
                    bool PatternLengthCheckResult = true;
                    foreach (var pattern in astrPatterns)
                    {
                        if (pattern.Length > 255)
                        {
                            // This message is added alongside the LTFS60240E message that the
                            // shared error path adds below.
                            ArgErrMsgs.Add(@"Length of each pattern for /NF must be less than 256.");
                            PatternLengthCheckResult = false;
                            break;
                        }
                    }
                    if (PatternLengthCheckResult)
                    {
                        bRet = true;
                        m_roFormatOption.NameFilter = strNameFilter;
                    }
                }
            }
            if (!bRet)
            {
                string strArg = MakeArg(strOpt, astrVal);
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, strArg.Trim()));
            }
            return bRet;
        }

        public bool HandleArg_E(string strOpt, IEnumerable<string> astrVal)
        {
            // The flag is set only when the base handler accepts the option.
            bool bRet = base.HandleArg_OptNoVal(strOpt, astrVal);
            if (bRet)
            {
                m_roFormatOption.EjectAfterFormat = true;
            }
            return bRet;
        }

        public bool HandleArg_P(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = base.HandleArg_OptNoVal(strOpt, astrVal);
            if (bRet)
            {
                m_roFormatOption.PreventPolicyUpdate = true;
            }
            return bRet;
        }

        public bool HandleArg_NC(string strOpt, IEnumerable<string> astrVal)
        {
            bool bRet = base.HandleArg_OptNoVal(strOpt, astrVal);
            if (bRet)
            {
                m_roFormatOption.DisableCompression = true;
            }
            return bRet;
        }

        public override void SetupArgParser()
        {
            ArgParser.SetArgHandler("S", HandleArg_S);
            ArgParser.SetArgHandler("N", HandleArg_N);
            ArgParser.SetArgHandler("SF", HandleArg_SF);
            ArgParser.SetArgHandler("NF", HandleArg_NF);
            ArgParser.SetArgHandler("E", HandleArg_E);
            ArgParser.SetArgHandler("P", HandleArg_P);
            ArgParser.SetArgHandler("NC", HandleArg_NC);
            // The empty option name routes to HandleArg_DriveLetterOnly, the only registered
            // handler that is not defined in this class.
            ArgParser.SetArgHandler("", HandleArg_DriveLetterOnly);
        }

        protected override int ExecuteCmd()
        {
            // Only zero counts as success. Any other value is returned unchanged with nothing
            // printed.
            int nRet = Format(m_strDriveLetter, m_roFormatOption);
            if (nRet == 0)
            {
                Console.WriteLine(StringResources.formComplete_Format_Label1);
                // Each result is printed with ToString, one per line, below the completion label.
                foreach (object roResult in OperationResult.Results)
                {
                    Console.WriteLine(roResult.ToString());
                }
            }
            return nRet;
        }
    }
}

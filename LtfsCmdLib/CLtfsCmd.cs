using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using LtfsApi10;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;

namespace LtfsCmdLib
{
    /// <summary>
    /// Handles one option: its name as typed (with / or -) and the words after it.
    /// Returns false when the option or its values are not valid.
    /// </summary>
    public delegate bool DArgHandler(string strOpt, IEnumerable<string> astrVal);

    /// <summary>
    /// Splits a command line into options and their values and hands each to its handler. An option
    /// is /NAME or -NAME, matched without regard to case; the words after it, up to the next option,
    /// are its values; the words before any option go to the handler of the empty key.
    /// </summary>
    public class CArgParser
    {
        private readonly Dictionary<string, DArgHandler> m_roHandlers = new Dictionary<string, DArgHandler>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Set when /? is given.</summary>
        public bool IsHelpRequested { get; private set; }

        public void SetArgHandler(string strKey, DArgHandler roHandler)
        {
            m_roHandlers[strKey] = roHandler;
        }

        /// <summary>Parses the arguments; false when an option has no handler or a handler fails.</summary>
        public bool Parse(IEnumerable<string> astrArgs, List<string> roErrMsgs)
        {
            var roGroups = new List<KeyValuePair<string, List<string>>> { new KeyValuePair<string, List<string>>("", new List<string>()) };
            foreach (string strArg in astrArgs) {
                if (strArg.Length > 1 && (strArg[0] == '/' || strArg[0] == '-')) {
                    roGroups.Add(new KeyValuePair<string, List<string>>(strArg, new List<string>()));
                } else {
                    roGroups[roGroups.Count - 1].Value.Add(strArg);
                }
            }
            bool flgSuccess = true;
            foreach (var roGroup in roGroups) {
                string strName = roGroup.Key.TrimStart('/', '-');
                DArgHandler roHandler;
                if (strName == "?") {
                    IsHelpRequested = true;
                } else if (roGroup.Key == "" && roGroup.Value.Count == 0) {
                    continue;
                } else if (!m_roHandlers.TryGetValue(strName, out roHandler)) {
                    roErrMsgs.Add(string.Format(MessageResources.LTFS60240E, (roGroup.Key + " " + string.Join(" ", roGroup.Value)).Trim()));
                    flgSuccess = false;
                } else if (!roHandler(roGroup.Key, roGroup.Value)) {
                    flgSuccess = false;
                }
            }
            return flgSuccess;
        }
    }

    /// <summary>
    /// A command-line tool on <see cref="CLtfsObject"/>: it parses its arguments, then runs its
    /// command between Initialize and Terminate.
    /// </summary>
    public abstract class CLtfsCmd : CLtfsObject
    {
        /// <summary>Drive letter without colon, set by <see cref="HandleArg_DriveLetterOnly"/>.</summary>
        protected string m_strDriveLetter = "";

        /// <summary>Lines of the help text.</summary>
        public abstract IEnumerable<string> HelpText { get; }

        /// <summary>Whether the command needs a drive letter; true unless overridden.</summary>
        public virtual bool IsDriveLetterRequired
        {
            get { return true; }
        }

        public CArgParser ArgParser { get; } = new CArgParser();

        /// <summary>Messages of the arguments that were not valid.</summary>
        public List<string> ArgErrMsgs { get; } = new List<string>();

        /// <summary>Name of the command, as it is started.</summary>
        public string CmdName
        {
            get { return GetType().Assembly.GetName().Name; }
        }

        /// <summary>Registers the option handlers.</summary>
        public abstract void SetupArgParser();

        /// <summary>Runs the command; returns its exit code.</summary>
        protected abstract int ExecuteCmd();

        public string GetHelpLine(string strFormat, params object[] aoArgs)
        {
            return string.Format(strFormat, aoArgs);
        }

        /// <summary>Makes the option and its values into the text of one argument.</summary>
        public string MakeArg(string strOpt, IEnumerable<string> astrVal)
        {
            return strOpt + " " + string.Join(" ", astrVal);
        }

        /// <summary>An option that takes no value.</summary>
        public bool HandleArg_OptNoVal(string strOpt, IEnumerable<string> astrVal)
        {
            if (astrVal.Any()) {
                ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, MakeArg(strOpt, astrVal).Trim()));
                return false;
            }
            return true;
        }

        /// <summary>The drive letter alone, as E or E:.</summary>
        public bool HandleArg_DriveLetterOnly(string strOpt, IEnumerable<string> astrVal)
        {
            if (astrVal.Count() == 1 && Regex.IsMatch(astrVal.First(), "^[A-Za-z]:?$")) {
                m_strDriveLetter = astrVal.First().Substring(0, 1).ToUpperInvariant();
                return true;
            }
            ArgErrMsgs.Add(string.Format(MessageResources.LTFS60240E, MakeArg(strOpt, astrVal).Trim()));
            return false;
        }

        /// <summary>No argument at all.</summary>
        public bool HandleArg_NoArg(string strOpt, IEnumerable<string> astrVal)
        {
            return HandleArg_OptNoVal(strOpt, astrVal);
        }

        /// <summary>Parses the arguments and runs the command.</summary>
        /// <returns>exit code; nonzero on a mistaken argument or a failed command.</returns>
        public int Run(string[] args)
        {
            SetupArgParser();
            bool flgSuccess = ArgParser.Parse(args, ArgErrMsgs);
            if (ArgParser.IsHelpRequested && flgSuccess) {
                PrintHelp();
                return 0;
            }
            if (flgSuccess && IsDriveLetterRequired && m_strDriveLetter == "") {
                ArgErrMsgs.Add(MessageResources.LTFS60237E);
                flgSuccess = false;
            }
            if (!flgSuccess) {
                ArgErrMsgs.ForEach(Console.Error.WriteLine);
                PrintHelp();
                m_roLastException = new CCmdSyntaxException(ArgErrMsgs.First());
                return LastError;
            }

            int nRet = Initialize();
            if (nRet == 0) {
                nRet = ExecuteCmd();
            }
            Exception roExc = m_roLastException;
            Terminate();
            if (nRet != 0 && roExc != null) {
                Console.Error.WriteLine(roExc.Message);
            }
            return nRet;
        }

        private void PrintHelp()
        {
            foreach (string strLine in HelpText) {
                Console.WriteLine(strLine);
            }
        }
    }
}

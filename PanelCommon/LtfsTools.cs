/*
 * Runs external tape format and check tools as child processes and reports success as a bool, with
 * a text message through a ref parameter. The tool paths come from RegistryAccess. Each Kick
 * method prefixes the caller's options with a log-level option from GetLogLevelOption, waits for
 * the tool to end, and treats exit code 0 as success. The format variant and the list-getting
 * check variant redirect standard output, and event handlers filter its lines into instance
 * fields. These fields are reset at the start of each call and copied into the caller's list only
 * after a zero exit.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace PanelCommon
{
    public class LtfsTools
    {
        /// <summary>
        /// Lines kept by EventHandler_OutputDataReceived_FormatMedia. It is recreated on each
        /// KickFormatExe call and read only after the process has exited.
        /// </summary>
        private ArrayList FormatList;

        #region exitcode
        /// <summary>
        /// Exit codes that KickCheckExeGetList maps to their own resource messages. Any other
        /// nonzero code gets the generic check error text with the number filled in.
        /// </summary>
        private const Int32 UNCORRECTED = 0x4;
        private const Int32 OPERATIONAL_ERROR = 0x8;
        #endregion

        /// <summary>
        /// Runs the format tool and appends the filtered output lines to list. The list is only
        /// added to, never cleared, and stays untouched whenever the method returns false. message
        /// is written only on failure, after which it is also logged.
        /// </summary>
        public bool KickFormatExe(string option,
                                  ref ArrayList list,
                                  ref string message,
                                  string drive_letter)
        {
            var proc = new Process();

            try
            {
                string path = RegistryAccess.GetFormatExe();
                // An empty path ends the call here, before any process is set up or any output
                // list is created.
                if (path == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickFormatExe_1,
                                            path);
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED,
                                   message);
                    return false;
                }

                // A fresh list per call keeps lines from an earlier run from carrying over.
                // Redirecting standard output requires UseShellExecute to be false.
                FormatList = new ArrayList();
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.FileName = path;
                // The prefix is either empty or ends with a space, so "--trace " + option keeps
                // the two as separate arguments.
                proc.StartInfo.Arguments = GetLogLevelOption() + option;

                LogReport.Send(LogReport.D_CALL_LTFS_MGMTTOOL,
                               string.Format(Properties.Resources.LtfsTools_Kick,
                                             path,
                                             proc.StartInfo.Arguments));
                // The handler is attached before Start and BeginOutputReadLine so that no output
                // line arrives unhandled.
                proc.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_FormatMedia);
                if (proc.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED,
                                   message);
                    return false;
                }

                LogReport.Send(LogReport.I_CALL_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());

                // Starts asynchronous line reading. Each line raises OutputDataReceived on a pool
                // thread, and a final event with null Data marks the end of the stream.
                proc.BeginOutputReadLine();

                // The parameterless WaitForExit also waits until redirected asynchronous output
                // has been fully read, so FormatList is complete once it returns. There is no
                // timeout.
                proc.WaitForExit();

                LogReport.Send(LogReport.I_END_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());


                // Any nonzero exit is a failure: the lines gathered so far are dropped and list
                // stays as it was.
                int exit = proc.ExitCode;
                if (exit != 0)
                {
                    message = string.Format(Properties.Resources.LtfsTools_FormatError,
                                            exit.ToString());
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED,
                                   message);
                    return false;
                }

                foreach (string buf in FormatList)
                {
                    list.Add(buf);
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED,
                               message);
                return false;
            }
            finally
            {
                // Runs on every return path, including the early ones, and releases the process
                // handle.
                proc.Close();
            }
            return true;
        }

        /// <summary>
        /// Keeps only lines that contain "15013", without their first 11 characters, so a
        /// 20-character matching line adds its last 9 characters. The null Data that ends the
        /// stream is skipped.
        /// </summary>
        private void EventHandler_OutputDataReceived_FormatMedia(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }
            if (s.Data.Contains("15013"))
            {
                FormatList.Add(s.Data.Substring(11));
            }
        }

        /// <summary>
        /// Runs the check tool without reading its output, with the window hidden. Success only
        /// means the tool started and exited with code 0.
        /// </summary>
        public bool KickCheckExe(string option,
                                 ref string message,
                                 string drive_letter)
        {
            var proc = new Process();

            try
            {
                string path = RegistryAccess.GetCheckExe();
                if (path == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1,
                                            path);
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED2,
                                   message);
                    return false;
                }

                proc.StartInfo.FileName = path;
                proc.StartInfo.Arguments = GetLogLevelOption() + option;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LogReport.Send(LogReport.D_CALL_LTFS_MGMTTOOL,
                               string.Format(Properties.Resources.LtfsTools_Kick,
                                             path,
                                             proc.StartInfo.Arguments));

                if (proc.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED2,
                                   message);
                    return false;
                }

                LogReport.Send(LogReport.I_CALL_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());

                // Blocks the calling thread until the tool ends, with no timeout.
                proc.WaitForExit();

                LogReport.Send(LogReport.I_END_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());

                int exit = proc.ExitCode;
                if (exit != 0)
                {
                    message = string.Format(Properties.Resources.LtfsTools_CheckError,
                                            exit.ToString());
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED2,
                                   message);
                    return false;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
                LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED2,
                               message);
                return false;
            }
            finally
            {
                proc.Close();
            }
            return true;
        }

        /// <summary>
        /// Selects which output filter KickCheckExeGetList attaches to the check tool.
        /// </summary>
        public enum CHECK_TYPE
        {
            ROLLBACK_LIST,
            CHECK_MEDIA,
        };

        /// <summary>
        /// Lines kept by the two check handlers.
        /// </summary>
        private ArrayList CheckList;
        /// <summary>
        /// Flag used only by the RollbackList handler; it is true while lines are inside the block
        /// being captured.
        /// </summary>
        private bool bRetrieving;

        /// <summary>
        /// Works like KickFormatExe, but runs the check tool and picks the output filter by type.
        /// On exit 0 the kept lines are appended to list and the method returns true. Exit codes 4
        /// and 8 and any other nonzero code each set a different message, and all of them return
        /// false.
        /// </summary>
        public bool KickCheckExeGetList(string option,
                                        ref ArrayList list,
                                        ref string message,
                                        CHECK_TYPE type,
                                        string drive_letter)
        {
            var proc = new Process();

            try
            {
                string path = RegistryAccess.GetCheckExe();
                if (path == "")
                {
                    message = string.Format(Properties.Resources.LtfsTools_KickCheckExe_1,
                                            path);
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED3,
                                   message);
                    return false;
                }

                // Both are reset before the process starts, so no state from a previous run can
                // leak into this one.
                bRetrieving = false;
                CheckList = new ArrayList();
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.FileName = path;
                proc.StartInfo.Arguments = GetLogLevelOption() + option;
                LogReport.Send(LogReport.D_CALL_LTFS_MGMTTOOL,
                               string.Format(Properties.Resources.LtfsTools_Kick,
                                             path,
                                             proc.StartInfo.Arguments));

                // Exactly one handler is attached, and it decides which output lines reach
                // CheckList.
                switch (type)
                {
                    case CHECK_TYPE.ROLLBACK_LIST:
                        proc.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_RollbackList);
                        break;
                    case CHECK_TYPE.CHECK_MEDIA:
                        proc.OutputDataReceived += new DataReceivedEventHandler(EventHandler_OutputDataReceived_CheckMedia);
                        break;
                    default:
                        // An unrecognised type returns false before the process starts, without
                        // setting message or logging anything.
                        return false;
                }

                if (proc.Start() == false)
                {
                    message = Properties.Resources.LtfsTools_NullReturn;
                    LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED3,
                                   message);
                    return false;
                }

                LogReport.Send(LogReport.I_CALL_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());

                // Reading begins after Start and before WaitForExit, as in KickFormatExe, so
                // CheckList is complete once the wait returns.
                proc.BeginOutputReadLine();

                proc.WaitForExit();

                LogReport.Send(LogReport.I_END_LTFS_MGMTTOOL,
                               drive_letter,
                               proc.Id.ToString());

                int exit = proc.ExitCode;
                // Only case 0 returns from inside the switch. Every other case falls through to
                // the shared logging below and returns false.
                switch (exit)
                {
                    case UNCORRECTED:
                        message = Properties.Resources.CheckFail_uncorrected;
                        break;
                    case OPERATIONAL_ERROR:
                        message = Properties.Resources.CheckFail_operational;
                        break;
                    case 0:
                        foreach (string buf in CheckList)
                        {
                            list.Add(buf);
                        }
                        return true;
                    default:
                        message = string.Format(Properties.Resources.LtfsTools_CheckError,
                                                exit.ToString());
                        break;
                }
                LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED2,
                               message);
                return false;
            }
            catch (Exception e)
            {
                message = e.Message;
                LogReport.Send(LogReport.D_LTFS_MGMTTOOL_FAILED3,
                               message);
                return false;
            }
            finally
            {
                proc.Close();
            }
        }

        /// <summary>
        /// Captures the lines between a dashed separator line and the next line that contains
        /// "close:", leaving out both markers. The order of the checks matters. The "close:" test
        /// runs before the add, so that line is dropped, and the separator test runs after it, so
        /// the separator itself is not captured. For the output "head", "-----...", "A", "B",
        /// "close: x", CheckList receives "A" and "B". A later separator line starts capturing
        /// again.
        /// </summary>
        private void EventHandler_OutputDataReceived_RollbackList(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }
            if (s.Data.Contains("close:"))
            {
                bRetrieving = false;
            }
            if (bRetrieving)
            {
                CheckList.Add(s.Data);
            }
            if (s.Data.Contains("---------------------------------------------------------------------------"))
            {
                bRetrieving = true;
            }
        }

        /// <summary>
        /// Keeps whole, untrimmed lines that contain any of five fixed codes and ignores all other
        /// lines.
        /// </summary>
        private void EventHandler_OutputDataReceived_CheckMedia(object sender, DataReceivedEventArgs s)
        {
            if (s.Data == null)
            {
                return;
            }
            if (s.Data.Contains("11223") ||
                s.Data.Contains("16023") ||
                s.Data.Contains("16024") ||
                s.Data.Contains("16025") ||
                s.Data.Contains("16026"))
            {
                CheckList.Add(s.Data);
            }
        }

        /// <summary>
        /// Builds the log-level prefix from the maximum log level in the registry. QUIET gives
        /// "--quiet " and TRACE gives "--trace ". Any other level, or a failed registry read, gives
        /// "", so the caller's options are passed as they are.
        /// </summary>
        private string GetLogLevelOption()
        {
            string log_level_option = "";
            int log_level;
            if (RegistryAccess.GetMaxLogLevel(out log_level))
            {
                switch (log_level)
                {
                    case LogReport.QUIET:
                        log_level_option = "--quiet ";
                        break;
                    case LogReport.TRACE:
                        log_level_option = "--trace ";
                        break;
                    default:
                        break;
                }
            }
            return log_level_option;
        }
    }
}

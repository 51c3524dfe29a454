using System;
using System.IO;

namespace PanelCommon
{
    /// <summary>
    /// Writes reports of the panels as lines to the log file that RegistryAccess.GetLogFileName
    /// names; nothing is written when it names none.
    /// </summary>
    public class LogReport
    {
        /// <summary>
        /// Ids of the registry reports.
        /// </summary>
        public enum MessageId : UInt16
        {
            REG_READ_SUCCESS = 100,
            REG_READ_FAILURE,
            REG_WRITE_FAILURE,
            REG_DELETE_FAILURE,
            REG_OTHERS,
        }

        // Ids of the reports on the management tools: D_ for details, I_ for information.
        public const UInt16 D_CALL_LTFS_MGMTTOOL = 200;
        public const UInt16 D_LTFS_MGMTTOOL_FAILED = 201;
        public const UInt16 D_LTFS_MGMTTOOL_FAILED2 = 202;
        public const UInt16 D_LTFS_MGMTTOOL_FAILED3 = 203;
        public const UInt16 I_CALL_LTFS_MGMTTOOL = 300;
        public const UInt16 I_END_LTFS_MGMTTOOL = 301;

        /// <summary>
        /// Log levels that the management tools are started with: QUIET is the lowest level that
        /// RegistryAccess.GetMaxLogLevel returns, TRACE the most detailed one.
        /// </summary>
        public const int QUIET = 2;
        public const int TRACE = 4;

        /// <summary>
        /// Set while a report is written, so that a failure inside GetLogFileName, which reports
        /// through Send itself, is not written again.
        /// </summary>
        [ThreadStatic]
        private static bool sending;

        public static void Send(UInt16 id, string message)
        {
            if (sending)
            {
                return;
            }
            sending = true;
            try
            {
                string log_file = RegistryAccess.GetLogFileName();
                if (log_file != "")
                {
                    File.AppendAllText(log_file, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, id, message, Environment.NewLine));
                }
            }
            finally
            {
                sending = false;
            }
        }

        /// <summary>
        /// Reports a management tool that was started or ended for a drive.
        /// </summary>
        public static void Send(UInt16 id, string drive_letter, string process_id)
        {
            Send(id, string.Format("drive={0} pid={1}", drive_letter, process_id));
        }
    }
}

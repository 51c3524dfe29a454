using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PanelCommon
{
    /// <summary>
    /// Windows helpers for the panels: per-drive mutex names, local time, and system error text.
    /// </summary>
    public class Misc
    {
        /// <summary>
        /// The {0} slot takes the drive letter in upper case, so "e" and "E" give the same name and
        /// lock the same drive.
        /// </summary>
        private static string panel_mutex_name = "LinearTapeFileSystem_Panels_Exclusive_{0}";
        private static string properties_mutex_name = "LinearTapeFileSystem_Properties_Exclusive_{0}";
        private static string eject_mutex_name = "LinearTapeFileSystem_Eject_Exclusive_{0}";

        /// <summary>
        /// Layout matches the Win32 SYSTEMTIME: eight 16-bit fields in this exact order, which
        /// GetLocalTime fills directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        [DllImport("kernel32.dll")]
        public static extern void GetLocalTime(ref SYSTEMTIME time);

        [DllImport("kernel32.dll")]
        public static extern UInt32 FormatMessage(UInt32 dwFlags, 
                                                  IntPtr lpSource, 
                                                  UInt32 dwMessageId, 
                                                  UInt32 dwLanguageId, 
                                                  StringBuilder lpBuffer, 
                                                  Int32 nSize, 
                                                  IntPtr Arguments);
        private const UInt32	FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        private const UInt32	FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;

        /// <summary>
        /// Looks up the system text for a Windows error code in the default language. Longer texts
        /// are cut to the 255-character buffer. An unknown code leaves the buffer empty, so the
        /// result is "". Insert placeholders such as %1 stay as they are. The text usually ends
        /// with a line break.
        /// </summary>
        public static string GetErrorMessage(UInt32 errCode)
        {
            StringBuilder buf = new StringBuilder(255);
            FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, 
                          IntPtr.Zero, 
                          errCode, 
                          0, 
                          buf, 
                          buf.Capacity, 
                          IntPtr.Zero);

            return buf.ToString();
        }

        /// <summary>
        /// Get panel mutex name including driver letter.
        /// </summary>
        /// <param name="drive_letter">driver_letter character</param>
        /// <returns>panel mutex name</returns>
        public static string GetPanelMutexName(string drive_letter)
        {
            return string.Format(panel_mutex_name, drive_letter.ToUpperInvariant());
        }

        /// <summary>
        /// Get properties mutex name including driver letter.
        /// </summary>
        /// <param name="drive_letter">driver_letter character</param>
        /// <returns>properties mutex name</returns>
        public static string GetPropertiesMutexName(string drive_letter)
        {
            return string.Format(properties_mutex_name, drive_letter.ToUpperInvariant());
        }

        /// <summary>
        /// Get mutex name for eject operation including driver letter.
        /// </summary>
        /// <param name="drive_letter">driver_letter character</param>
        /// <returns>eject mutex name</returns>
        public static string GetEjectMutexName(string drive_letter)
        {
            return string.Format(eject_mutex_name, drive_letter.ToUpperInvariant());
        }
    }
}

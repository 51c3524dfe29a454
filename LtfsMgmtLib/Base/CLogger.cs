using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace LtfsMgmtLib.Base
{
  /// <summary>
  /// Logger of one component. The registry key and value that the component names hold its log
  /// level; messages at or above that level are appended to the file that the LogFileName value of
  /// the same key names. Without a file name nothing is written.
  /// </summary>
  public abstract class CLogger : ILogger
  {
    private static readonly object sm_roFileLock = new object();
    private readonly EMessageLevel m_eDefaultLevel;

    /// <summary>Initializes the logger with the INFO level as its default.</summary>
    public CLogger() : this(EMessageLevel.INFO)
    {
    }

    /// <summary>Initializes the logger with the specified default level.</summary>
    /// <param name="eLogLevel">level used when the registry names none.</param>
    public CLogger(EMessageLevel eLogLevel)
    {
      m_eDefaultLevel = eLogLevel;
    }

    /// <summary>Names the registry key and value holding the log level of the component.</summary>
    public abstract bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName);

    public void Trace_EnterFunction(string strFormat = "", params object[] aoArgs)
    {
      Write(EMessageLevel.TRACE, "Enter " + CallerName() + " " + Format(strFormat, aoArgs));
    }

    public void Trace_ExitFunction(string strFormat = "", params object[] aoArgs)
    {
      Write(EMessageLevel.TRACE, "Exit " + CallerName() + " " + Format(strFormat, aoArgs));
    }

    public void Trace_Debug(string strFormat, params object[] aoArgs)
    {
      Write(EMessageLevel.DEBUG, Format(strFormat, aoArgs));
    }

    public void LogMessage(string strFormat, params object[] aoArgs)
    {
      string strMsg = Format(strFormat, aoArgs);
      var roMatch = System.Text.RegularExpressions.Regex.Match(strMsg, @"^\s*[A-Z_]+\d+(?<suffix>[IWE])");
      EMessageLevel eLevel = EMessageLevel.INFO;
      if (roMatch.Success) {
        eLevel = roMatch.Groups["suffix"].Value == "E" ? EMessageLevel.ERROR
               : roMatch.Groups["suffix"].Value == "W" ? EMessageLevel.WARNING : EMessageLevel.INFO;
      }
      Write(eLevel, strMsg);
    }

    /// <summary>Writes one line at the specified level, if the configured level lets it through.</summary>
    private void Write(EMessageLevel eLevel, string strMsg)
    {
      string strKey, strValue;
      if (!GetComponentUniqueRegistryName(out strKey, out strValue)) {
        return;
      }
      EMessageLevel eConfigured = m_eDefaultLevel;
      object roLevel = Registry.GetValue(strKey, strValue, null);
      if (null != roLevel) {
        Enum.TryParse(roLevel.ToString(), true, out eConfigured);
      }
      string strFile = Registry.GetValue(strKey, "LogFileName", null) as string;
      if (eLevel < eConfigured || string.IsNullOrEmpty(strFile)) {
        return;
      }
      lock (sm_roFileLock) {
        File.AppendAllText(strFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}",
          DateTime.Now, Process.GetCurrentProcess().Id, eLevel, strMsg, Environment.NewLine));
      }
    }

    private static string Format(string strFormat, object[] aoArgs)
    {
      return (null == aoArgs || 0 == aoArgs.Length) ? strFormat : string.Format(strFormat, aoArgs);
    }

    private static string CallerName()
    {
      var roMethod = new StackFrame(2).GetMethod();
      return null == roMethod ? "" : roMethod.DeclaringType.Name + "." + roMethod.Name;
    }
  }
}

using System;
using System.Diagnostics;

namespace LtfsMgmtLib.Base
{
  /// <summary>Shared handling of exceptions.</summary>
  public static class CBase
  {
    /// <summary>Logs the exception with the method that handled it.</summary>
    /// <param name="roLogger">logger; nothing is logged when null.</param>
    /// <param name="roExc">instance of exception.</param>
    /// <param name="nSkipStackFrame">frames to skip above the caller to name the handling method.</param>
    public static void HandleException(ILogger roLogger, Exception roExc, int nSkipStackFrame)
    {
      if (null == roLogger) {
        return;
      }
      var roMethod = new StackFrame(nSkipStackFrame + 1).GetMethod();
      string strWhere = null == roMethod ? "" : roMethod.DeclaringType.Name + "." + roMethod.Name;
      roLogger.Trace_Debug("{0}: {1}", strWhere, roExc.ToString());
      roLogger.LogMessage("{0}", roExc.Message);
    }
  }
}

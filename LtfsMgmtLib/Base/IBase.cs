using System;

namespace LtfsMgmtLib.Base
{
  /// <summary>Common base of the components: each one handles its own exceptions.</summary>
  public interface IBase
  {
    /// <summary>Handles the specified exception object.</summary>
    /// <param name="roExc">instance of exception.</param>
    /// <param name="nSkipStackFrame">skip frame count.</param>
    void HandleException(Exception roExc, int nSkipStackFrame = 0);
  }

  /// <summary>A component that writes diagnostic log through a logger.</summary>
  public interface ILogging
  {
    /// <summary>Sets or gets diagnostic logging object.</summary>
    ILogger Logger { get; set; }
  }

  /// <summary>Diagnostic logger.</summary>
  public interface ILogger
  {
    /// <summary>Traces the entry of the calling function with its arguments.</summary>
    void Trace_EnterFunction(string strFormat = "", params object[] aoArgs);
    /// <summary>Traces the exit of the calling function with its results.</summary>
    void Trace_ExitFunction(string strFormat = "", params object[] aoArgs);
    /// <summary>Writes a debug message.</summary>
    void Trace_Debug(string strFormat, params object[] aoArgs);
    /// <summary>Writes a message whose level is given by the suffix of its message code (I, W or E).</summary>
    void LogMessage(string strFormat, params object[] aoArgs);
  }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using LtfsMgmtLib;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Exceptions;

namespace LtfsApi10
{
  /// <summary>
  /// LTFS Object Class<br/>
  ///
  /// Provides methods and properties to utilize the LTFS Management Calls Functions.
  ///
  /// Exceptions<br/>
  /// The exceptions thrown inside this class are caught and not propagated to the caller.<br/>
  /// If an exception happened, the method returns with non-zero exit code.
  /// The exit code is determined by the occurred exception.
  /// If the exception is LTFSXXXXX, the exit code is calculated with XXXXX.
  /// Otherwise, the exit code is 1.
  /// </summary>
  [Guid("D22F1577-4EDC-4349-AC11-0D0C45D5A822")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("LtfsApi10.LtfsObject")]
  public class CLtfsObject : ILtfsObject, IBase, ILogging
  {
    /// <summary>Event subscribers can subscribe for progress event propagated from LTFS Management Services</summary>
    public event DProgressEventHandler ProgressEventListner;

    /// <summary>
    /// Gets the last error occurred in the instance.<br/>
    /// The value is last 5-digit number (LTFSxxxxx) which appeared in the message
    /// that thrown from the occurred exception.
    /// </summary>
    /// <value>Last error code. 0 means no error.</value>
    public int LastError
    {
      get {
        if (null != m_roLastException) {
          return GetLtfsMsgCode(m_roLastException);
        }
        return 0;
      }
    }

    /// <summary>Gets contained drive-info instances as an array.</summary>
    /// <remarks>Array will be null if exception happened. Check <see cref="CLtfsObject.LastError"/> for the detail.</remarks>
    public object[] Drives
    {
      get {
        object[] aoRet = null;
        try {
          IList<CLtfsDeviceInfo> roDevList = GetDeviceList();
          aoRet = new object[roDevList.Count];
          for (int i=0; i<roDevList.Count; i++) {
            aoRet[i] = new CLtfsDrive(this, roDevList[i]);
          }
        }
        catch (Exception roExc) {
          HandleException(roExc);
          aoRet = null;
        }
        return aoRet;
      }
    }

    /// <summary>Gets currently cached rollback points</summary>
    /// <remarks>
    /// Rollback points on the tape are retrieved when <see cref="CLtfsObject.PrepareRollback"/> successfully done.
    /// Array will be null if exception happened. Check <see cref="CLtfsObject.LastError"/> for the detail.
    /// </remarks>
    public object[] RollbackPoints
    {
      get {
        object[] aoRet = null;
        try {
          aoRet = new object[m_roRollbackPointList.Count];
          for (int i=0; i<m_roRollbackPointList.Count; i++) {
            aoRet[i] = m_roRollbackPointList[i];
          }
        }
        catch (Exception roExc) {
          HandleException(roExc);
          aoRet = null;
        }
        return aoRet;
      }
    }

    /// <summary>Gets returned value instance of last operation.</summary>
    /// <remarks>Check <see cref="CLtfsObject.LastError"/> for the detail.</remarks>
    public ILtfsOperationResult OperationResult
    {
      get {
        return m_roOperationResult;
      }
    }

    /// <summary>Sets or gets diagnostic logging object.</summary>
    /// <remarks>Diagnostic logging is disabled if set <c>NULL</c>.</remarks>
    /// <value>
    /// If no instance is assigned, default object (<see cref="CLtfsObjectLogger"/>) is implicitly created and returned in the getter.
    /// </value>
    public virtual ILogger Logger {
      get {
        if (null == m_roLogger) {
          m_roLogger = new CLtfsObjectLogger();
        }
        return m_roLogger;
      }
      set {
        m_roLogger = value;
      }
    }

    /// <summary>Gets contained drive-info instances for Linear File System as an array.</summary>
    /// <remarks>Array will be null if exception happened. Check <see cref="CLtfsObject.LastError"/> for the detail.</remarks>
    public object[] LeDevList
    {
      get {
        object[] aoRet = null;
        try {
          IList<CLtfsDeviceInfo> roDevList = GetDeviceList();
          aoRet = new object[roDevList.Count];
          for (int i=0; i<roDevList.Count; i++) {
            aoRet[i] = new CLtfsDrive(this, roDevList[i]);
          }
        }
        catch (Exception roExc) {
          HandleException(roExc);
          aoRet = null;
        }
        return aoRet;
      }
    }

    /// <summary>LTFS internal methods</summary>
    internal enum EMethodCode
    {
      /// <summary>Invalid value</summary>
      None = 0,
      /// <summary><see cref="CLtfsObject.Initialize"/></summary>
      Initialize,
      /// <summary><see cref="CLtfsObject.Assign"/></summary>
      Assign,
      /// <summary><see cref="CLtfsObject.CancelRollback"/></summary>
      CancelRollback,
      /// <summary><see cref="CLtfsObject.Check"/></summary>
      Check,
      /// <summary><see cref="CLtfsObject.Eject"/></summary>
      Eject,
      /// <summary><see cref="CLtfsObject.Format"/></summary>
      Format,
      /// <summary><see cref="CLtfsObject.Unformat"/></summary>
      Unformat,
      /// <summary><see cref="CLtfsObject.Load"/></summary>
      Load,
      /// <summary><see cref="CLtfsObject.PrepareRollback"/></summary>
      PrepareRollback,
      /// <summary><see cref="CLtfsObject.PerformRollback"/></summary>
      PerformRollback,
      /// <summary><see cref="CLtfsObject.Unassign"/></summary>
      Unassign,
      /// <summary><see cref="CLtfsObject.Terminate"/></summary>
      Terminate,
      /// <summary>Listing drives for Linear File System</summary>
      LeDrives,
      /// <summary><see cref="CLtfsObject.LeMount"/></summary>
      LeMount,
      /// <summary><see cref="CLtfsObject.LeUnmount"/></summary>
      LeUnmount,
      /// <summary>This value is reserved for internal purpose to specify the highest value</summary>
      MAX_METHOD_CODE,
    }
    protected CLtfsOperationResult m_roOperationResult = new CLtfsOperationResult();
    protected ILogger m_roLogger;
    private CMgmtRequester m_roRequester;
    protected Exception m_roLastException = null;
    protected List<CLtfsRollbackPoint> m_roRollbackPointList = null;
    protected List<string> m_roRollbackPendingDrives = new List<string>();
    protected bool m_isLeMode = CMisc.IsLeMode();

    // Default values for registry values
    protected static Dictionary<string, object> sm_roDefRegValMap = new Dictionary<string, object>()
    {
      {LtfsMgmtLib.Properties.InternalResources.REGVAL_RequesterReceiveTimeout, new TimeSpan(20,0,0,0) },
    };

    /// <summary>Gets available methods by the specified states.</summary>
    /// <param name="eState">given drive state</param>
    /// <returns>
    /// Array of method names available for given state.<br/>
    /// It does not say that other than those returned value are prohibited to call.<br/>
    /// i.e. Most of meothods are available at <c>ONLINE</c> state.
    /// </returns>
    internal static IList<EMethodCode> GetAvailableMethods(EDriveState eState)
    {
      switch (eState) {
        case EDriveState.NO_MEDIUM:
        case EDriveState.INITIALIZED:
          return new List<EMethodCode> { EMethodCode.Assign, EMethodCode.Unassign };
        case EDriveState.TAPE_LOADED:
          return new List<EMethodCode> { EMethodCode.Assign, EMethodCode.Load, EMethodCode.Unassign };
        case EDriveState.NOT_FORMATTED:
          return new List<EMethodCode> { EMethodCode.Eject };
        case EDriveState.ONLINE:
        case EDriveState.READ_ONLY:
          return new List<EMethodCode> { EMethodCode.Check, EMethodCode.Eject, EMethodCode.Format, EMethodCode.Unformat, EMethodCode.PrepareRollback };
        case EDriveState.FORMAT_IN_PROGRESS:
        case EDriveState.CHECK_IN_PROGRESS:
          return new List<EMethodCode> { EMethodCode.Eject };
        case EDriveState.LOAD_IN_PROGRESS:
          return new List<EMethodCode> { EMethodCode.Eject, EMethodCode.Format, EMethodCode.Unformat };
        default:
          return new List<EMethodCode>();
      }
    }

    /// <summary>Judges if specified method is available at specified state. If not, throws exception.</summary>
    /// <param name="eMethod">method name</param>
    /// <param name="roDevInf">drive info instance</param>
    /// <param name="flgThrowIfNotAvailable">
    /// If <c>TRUE</c> and the method is not available at the drive state of <c>DeviceInfo</c>,
    /// throws exception. Otherwise, simply returns <c>FALSE</c>.
    /// </param>
    /// <returns><c>TRUE</c> if available, otherwise <c>FALSE</c>. If the method <c>flgThrowIfNotAvailable</c> argument is <c>TRUE</c> and the method is not available, never returns.</returns>
    /// <exception cref="CInvalidMediumStatusException">Thrown if not available.</exception>
    internal bool IsMethodAvailable(EMethodCode eMethod, CLtfsDeviceInfo roDevInf, bool flgThrowIfNotAvailable=true)
    {
      Logger.Trace_EnterFunction("method={0},DL={1},flg={2}", eMethod.ToString(), roDevInf.DriveLetter, flgThrowIfNotAvailable);
      bool flgRet = false;

      bool flgRollbackPending = m_roRollbackPendingDrives.Contains(roDevInf.DriveLetter);
      Logger.Trace_Debug("rollback_pending={0}", flgRollbackPending);

      switch (eMethod)
      {
        // LE methods are always available
        case EMethodCode.LeDrives:
        case EMethodCode.LeMount:
        case EMethodCode.LeUnmount:
          flgRet = true;
          break;

        // Some methods are always available
        case EMethodCode.Initialize:
        case EMethodCode.Terminate:
          flgRet = true;
          break;

        // Handling rollback pending drives
        case EMethodCode.CancelRollback:
        case EMethodCode.PerformRollback:
          flgRet = flgRollbackPending;
          break;

        // Other methods
        default:
          IList<EMethodCode> aValidMethods = GetAvailableMethods(roDevInf.DriveState);
          flgRet = !flgRollbackPending && aValidMethods.Contains(eMethod);
          break;
      }

      if (flgThrowIfNotAvailable && !flgRet) {
        throw CInvalidMediumStatusException.Create(roDevInf, eMethod.ToString(), 1);
      }

      Logger.Trace_ExitFunction("isAvailable={0}", flgRet);
      return flgRet;
    }

    /// <summary>Handles the specified exception object.</summary>
    /// <remarks>
    /// Records the exception as the last exception and internally calls
    /// <see cref="CBase.HandleException(ILogger, Exception, int)"/> after adjusting skip stackframe.
    /// This method is intended to wrap <c>CBase.HandleException()</c> function for specifying custom diagnosis logging object.<br/>
    /// </remarks>
    /// <param name="roExc">instance of exception.</param>
    /// <param name="nSkipStackFrame">skip frame count.</param>
    public virtual void HandleException(Exception roExc, int nSkipStackFrame=0)
    {
      m_roLastException = roExc;
      CBase.HandleException(Logger, roExc, nSkipStackFrame+1);
      return;
    }

    /// <summary>Extracts message code from message string, returning its message code number, its prefix and suffix.</summary>
    /// <remarks><see cref="CLtfsObject.GetLtfsMsgCode(string,out string)"/> for the exit code in the case of LTFS message.</remarks>
    /// <param name="strMsg">Message string. Intended to pass <see cref="Exception.Message"/> value</param>
    /// <param name="strPrefix">Perfix of message code. If matching is failed, set to <c>Empty</c>. If no message code is found, returns <c>Empty</c></param>
    /// <param name="strSuffix">Suffix of message code. If matching is failed, set to <c>Empty</c>. If no message code is found, returns <c>Empty</c></param>
    /// <returns>Message number. If no matching found, returns -1.</returns>
    internal static int ParseMsgCode(string strMsg, out string strPrefix, out string strSuffix)
    {
      strPrefix = "";
      strSuffix = "";
      Regex roReMsg = new Regex("^\\s*(?<prefix>[A-Z_]+)(?<num>\\d{1,10})(?<suffix>[A-Z])", RegexOptions.IgnoreCase);
      int nRet;
      Match roMatch = roReMsg.Match(strMsg);
      if (roMatch.Success)
      {
        GroupCollection roGroups = roMatch.Groups;
        nRet = Convert.ToInt32(roGroups["num"].Value, 10);
        strPrefix = roGroups["prefix"].Value;
        strSuffix = roGroups["suffix"].Value;
      }
      else
      {
        nRet=-1;
        strPrefix = "";
        strSuffix = "";
      }
      return nRet;
    }

    /// <summary>Gets defined LTFS message code from the specified message</summary>
    /// <remarks>If the message has no LTFS message code, the code of LTFS60241E is returned.</remarks>
    /// <param name="strMsg">Message string.</param>
    /// <param name="strSuffix">Suffix character.</param>
    /// <returns>Message code.</returns>
    internal static int GetLtfsMsgCode(string strMsg, out string strSuffix)
    {
      string strPrefix;
      int nRet = ParseMsgCode(strMsg, out strPrefix, out strSuffix);
      if (!strPrefix.Equals("LTFS", StringComparison.CurrentCultureIgnoreCase)) {
        nRet = ParseMsgCode(LtfsMgmtRes.Properties.MessageResources.LTFS60241E, out strPrefix, out strSuffix);
      }
      return nRet;
    }

    /// <summary>Gets defined LTFS message code from the specified message</summary>
    /// <param name="strMsg">Message string.</param>
    /// <returns>Message code.</returns>
    internal static int GetLtfsMsgCode(string strMsg)
    {
      string strSuffix;
      return GetLtfsMsgCode(strMsg, out strSuffix);
    }

    /// <summary>Gets defined LTFS message code from the Exception object</summary>
    /// <param name="roExc">Exception object, will be retrieved the code from <see cref="Exception.Message"/> attribute in the instance.</param>
    /// <returns>Message code.</returns>
    internal static int GetLtfsMsgCode(Exception roExc)
    {
      return GetLtfsMsgCode(roExc.Message);
    }

    /// <summary>Gets exit code from exception object.</summary>
    /// <remarks>
    /// If <c>exc</c> argument has <c>LTFSxxxxx</c> message code pattern, returns the <c>xxxxx</c>
    /// as a positive integer (0 indicates the successful, which is defined as <c>SUCCESS</c>.)<br/>
    /// Otherwise, returns 1.<br/>
    /// </remarks>
    /// <param name="roExc">Occurred exception.</param>
    /// <returns>Exit code (0 or positive number.<c>SUCCESS</c> is defined as 0.)</returns>
    internal static int GetLtfsExitCode(Exception roExc)
    {
      int nRet = GetLtfsMsgCode(roExc);
      if (0 > nRet) {
        return 1; // Generic/unknown error code
      }
      return nRet;
    }

    #region LTFS Internal Methods

    /// <summary>Sends specifeid request to LtfsMgmtService and returns its received request instance.</summary>
    /// <remarks>
    /// Progress of the request is notified to <see cref="CLtfsObject.ProgressEventListner"/> subscribers.
    /// </remarks>
    /// <param name="roReqToSend">Request instance to send to <c>LtfsMgmtService</c></param>
    /// <returns>Request instance received from <c>LtfsMgmtService</c></returns>
    internal CMgmtRequest SendMgmtRequest(CMgmtRequest roReqToSend)
    {
      Logger.Trace_EnterFunction("req={0}", roReqToSend);
      CMgmtRequest roRet = null;

      CMgmtAsyncResult roMgmtAsyncResult = (CMgmtAsyncResult)m_roRequester.PostRequest(roReqToSend);
      CMgmtRequest.EProgress eProgress;
      do {
        try {
          TimeSpan toTimeout = (TimeSpan)CMisc.GetRegistryValues(sm_roDefRegValMap, LtfsMgmtLib.Properties.InternalResources.REGKEY_LTFS_Management)[LtfsMgmtLib.Properties.InternalResources.REGVAL_RequesterReceiveTimeout];
          Logger.Trace_Debug("Waiting for AsyncResult, timeout={0}", toTimeout.ToString());
          bool isTimeout = !roMgmtAsyncResult.AsyncWaitHandle.WaitOne(toTimeout);
          Logger.Trace_Debug("Received AsyncResult");
          if (isTimeout) {
            throw new CMgmtException(LtfsMgmtRes.Properties.MessageResources.LTFS60227E);
          }

          roMgmtAsyncResult.RequestState.RequestResult.ThrowIfError();
          eProgress = roMgmtAsyncResult.RequestState.RequestResult.Progress;
          Logger.Trace_Debug("progress={0}", eProgress.ToString());

          if (null != ProgressEventListner) {
            ProgressEventListner(this, new CProgressEventArgs(roMgmtAsyncResult.RequestState.RequestResult));
          }
        }
        finally {
          bool isProcessed = roMgmtAsyncResult.SetProcessed();
          Logger.Trace_Debug("Returned from SetProcessed() rc={0}", isProcessed);
        }
      } while (CMgmtRequest.EProgress.DONE != eProgress); // wait receiving complete status with progress=DONE

      roRet = roMgmtAsyncResult.RequestState.RequestResult;
      Logger.Trace_ExitFunction("reqResut={0}", null==roRet ? "null" : roRet.ToString());
      return roRet;
    }

    /// <summary>Gets CLtfsDeviceInfo instance list via CGetDeviceListRequest.</summary>
    /// <returns>List of CLtfsDeviceInfo instances got from <c>LtfsMgmtService</c></returns>
    internal IList<CLtfsDeviceInfo> GetDeviceList()
    {
      Logger.Trace_EnterFunction();
      CMgmtRequest roReq;
      IList<CLtfsDeviceInfo> roRet;
      if (m_isLeMode) {
        roReq = new CLeGetDeviceListRequest();
        roRet = ((CLeGetDeviceListRequest)SendMgmtRequest(roReq)).DeviceList;
      }
      else {
        roReq = new CGetDeviceListRequest();
        roRet = ((CGetDeviceListRequest)SendMgmtRequest(roReq)).DeviceList;
      }
      Logger.Trace_ExitFunction();
      return roRet;
    }

    /// <summary>Gets the <c>CLtfsDeviceInfo</c> in the <c>DevList</c> by specified drive letter.</summary>
    /// <param name="strDriveLetter">Drive letter string.</param>
    /// <param name="flgThrowIfNotFound">
    /// If <c>TRUE</c> and the instance could not found, throw exception;
    /// otherwise (<c>FALSE</c>), returns <c>NULL</c> in such case.
    /// </param>
    /// <returns>Found <c>CLtfsDeviceInfo</c> instance, or <c>NULL</c> if no instance found</returns>
    /// <exception cref="CConfigurationException">Thrown if no entry found. Check by <see cref="CLtfsObject.GetLtfsMsgCode(string)"/></exception>
    internal CLtfsDeviceInfo GetDeviceInfoByDriveLetter(string strDriveLetter, bool flgThrowIfNotFound=true)
    {
      Logger.Trace_EnterFunction("DL={0},flg={1}", strDriveLetter, flgThrowIfNotFound);
      IList<CLtfsDeviceInfo> roDevList = GetDeviceList();
      CLtfsDeviceInfo roRet = null;
      foreach (CLtfsDeviceInfo roDevInf in roDevList) {
        if (roDevInf.DriveLetter.Equals(strDriveLetter)) {
          roRet = roDevInf;
          break;
        }
      }

      if (null==roRet) {
        Logger.Trace_Debug("devinf not found");
        if (flgThrowIfNotFound) {
          throw new CConfigurationException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60232E, strDriveLetter));
        }
      }
      Logger.Trace_ExitFunction();
      return roRet;
    }

    /// <summary>Gets the <c>CLtfsDeviceInfo</c> in the <c>DevList</c> by specified drive address.</summary>
    /// <param name="strDriveAddress">Drive address string.</param>
    /// <param name="flgThrowIfNotFound">
    /// If <c>TRUE</c> and the instance could not found, throw exception;
    /// otherwise (<c>FALSE</c>), returns <c>NULL</c> in such case.
    /// </param>
    /// <returns>Found <c>CLtfsDeviceInfo</c> instance, or <c>NULL</c> if no instance found</returns>
    /// <exception cref="CConfigurationException">Thrown if no entry found. Check by <see cref="CLtfsObject.GetLtfsMsgCode(string)"/></exception>
    internal CLtfsDeviceInfo GetDeviceInfoByDriveAddress(string strDriveAddress, bool flgThrowIfNotFound=true)
    {
      Logger.Trace_EnterFunction("DA={0},flg={1}", strDriveAddress, flgThrowIfNotFound);
      IList<CLtfsDeviceInfo> roDevList = GetDeviceList();
      CLtfsDeviceInfo roRet = null;
      foreach (CLtfsDeviceInfo roDevInf in roDevList) {
        if (roDevInf.DottedScsiNotation.Equals(strDriveAddress)) {
          roRet = roDevInf;
          break;
        }
      }

      if (null==roRet) {
        Logger.Trace_Debug("devinf not found");
        if (flgThrowIfNotFound) {
          throw new CConfigurationException(
            m_isLeMode ? string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60242E, strDriveAddress)
                       : string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60239E, strDriveAddress));
        }
      }
      Logger.Trace_ExitFunction();
      return roRet;
    }

    #endregion LTFS Internal Methods

    #region LTFS Exported Methods

    /// <summary>
    /// Assigns drive letter for specified drive address.
    /// </summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <param name="strDriveAddress">Device address with SCSI-style dotted notation.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Assign(string strDriveLetter, string strDriveAddress)
    {
      Logger.Trace_EnterFunction("DL={0},DA={1}", strDriveLetter, strDriveAddress);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveAddress(strDriveAddress);
        IsMethodAvailable(EMethodCode.Assign, roDevInf);

        roDevInf.DriveLetter = strDriveLetter;
        CMgmtRequest roReq = new CConfigureRequest(new CLtfsDeviceInfo[] { roDevInf });
        SendMgmtRequest(roReq);
        m_roOperationResult.Set(EMethodCode.Assign, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Cancels rollback pending status specified by drive letter.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int CancelRollback(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;
      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.CancelRollback, roDevInf);
        CCancelRollbackRequest roReq = new CCancelRollbackRequest();
        roReq.DriveLetter = strDriveLetter;
        SendMgmtRequest(roReq);
        m_roRollbackPendingDrives.Remove(strDriveLetter);
        m_roOperationResult.Set(EMethodCode.CancelRollback, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }
      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Checks device whether blank tape is loaded or any-format tape loaded on the device.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Check(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        // Check configuration and state and throws if invalid.
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Check, roDevInf);

        CCheckRequest roReq = new CCheckRequest();
        roReq.DriveLetter = strDriveLetter;
        CCheckRequest roReqRecvd = (CCheckRequest)SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.Check, roReqRecvd.CheckStatus.ToString(), roReqRecvd.ResultList, roReqRecvd.CheckTimeStamp);
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Ejects the tape from the device.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Eject(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Eject, roDevInf);

        CEjectRequest roReq = new CEjectRequest();
        roReq.DriveLetter = strDriveLetter;
        SendMgmtRequest(roReq);
        m_roOperationResult.Set(EMethodCode.Eject, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Formats the tape with specified options.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <param name="roOpt">Format option instance. Must not be NULL.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Format(string strDriveLetter, object roOpt)
    {
      Logger.Trace_EnterFunction("DL={0},opt={1}", strDriveLetter, roOpt.ToString());
      int nRet = 0;

      try {
        ILtfsFormatOption roPubOpt = (ILtfsFormatOption)roOpt;

        // Check configuration and state and throws if invalid.
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Format, roDevInf);

        CFormatOptions roOptions = CLtfsFormatOption.ToInternalOption(roPubOpt);
        if (!roOptions.IsValid) {
          throw CCmdSyntaxException.Create(1);
        }

        CFormatRequest roReq = new CFormatRequest();
        roReq.DriveLetter = strDriveLetter;
        roReq.FormatOptions = roOptions;
        CFormatRequest roReqRecvd = (CFormatRequest)SendMgmtRequest(roReq);

        // overwrite result
        m_roOperationResult.Set(EMethodCode.Format, "", roReqRecvd.ResultList, null);
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Unformats the tape with specified options.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <param name="roOpt">Unformat option instance. Must not be NULL.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.<br/>
    /// </returns>
    public int Unformat(string strDriveLetter, object roOpt)
    {
      Logger.Trace_EnterFunction("DL={0},opt={1}", strDriveLetter, roOpt.ToString());
      int nRet = 0;

      try {
        ILtfsUnformatOption roPubOpt = (ILtfsUnformatOption)roOpt;

        // Check configuration and state and throws if invalid.
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Unformat, roDevInf);

        CUnformatOptions roOptions = CLtfsUnformatOption.ToInternalOption(roPubOpt);

        CUnformatRequest roReq = new CUnformatRequest();
        roReq.DriveLetter = strDriveLetter;
        roReq.UnformatOptions = roOptions;
        CUnformatRequest roReqRecvd = (CUnformatRequest)SendMgmtRequest(roReq);

        // overwrite result
        m_roOperationResult.Set(EMethodCode.Unformat, "", roReqRecvd.ResultList, null);
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Starts loading of tape cartridge.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Load(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Load, roDevInf);

        CLoadRequest roReq = new CLoadRequest();
        roReq.DriveLetter = strDriveLetter;
        SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.Load, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Performs rollback of specified parameters.</summary>
    /// <remarks>
    /// The generation must be one of the rollback points retrieved by <see cref="CLtfsObject.PrepareRollback"/>.
    /// </remarks>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <param name="nGeneration">
    /// generation number.
    /// </param>
    /// <param name="flgEraseRecentGenerations">
    /// If <c>TRUE</c>, recent generations created before this rollback operation will be erased.
    /// </param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int PerformRollback(string strDriveLetter, int nGeneration, bool flgEraseRecentGenerations)
    {
      Logger.Trace_EnterFunction("DL={0},gen={1},flg={2}", strDriveLetter, nGeneration, flgEraseRecentGenerations);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.PerformRollback, roDevInf);

        if (null==RollbackPoints) {
          throw new CMgmtException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60202E, EMethodCode.PerformRollback.ToString()));
        }
        int nRollbackNo;
        CLtfsRollbackPoint roRollbackPointFound = null;
        for (nRollbackNo=0; nRollbackNo < RollbackPoints.Count(); nRollbackNo++) {
          CLtfsRollbackPoint roRollbackPoint = (CLtfsRollbackPoint)RollbackPoints[nRollbackNo];
          if (roRollbackPoint.Generation == nGeneration) {
            roRollbackPointFound = roRollbackPoint;
            break;
          }
        }

        if (null == roRollbackPointFound) {
          throw new CMgmtException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60202E, EMethodCode.PerformRollback.ToString()));
        }

        CPerformRollbackRequest roReq = new CPerformRollbackRequest();
        roReq.DriveLetter = strDriveLetter;
        roReq.Generation = nGeneration;
        roReq.EraseRecentGenerations = flgEraseRecentGenerations;
        SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.PerformRollback, "");

        string[] astrResult = new string[] { string.Format(LtfsMgmtRes.Properties.StringResources.formComplete_Rollback_Text, roRollbackPointFound.Generation, roRollbackPointFound.DateTime) };
        m_roOperationResult.Set(EMethodCode.PerformRollback, "", astrResult, null);

        m_roRollbackPendingDrives.Remove(strDriveLetter);
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Performs rollback preparation to the device.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int PrepareRollback(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.PrepareRollback, roDevInf);

        CPrepareRollbackRequest roReq = new CPrepareRollbackRequest();
        roReq.DriveLetter = strDriveLetter;
        CPrepareRollbackRequest roReqRecvd = (CPrepareRollbackRequest)SendMgmtRequest(roReq);

        m_roRollbackPendingDrives.Add(strDriveLetter);

        m_roRollbackPointList = new List<CLtfsRollbackPoint>();
        foreach (CRollbackPoint roRollbackPoint in roReqRecvd.RollbackPointList) {
          CLtfsRollbackPoint roLtfsRollbackPoint = new CLtfsRollbackPoint(roRollbackPoint);
          m_roRollbackPointList.Add(roLtfsRollbackPoint);
        }

        m_roOperationResult.Set(EMethodCode.PrepareRollback, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Unassigns drive letter of the device.</summary>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Unassign(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        IsMethodAvailable(EMethodCode.Unassign, roDevInf);

        roDevInf.DriveLetter = "";
        CMgmtRequest roReq = new CConfigureRequest(new CLtfsDeviceInfo[] { roDevInf });
        SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.Unassign, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Initializes the LTFS Object instance</summary>
    /// <remarks>Terminates the previous session, then creates and opens the Management Requester.</remarks>
    internal void Init()
    {
      Terminate();
      // Create server request sender
      m_roRequester = new CMgmtRequester();
      m_roRequester.Open();
    }

    /// <summary>Initializes the LTFS Object instance.</summary>
    /// <remarks>This method should be called before calling any query or command.</remarks>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int Initialize()
    {
      Logger.Trace_EnterFunction();
      int nRet = 0;

      try {
        Init();
        m_roOperationResult.Set(EMethodCode.Initialize, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        m_roRequester = null;
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Terminates the LTFS Object instance.</summary>
    /// <remarks>
    /// The internal Management Requester is disposed.
    /// If the tape is in rollback pending status, it is canceled. <br/>
    /// Note that fatal error will not be propagated.
    /// </remarks>
    /// <returns>
    /// Exit code. Always returns 0.
    /// </returns>
    public int Terminate()
    {
      int nRet = 0;
      Logger.Trace_EnterFunction();

      if (null != m_roRequester) {
        foreach (string strDriveLetter in m_roRollbackPendingDrives.ToArray()) {
          try { CancelRollback(strDriveLetter); } catch (Exception) { } ;
        }

        m_roRequester.Close();
        m_roRequester = null;
      }

      m_roOperationResult.Set(EMethodCode.Terminate, "");

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    #endregion LTFS Exported Methods

    #region LTFS Exported Methods for LE

    /// <summary>Gets CLtfsDeviceInfo instance list for Linear File System.</summary>
    /// <remarks>
    /// LTFS_Object.Initialize must be called before call this method.
    /// </remarks>
    /// <returns>List of CLtfsDeviceInfo instances got from <c>LtfsMgmtService</c></returns>
    internal IList<CLtfsDeviceInfo> GetLeDeviceList()
    {
      Logger.Trace_EnterFunction();
      IList<CLtfsDeviceInfo> roRet = GetDeviceList();
      Logger.Trace_ExitFunction();
      return roRet;
    }

    /// <summary>Mounts file system to specified drive letter with specified optional arguments.</summary>
    /// <remarks>
    /// This method is only for Linear File System mode.<br/>
    /// The drive letter must not be in use and the device must not have a drive letter assigned.
    /// </remarks>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <param name="strDriveAddress">Device address with SCSI-style dotted notation.</param>
    /// <param name="astrArgs">Optional arguments</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// If the exception carries an exit code, that exit code is returned.
    /// Otherwise, exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1).
    /// </returns>
    public int LeMount(string strDriveLetter, string strDriveAddress, string[] astrArgs)
    {
      Logger.Trace_EnterFunction("DL={0},DA={1}", strDriveLetter, strDriveAddress);
      int nRet = 0;

      try {
        // Check configuration and state and throws if invalid.
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveAddress(strDriveAddress);
        if (roDevInf.IsDriveLetterAssigned) {
          throw new CConfigurationException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60244E, strDriveAddress));
        }

        if (Environment.GetLogicalDrives().Contains(string.Format("{0}:\\", strDriveLetter.ToUpperInvariant()))) {
          throw new CConfigurationException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60243E, strDriveLetter));
        }

        roDevInf.DriveLetter = strDriveLetter;
        roDevInf.OptionalArgs = astrArgs;
        CMgmtRequest roReq = new CLeConfigureRequest(new CLtfsDeviceInfo[]{roDevInf});
        SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.LeMount, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);

        // Extract exit code if LE command helper is the caller
        string strDataKey = CMgmtException.GetDataKeyName(CMgmtException.EDataKey.ExitCode);
        if (roExc.Data.Contains(strDataKey)) {
          try {
            nRet = Convert.ToInt32(roExc.Data[strDataKey]);
          }
          catch {
            nRet = GetLtfsExitCode(roExc);
          }
        }
        else {
          nRet = GetLtfsExitCode(roExc);
        }
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Unmounts file system of specified drive letter.</summary>
    /// <remarks>
    /// This method is only for Linear File System mode.
    /// </remarks>
    /// <param name="strDriveLetter">Drive letter. Must not be Empty.</param>
    /// <returns>
    /// Exit code. Returns 0 if succeeded.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int LeUnmount(string strDriveLetter)
    {
      Logger.Trace_EnterFunction("DL={0}", strDriveLetter);
      int nRet = 0;

      try {
        // Check configuration and state and throws if invalid.
        CLtfsDeviceInfo roDevInf = GetDeviceInfoByDriveLetter(strDriveLetter);
        roDevInf.DriveLetter = "";
        CMgmtRequest roReq = new CLeConfigureRequest(new CLtfsDeviceInfo[] { roDevInf });
        SendMgmtRequest(roReq);

        m_roOperationResult.Set(EMethodCode.LeUnmount, "");
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }

    /// <summary>Gets help infomation from the mount command helper.</summary>
    /// <param name="astrOptArgs">
    /// Optional arguments passed to the mount command helper.
    /// </param>
    /// <returns>
    /// Exit code of the mount command helper.<br/>
    /// Exception thrown internally is catched in this fuction and return status(related to LTFSxxxxx or 1)
    /// or 102(user abort) if occurred.
    /// </returns>
    public int LeMountHelp(string[] astrOptArgs)
    {
      Logger.Trace_EnterFunction();
      int nRet = 0;

      try {
        CLeMountHelpRequest roReq = new CLeMountHelpRequest();
        roReq.OptArgs = astrOptArgs;
        nRet = ((CLeMountHelpRequest)SendMgmtRequest(roReq)).HelpExitCode;
      }
      catch (Exception roExc) {
        HandleException(roExc);
        nRet = GetLtfsExitCode(roExc);
      }

      Logger.Trace_ExitFunction("rc={0}", nRet);
      return nRet;
    }
    #endregion LTFS Exported Methods for LE
  }
}

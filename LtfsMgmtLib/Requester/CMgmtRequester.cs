using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Requester
{
  /// <summary>
  /// Client of the management service. It connects over TCP to the host and port that the
  /// settings under REGKEY_LTFS_Management name, sends each request serialized, and hands each
  /// progress report that comes back to the request's <see cref="CMgmtAsyncResult"/>.
  /// </summary>
  public class CMgmtRequester
  {
    /// <summary>Defaults of the settings that name the service's host and port.</summary>
    public static readonly Dictionary<string, object> sm_roDefRegValMap = new Dictionary<string, object>()
    {
      { InternalResources.REGVAL_ServerHost, "localhost" },
      { InternalResources.REGVAL_ServerPort, 17780 },
    };

    private TcpClient m_roClient;
    private NetworkStream m_roStream;

    /// <summary>Connects to the management service.</summary>
    public void Open()
    {
      var roValues = CMisc.GetRegistryValues(sm_roDefRegValMap, InternalResources.REGKEY_LTFS_Management);
      try {
        m_roClient = new TcpClient((string)roValues[InternalResources.REGVAL_ServerHost], (int)roValues[InternalResources.REGVAL_ServerPort]);
      }
      catch (SocketException roExc) {
        throw new CMgmtException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60226E, roExc.Message));
      }
      m_roStream = m_roClient.GetStream();
    }

    /// <summary>Closes the connection.</summary>
    public void Close()
    {
      if (null != m_roClient) {
        m_roClient.Close();
        m_roClient = null;
      }
    }

    /// <summary>Sends the request; its progress reports arrive at the returned async result.</summary>
    /// <param name="roRequest">request to send.</param>
    /// <param name="roCallback">called on the receiving thread for each report; may be null.</param>
    /// <param name="roState">caller's state object.</param>
    /// <param name="flgWaitProcessed">
    /// If <c>TRUE</c>, the next report is received only after <see cref="CMgmtAsyncResult.SetProcessed"/> is called.
    /// </param>
    /// <returns>async result, a <see cref="CMgmtAsyncResult"/>.</returns>
    public IAsyncResult PostRequest(CMgmtRequest roRequest, AsyncCallback roCallback = null, object roState = null, bool flgWaitProcessed = true)
    {
      var roAR = new CMgmtAsyncResult(roState);
      NetworkStream roStream = m_roStream;
      new BinaryFormatter().Serialize(roStream, roRequest);
      var roThread = new Thread(() => {
        CMgmtRequest roReport;
        do {
          try {
            roReport = (CMgmtRequest)new BinaryFormatter().Deserialize(roStream);
          }
          catch (Exception roExc) {
            roReport = roRequest;
            roReport.Error = new CMgmtException(string.Format(LtfsMgmtRes.Properties.MessageResources.LTFS60226E, roExc.Message));
            roReport.Progress = CMgmtRequest.EProgress.DONE;
          }
          bool flgFinal = CMgmtRequest.EProgress.DONE == roReport.Progress;
          roAR.Report(roReport, flgWaitProcessed && !flgFinal);
          if (null != roCallback) {
            roCallback(roAR);
          }
          if (flgWaitProcessed && !flgFinal) {
            roAR.WaitProcessed();
          }
        } while (CMgmtRequest.EProgress.DONE != roReport.Progress);
      });
      roThread.IsBackground = true;
      roThread.Start();
      return roAR;
    }
  }

  /// <summary>The latest report of a request.</summary>
  public class CMgmtRequestState
  {
    /// <summary>The request as the service sent it back last.</summary>
    public CMgmtRequest RequestResult { get; internal set; }
  }

  /// <summary>Async result of a posted request; its wait handle is set at each report.</summary>
  public class CMgmtAsyncResult : IAsyncResult
  {
    private readonly AutoResetEvent m_roReportEvent = new AutoResetEvent(false);
    private readonly AutoResetEvent m_roProcessedEvent = new AutoResetEvent(false);
    private volatile bool m_flgWaiting;

    internal CMgmtAsyncResult(object roState)
    {
      AsyncState = roState;
    }

    /// <summary>The latest report.</summary>
    public CMgmtRequestState RequestState { get; } = new CMgmtRequestState();
    public object AsyncState { get; }
    public WaitHandle AsyncWaitHandle { get { return m_roReportEvent; } }
    public bool CompletedSynchronously { get { return false; } }
    public bool IsCompleted { get; private set; }

    /// <summary>Tells the receiver that the latest report is processed, so that it takes the next.</summary>
    /// <returns><c>TRUE</c> if the receiver was waiting for it.</returns>
    public bool SetProcessed()
    {
      bool flgWaiting = m_flgWaiting;
      m_flgWaiting = false;
      m_roProcessedEvent.Set();
      return flgWaiting;
    }

    internal void Report(CMgmtRequest roReport, bool flgWaiting)
    {
      m_flgWaiting = flgWaiting;
      RequestState.RequestResult = roReport;
      IsCompleted = CMgmtRequest.EProgress.DONE == roReport.Progress;
      m_roReportEvent.Set();
    }

    internal void WaitProcessed()
    {
      m_roProcessedEvent.WaitOne();
    }
  }
}

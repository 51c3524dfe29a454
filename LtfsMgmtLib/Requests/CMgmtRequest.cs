using System;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
  /// <summary>
  /// A request to the management service. The service sends the request object back once for each
  /// progress step, the last time with <see cref="EProgress.DONE"/>, and with its error if it failed.
  /// </summary>
  [Serializable]
  public abstract class CMgmtRequest
  {
    /// <summary>Progress steps of a request, named by the message that tells of them.</summary>
    public enum EProgress
    {
      /// <summary>Sent, no report yet.</summary>
      None,
      /// <summary>Unmounting.</summary>
      LTFS14076I,
      /// <summary>Mounting.</summary>
      LTFS14077I,
      /// <summary>Retrieving rollback points.</summary>
      LTFS14078I,
      /// <summary>Rolling back.</summary>
      LTFS14079I,
      /// <summary>The final report of a request.</summary>
      DONE,
    }

    /// <summary>Progress of this report.</summary>
    public EProgress Progress = EProgress.None;
    /// <summary>Error that ended the request; null when none.</summary>
    public Exception Error;
    /// <summary>Level at which the service logs this request.</summary>
    public EMessageLevel LogLevel = EMessageLevel.INFO;

    /// <summary>Throws the error that the service reported, if any.</summary>
    public void ThrowIfError()
    {
      if (null != Error) {
        throw Error;
      }
    }
  }

  /// <summary>A request for the drive with the specified letter.</summary>
  [Serializable]
  public abstract class CDriveRequest : CMgmtRequest
  {
    public string DriveLetter = "";

    public override string ToString()
    {
      return GetType().Name + ":" + DriveLetter;
    }
  }
}

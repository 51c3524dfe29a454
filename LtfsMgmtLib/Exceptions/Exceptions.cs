using System;
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Exceptions
{
  /// <summary>Error of the management service or its clients; the message starts with its LTFS code.</summary>
  [Serializable]
  public class CMgmtException : Exception
  {
    /// <summary>Keys of the data that an exception may carry.</summary>
    public enum EDataKey
    {
      /// <summary>Exit code of the command helper that failed.</summary>
      ExitCode,
    }

    public CMgmtException(string strMessage) : base(strMessage)
    {
    }

    protected CMgmtException(SerializationInfo roInfo, StreamingContext roContext) : base(roInfo, roContext)
    {
    }

    /// <summary>Gets the name of the key in <see cref="Exception.Data"/>.</summary>
    public static string GetDataKeyName(EDataKey eKey)
    {
      return typeof(CMgmtException).FullName + "." + eKey.ToString();
    }
  }

  /// <summary>A drive letter or address that no drive has, or one that is in use.</summary>
  [Serializable]
  public class CConfigurationException : CMgmtException
  {
    public CConfigurationException(string strMessage) : base(strMessage)
    {
    }

    protected CConfigurationException(SerializationInfo roInfo, StreamingContext roContext) : base(roInfo, roContext)
    {
    }
  }

  /// <summary>An operation that the state of the drive does not allow.</summary>
  [Serializable]
  public class CInvalidMediumStatusException : CMgmtException
  {
    public CInvalidMediumStatusException(string strMessage) : base(strMessage)
    {
    }

    protected CInvalidMediumStatusException(SerializationInfo roInfo, StreamingContext roContext) : base(roInfo, roContext)
    {
    }

    /// <summary>Creates the exception for the operation on the drive.</summary>
    /// <param name="roDevInf">drive.</param>
    /// <param name="strOperation">operation name.</param>
    /// <param name="nSkipStackFrame">skip frame count.</param>
    public static CInvalidMediumStatusException Create(CLtfsDeviceInfo roDevInf, string strOperation, int nSkipStackFrame)
    {
      return new CInvalidMediumStatusException(string.Format(MessageResources.LTFS60233E, strOperation, roDevInf.DriveLetter, roDevInf.DriveState));
    }
  }

  /// <summary>Options that are not valid.</summary>
  [Serializable]
  public class CCmdSyntaxException : CMgmtException
  {
    public CCmdSyntaxException(string strMessage) : base(strMessage)
    {
    }

    protected CCmdSyntaxException(SerializationInfo roInfo, StreamingContext roContext) : base(roInfo, roContext)
    {
    }

    /// <summary>Creates the exception.</summary>
    /// <param name="nSkipStackFrame">skip frame count.</param>
    public static CCmdSyntaxException Create(int nSkipStackFrame)
    {
      return new CCmdSyntaxException(MessageResources.LTFS60245E);
    }
  }
}

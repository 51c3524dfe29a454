using System;
using System.Runtime.InteropServices;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requests;

namespace LtfsApi10
{
  /// <summary>COM interface of <see cref="CLtfsObject"/>.</summary>
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A01")]
  public interface ILtfsObject
  {
    int LastError { get; }
    object[] Drives { get; }
    object[] RollbackPoints { get; }
    ILtfsOperationResult OperationResult { get; }
    object[] LeDevList { get; }
    int Initialize();
    int Terminate();
    int Assign(string strDriveLetter, string strDriveAddress);
    int Unassign(string strDriveLetter);
    int Load(string strDriveLetter);
    int Eject(string strDriveLetter);
    int Check(string strDriveLetter);
    int Format(string strDriveLetter, object roOpt);
    int Unformat(string strDriveLetter, object roOpt);
    int PrepareRollback(string strDriveLetter);
    int PerformRollback(string strDriveLetter, int nGeneration, bool flgEraseRecentGenerations);
    int CancelRollback(string strDriveLetter);
    int LeMount(string strDriveLetter, string strDriveAddress, string[] astrArgs);
    int LeUnmount(string strDriveLetter);
    int LeMountHelp(string[] astrOptArgs);
  }

  /// <summary>COM interface of <see cref="CLtfsDrive"/>.</summary>
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A02")]
  public interface ILtfsDrive
  {
    string DriveAddress { get; }
    string DriveId { get; }
    string DriveFirmware { get; }
    string DriveLetter { get; }
    string DriveSerial { get; }
    string DriveState { get; }
    string VolumeSerial { get; }
    string VolumeName { get; }
    string VolumeUuid { get; }
  }

  /// <summary>COM interface of <see cref="CLtfsFormatOption"/>.</summary>
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A03")]
  public interface ILtfsFormatOption
  {
    string TapeSerialNumber { get; set; }
    string TapeVolumeName { get; set; }
    string SizeFilter { get; set; }
    string NameFilter { get; set; }
    bool EjectAfterFormat { get; set; }
    bool PreventPolicyUpdate { get; set; }
    bool DisableCompression { get; set; }
  }

  /// <summary>COM interface of <see cref="CLtfsUnformatOption"/>.</summary>
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A04")]
  public interface ILtfsUnformatOption
  {
    bool LongErase { get; set; }
    bool EjectAfterFormat { get; set; }
  }

  /// <summary>COM interface of <see cref="CLtfsOperationResult"/>.</summary>
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A05")]
  public interface ILtfsOperationResult
  {
    object[] Results { get; }
    string Operation { get; }
    string Status { get; }
    string TimeStamp { get; }
  }

  /// <summary>Receives the progress reports of a request.</summary>
  public delegate void DProgressEventHandler(object roSender, CProgressEventArgs roArgs);

  /// <summary>One progress report of a request.</summary>
  public class CProgressEventArgs : EventArgs
  {
    public CProgressEventArgs(CMgmtRequest roRequest)
    {
      Request = roRequest;
    }

    /// <summary>The request as the service reported it.</summary>
    public CMgmtRequest Request { get; private set; }

    /// <summary>Name of the progress step, e.g. LTFS14077I or DONE.</summary>
    public string Progress { get { return Request.Progress.ToString(); } }
  }

  /// <summary>A generation on the tape that a rollback can return to.</summary>
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ProgId("LtfsApi10.LtfsRollbackPoint")]
  [Guid("5E0D5C33-5C1B-4C2A-9B0C-1D3F7A1E6A06")]
  public class CLtfsRollbackPoint
  {
    internal CLtfsRollbackPoint(CRollbackPoint roSrc)
    {
      Generation = roSrc.Generation;
      DateTime = roSrc.DateTime;
    }

    public int Generation { get; private set; }
    public string DateTime { get; private set; }
  }

  /// <summary>Logger of the API library; its level and file are set under the LtfsMgr Log key.</summary>
  public class CLtfsObjectLogger : CLogger
  {
    public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
    {
      strKeyName = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr\Log";
      strValueName = "LogLtfsApi";
      return true;
    }
  }
}

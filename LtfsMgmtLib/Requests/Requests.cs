using System;
using System.Collections.Generic;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
  /// <summary>Lists the drives.</summary>
  [Serializable]
  public class CGetDeviceListRequest : CMgmtRequest
  {
    public bool RefreshDeviceMap = true;
    public bool RefreshMediaState = true;
    public List<CLtfsDeviceInfo> DeviceList = new List<CLtfsDeviceInfo>();
  }

  /// <summary>Sets or clears the drive letters of the drives, found by their address.</summary>
  [Serializable]
  public class CConfigureRequest : CMgmtRequest
  {
    public CLtfsDeviceInfo[] DeviceList;

    public CConfigureRequest(CLtfsDeviceInfo[] aroDeviceList)
    {
      DeviceList = aroDeviceList;
    }
  }

  /// <summary>Loads and mounts the cartridge in a drive.</summary>
  [Serializable]
  public class CLoadRequest : CDriveRequest
  {
  }

  /// <summary>Unmounts and ejects the cartridge in a drive.</summary>
  [Serializable]
  public class CEjectRequest : CDriveRequest
  {
  }

  /// <summary>Checks the volume in a drive.</summary>
  [Serializable]
  public class CCheckRequest : CDriveRequest
  {
    public ECheckStatus CheckStatus;
    public string CheckTimeStamp;
    public List<string> ResultList = new List<string>();
  }

  /// <summary>Options of a format.</summary>
  [Serializable]
  public class CFormatOptions
  {
    public string TapeSerialNumber = "";
    public string TapeVolumeName = "";
    public string SizeFilter = "";
    /// <summary>B, KiB, MiB or GiB.</summary>
    public string SizeFilterUnit = "";
    public string NameFilter = "";
    public bool EjectAfterFormat;
    public bool PreventPolicyUpdate;
    public bool DisableCompression;

    /// <summary>
    /// Whether the serial number is empty, spaces (a blank serial) or six capitals and digits, and
    /// the size filter is empty or a number with its unit.
    /// </summary>
    public bool IsValid
    {
      get {
        bool flgSerial = string.IsNullOrEmpty(TapeSerialNumber?.Trim(' ')) || System.Text.RegularExpressions.Regex.IsMatch(TapeSerialNumber, "^[A-Z0-9]{6}$");
        bool flgSize = string.IsNullOrEmpty(SizeFilter)
          || (System.Text.RegularExpressions.Regex.IsMatch(SizeFilter, "^[0-9]{1,10}$")
              && System.Text.RegularExpressions.Regex.IsMatch(SizeFilterUnit ?? "", "^([KMG]i)?B$", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        return flgSerial && flgSize;
      }
    }

    public override string ToString()
    {
      return string.Format("TSN={0},TVN={1},SF={2}{3},NF={4},EAF={5},PPU={6},NC={7}", TapeSerialNumber, TapeVolumeName,
        SizeFilter, SizeFilterUnit, NameFilter, EjectAfterFormat, PreventPolicyUpdate, DisableCompression);
    }
  }

  /// <summary>Formats the tape in a drive.</summary>
  [Serializable]
  public class CFormatRequest : CDriveRequest
  {
    public CFormatOptions FormatOptions = new CFormatOptions();
    public List<string> ResultList = new List<string>();
  }

  /// <summary>Options of an unformat.</summary>
  [Serializable]
  public class CUnformatOptions
  {
    public bool LongErase;
    public bool EjectAfterFormat;
  }

  /// <summary>Unformats the tape in a drive.</summary>
  [Serializable]
  public class CUnformatRequest : CDriveRequest
  {
    public CUnformatOptions UnformatOptions = new CUnformatOptions();
    public List<string> ResultList = new List<string>();
  }

  /// <summary>Unmounts the tape and retrieves its rollback points.</summary>
  [Serializable]
  public class CPrepareRollbackRequest : CDriveRequest
  {
    public List<CRollbackPoint> RollbackPointList = new List<CRollbackPoint>();
  }

  /// <summary>Rolls the prepared tape back to a generation and mounts it again.</summary>
  [Serializable]
  public class CPerformRollbackRequest : CDriveRequest
  {
    public int Generation;
    public bool EraseRecentGenerations;
  }

  /// <summary>Cancels a prepared rollback and mounts the tape again.</summary>
  [Serializable]
  public class CCancelRollbackRequest : CDriveRequest
  {
  }
}

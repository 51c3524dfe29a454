using System;
using System.Collections.Generic;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests.LE
{
  /// <summary>Lists the drives in Linear File System mode.</summary>
  [Serializable]
  public class CLeGetDeviceListRequest : CMgmtRequest
  {
    public List<CLtfsDeviceInfo> DeviceList = new List<CLtfsDeviceInfo>();
  }

  /// <summary>Mounts a drive at its letter with its optional arguments, or unmounts it when the letter is empty.</summary>
  [Serializable]
  public class CLeConfigureRequest : CMgmtRequest
  {
    public CLtfsDeviceInfo[] DeviceList;

    public CLeConfigureRequest(CLtfsDeviceInfo[] aroDeviceList)
    {
      DeviceList = aroDeviceList;
    }
  }

  /// <summary>Asks the mount command helper for its help.</summary>
  [Serializable]
  public class CLeMountHelpRequest : CMgmtRequest
  {
    public string[] OptArgs;
    public int HelpExitCode;
  }
}

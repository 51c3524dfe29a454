using System;
using System.Collections.Generic;

namespace LtfsMgmtLib.Base
{
  /// <summary>One drive as the management service describes it.</summary>
  [Serializable]
  public class CLtfsDeviceInfo
  {
    /// <summary>SCSI address as host.bus.target.lun.</summary>
    public string DottedScsiNotation { get; set; } = "";
    /// <summary>Assigned drive letter without colon; empty when none.</summary>
    public string DriveLetter { get; set; } = "";
    public string ID { get; set; } = "";
    public string DriveSerial { get; set; } = "";
    public string DriveFirmware { get; set; } = "";
    public string VolumeSerial { get; set; } = "";
    public string VolumeName { get; set; } = "";
    public string VolumeUUID { get; set; } = "";
    public EDriveState DriveState { get; set; }
    public EMediaState MediaState { get; set; }
    /// <summary>Counts the assignments of a drive letter to this drive.</summary>
    public int AssignCount { get; set; }
    /// <summary>Optional arguments of an LE mount.</summary>
    public string[] OptionalArgs { get; set; }

    /// <summary>Whether a drive letter is assigned.</summary>
    public bool IsDriveLetterAssigned
    {
      get { return !string.IsNullOrEmpty(DriveLetter); }
    }

    /// <summary>Makes a map of the devices keyed by their SCSI address.</summary>
    /// <param name="roDeviceList">devices.</param>
    /// <returns>map from <see cref="DottedScsiNotation"/> to device.</returns>
    public static IDictionary<string, CLtfsDeviceInfo> CreateScsiMapFromDeviceList(IEnumerable<CLtfsDeviceInfo> roDeviceList)
    {
      var roMap = new Dictionary<string, CLtfsDeviceInfo>();
      foreach (CLtfsDeviceInfo roDevInf in roDeviceList) {
        roMap[roDevInf.DottedScsiNotation] = roDevInf;
      }
      return roMap;
    }

    public override string ToString()
    {
      return string.Format("{0},DL={1},state={2},media={3},assign={4},vol={5}", DottedScsiNotation, DriveLetter, DriveState, MediaState, AssignCount, VolumeSerial);
    }
  }
}

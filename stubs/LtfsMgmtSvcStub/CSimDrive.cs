// Stand-in for the tape drives that the management service commands: a simulated drive whose
// state lives in the registry device table that PanelCommon's RegistryAccess reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using LtfsMgmtLib.Base;

namespace LtfsMgmtSvcStub
{
  /// <summary>One simulated drive, read from and written back to its Device&lt;n&gt; key.</summary>
  public class CSimDrive
  {
    public const string DeviceTableKey = @"SYSTEM\CurrentControlSet\services\LtfsMgr\DeviceTable";
    private const long CAPACITY = 2500000000000;
    private const long GENERATION_SIZE = 1000000000;

    public int Index;
    public string Address = "0.0.0.0";
    public string Letter = "";
    public string VolumeSerial = "";
    public string VolumeName = "";
    public string Uuid = "";
    /// <summary>What is in the drive: "", "data" or "cleaning".</summary>
    public string Medium = "";
    public bool Mounted;
    public bool Ejected;
    public bool RollbackPending;
    public int AssignCount;
    public int InconsistencyReason;
    public int CurrentGeneration;
    public string FormatOptions = "";
    /// <summary>Generations on the cartridge, each as "number|date time".</summary>
    public List<string> Generations = new List<string>();

    public EDriveState DriveState
    {
      get {
        if ("" == Medium) { return EDriveState.NO_MEDIUM; }
        return Mounted ? EDriveState.ONLINE : EDriveState.TAPE_LOADED;
      }
    }

    public EMediaState MediaState
    {
      get {
        if ("" == Medium) { return Ejected ? EMediaState.Ejected : EMediaState.NoCartridge; }
        return "cleaning" == Medium ? EMediaState.CleaningCartridge : EMediaState.Loaded;
      }
    }

    /// <summary>The state in PanelCommon's DRIVE_STATE numbers.</summary>
    public int PanelState
    {
      get {
        if ("" == Medium) { return 1; }                 // NO_MEDIA
        if (!Mounted || "cleaning" == Medium) { return 2; }  // NO_LTFS_MEDIA
        if (0 == Generations.Count) { return 6; }       // LTFS_UNFORMATTED
        return 0 != InconsistencyReason ? 7 : 3;        // LTFS_INCONSISTENT or LTFS_MEDIA
      }
    }

    public List<CRollbackPoint> RollbackPoints
    {
      get {
        return Generations.Select(s => s.Split('|')).Select(a => new CRollbackPoint(int.Parse(a[0]), a[1])).ToList();
      }
    }

    public CLtfsDeviceInfo ToDeviceInfo()
    {
      return new CLtfsDeviceInfo {
        DottedScsiNotation = Address, DriveLetter = Letter, ID = "SIMTAPE" + Index, DriveSerial = "SIM" + Address.Replace(".", ""),
        DriveFirmware = "S001", VolumeSerial = VolumeSerial, VolumeName = VolumeName, VolumeUUID = Uuid,
        DriveState = DriveState, MediaState = MediaState, AssignCount = AssignCount,
      };
    }

    /// <summary>Reads every drive of the table.</summary>
    public static List<CSimDrive> LoadAll()
    {
      var roList = new List<CSimDrive>();
      using (RegistryKey roTable = Registry.LocalMachine.CreateSubKey(DeviceTableKey)) {
        int nCount = Convert.ToInt32(roTable.GetValue("NumOfDevices", 0));
        for (int i = 0; i < nCount; i++) {
          using (RegistryKey roKey = roTable.OpenSubKey("Device" + i)) {
            if (null == roKey) { continue; }
            roList.Add(new CSimDrive {
              Index = i,
              Address = string.Join(".", new[] { "host", "bus", "target", "lun" }.Select(n => roKey.GetValue(n, 0).ToString())),
              Letter = (string)roKey.GetValue("drive_letter", ""),
              VolumeSerial = (string)roKey.GetValue("volume_serial", ""),
              VolumeName = (string)roKey.GetValue("volume_name", ""),
              Uuid = (string)roKey.GetValue("UUID", ""),
              Medium = (string)roKey.GetValue("medium", ""),
              Mounted = 0 != (int)roKey.GetValue("mounted", 0),
              Ejected = 0 != (int)roKey.GetValue("ejected", 0),
              RollbackPending = 0 != (int)roKey.GetValue("rollback_pending", 0),
              AssignCount = (int)roKey.GetValue("assign_count", 0),
              InconsistencyReason = (int)roKey.GetValue("inconsistency_reason", 0),
              CurrentGeneration = (int)roKey.GetValue("current_generation", 0),
              FormatOptions = (string)roKey.GetValue("format_options", ""),
              Generations = ((string[])roKey.GetValue("generations", new string[0])).ToList(),
            });
          }
        }
      }
      return roList;
    }

    /// <summary>Writes the drive back to its key, with the values that RegistryAccess reads.</summary>
    public void Save()
    {
      using (RegistryKey roKey = Registry.LocalMachine.CreateSubKey(DeviceTableKey + @"\Device" + Index)) {
        string[] astrAddress = Address.Split('.');
        string[] astrNames = { "host", "bus", "target", "lun" };
        for (int i = 0; i < 4; i++) {
          roKey.SetValue(astrNames[i], int.Parse(astrAddress[i]));
        }
        CLtfsDeviceInfo roInfo = ToDeviceInfo();
        long nUsed = Generations.Count * GENERATION_SIZE;
        roKey.SetValue("drive_letter", Letter);
        roKey.SetValue("ID", roInfo.ID);
        roKey.SetValue("DriveSerial", roInfo.DriveSerial);
        roKey.SetValue("DriveFirmware", roInfo.DriveFirmware);
        roKey.SetValue("drive_state", PanelState);
        roKey.SetValue("volume_serial", VolumeSerial);
        roKey.SetValue("volume_name", VolumeName);
        roKey.SetValue("UUID", Uuid);
        roKey.SetValue("used_space", nUsed.ToString());
        roKey.SetValue("free_space", (CAPACITY - nUsed).ToString());
        roKey.SetValue("capacity", CAPACITY.ToString());
        roKey.SetValue("inconsistency_reason", InconsistencyReason);
        roKey.SetValue("medium", Medium);
        roKey.SetValue("mounted", Mounted ? 1 : 0);
        roKey.SetValue("ejected", Ejected ? 1 : 0);
        roKey.SetValue("rollback_pending", RollbackPending ? 1 : 0);
        roKey.SetValue("assign_count", AssignCount);
        roKey.SetValue("current_generation", CurrentGeneration);
        roKey.SetValue("format_options", FormatOptions);
        roKey.SetValue("generations", Generations.ToArray(), RegistryValueKind.MultiString);
        // Written through at once: Mono keeps registry writes in memory for a while otherwise.
        roKey.Flush();
      }
    }

    /// <summary>Puts a cartridge in; a data cartridge with no generation is blank.</summary>
    public void Insert(string strMedium, string strSerial, int nGenerations)
    {
      Medium = strMedium;
      Ejected = false;
      Mounted = false;
      RollbackPending = false;
      VolumeSerial = strSerial;
      VolumeName = nGenerations > 0 ? strSerial : "";
      Uuid = nGenerations > 0 ? Guid.NewGuid().ToString() : "";
      Generations.Clear();
      for (int i = 1; i <= nGenerations; i++) {
        Generations.Add(i + "|" + DateTime.Now.AddHours(i - nGenerations).ToString("yyyy-MM-dd HH:mm:ss"));
      }
      CurrentGeneration = nGenerations;
      InconsistencyReason = 0;
    }

    /// <summary>Takes the cartridge out.</summary>
    public void Remove(bool flgEjected)
    {
      Insert("", "", 0);
      Ejected = flgEjected;
    }
  }
}

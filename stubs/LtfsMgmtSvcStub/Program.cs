// Stand-in for the management service (LtfsMgmtSvc) that commands the tape drives: it serves
// CMgmtRequester's protocol on the loopback port that the requester's setting names, and acts on
// the simulated drives of CSimDrive. Not the real service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtSvcStub
{
  public static class Program
  {
    private static readonly object sm_roLock = new object();

    public static int Main(string[] args)
    {
      string strVerb = args.Length > 0 ? args[0] : "serve";
      if ("serve" == strVerb) {
        Serve();
        return 0;
      }
      if ("set-value" == strVerb && args.Length == 4) {
        int nValue;
        Microsoft.Win32.Registry.SetValue(args[1], args[2], int.TryParse(args[3], out nValue) ? (object)nValue : args[3]);
        return 0;
      }
      lock (sm_roLock) {
        List<CSimDrive> roDrives = CSimDrive.LoadAll();
        if ("add-drive" == strVerb && args.Length >= 2) {
          var roDrive = new CSimDrive { Index = roDrives.Count, Address = args[1], Letter = args.Length > 2 ? args[2] : "" };
          roDrive.Save();
          using (var roTable = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(CSimDrive.DeviceTableKey)) {
            roTable.SetValue("NumOfDevices", roDrives.Count + 1);
            roTable.Flush();
          }
          return 0;
        }
        CSimDrive roSim = args.Length >= 2 ? roDrives.FirstOrDefault(d => d.Address == args[1]) : null;
        if (null != roSim && "insert" == strVerb && args.Length >= 4) {
          roSim.Insert("data", args[2], int.Parse(args[3]));
        }
        else if (null != roSim && "insert-cleaning" == strVerb) {
          roSim.Insert("cleaning", "", 0);
        }
        else if (null != roSim && "remove" == strVerb) {
          roSim.Remove(false);
        }
        else {
          Console.Error.WriteLine("usage: LtfsMgmtSvcStub.exe [serve] | add-drive <h.b.t.l> [letter] | insert <h.b.t.l> <serial> <generations> | insert-cleaning <h.b.t.l> | remove <h.b.t.l> | set-value <HKEY_LOCAL_MACHINE\\key> <name> <value>");
          return 2;
        }
        roSim.Save();
      }
      return 0;
    }

    /// <summary>Listens on the loopback port and serves each connection on its own thread.</summary>
    private static void Serve()
    {
      var roValues = CMisc.GetRegistryValues(CMgmtRequester.sm_roDefRegValMap, InternalResources.REGKEY_LTFS_Management);
      var roListener = new TcpListener(IPAddress.Loopback, (int)roValues[InternalResources.REGVAL_ServerPort]);
      roListener.Start();
      Console.WriteLine("listening on {0}", roListener.LocalEndpoint);
      while (true) {
        TcpClient roClient = roListener.AcceptTcpClient();
        new Thread(() => ServeClient(roClient)) { IsBackground = true }.Start();
      }
    }

    private static void ServeClient(TcpClient roClient)
    {
      using (roClient) {
        NetworkStream roStream = roClient.GetStream();
        try {
          while (true) {
            var roRequest = (CMgmtRequest)new BinaryFormatter().Deserialize(roStream);
            Action<CMgmtRequest.EProgress> Report = eProgress => {
              roRequest.Progress = eProgress;
              new BinaryFormatter().Serialize(roStream, roRequest);
            };
            lock (sm_roLock) {
              try {
                Handle(roRequest, Report);
              }
              catch (Exception roExc) {
                roRequest.Error = roExc;
              }
            }
            Report(CMgmtRequest.EProgress.DONE);
          }
        }
        catch (Exception) {
          // the client closed its connection
        }
      }
    }

    private static CSimDrive ByLetter(List<CSimDrive> roDrives, string strLetter)
    {
      CSimDrive roSim = roDrives.FirstOrDefault(d => d.Letter == strLetter && "" != strLetter);
      if (null == roSim) {
        throw new CConfigurationException(string.Format(MessageResources.LTFS60232E, strLetter));
      }
      return roSim;
    }

    private static CSimDrive ByAddress(List<CSimDrive> roDrives, string strAddress)
    {
      CSimDrive roSim = roDrives.FirstOrDefault(d => d.Address == strAddress);
      if (null == roSim) {
        throw new CConfigurationException(string.Format(MessageResources.LTFS60239E, strAddress));
      }
      return roSim;
    }

    /// <summary>Throws unless the condition holds for the operation on the drive.</summary>
    private static void Require(bool flgAllowed, CMgmtRequest roRequest, CSimDrive roSim)
    {
      if (!flgAllowed) {
        throw new CInvalidMediumStatusException(string.Format(MessageResources.LTFS60233E, roRequest.GetType().Name, roSim.Letter, roSim.DriveState));
      }
    }

    /// <summary>Carries out one request, reporting its progress steps; the final report is the caller's.</summary>
    public static void Handle(CMgmtRequest roRequest, Action<CMgmtRequest.EProgress> Report)
    {
      List<CSimDrive> roDrives = CSimDrive.LoadAll();
      string strNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
      if (roRequest is CGetDeviceListRequest roList) {
        roList.DeviceList = roDrives.Select(d => d.ToDeviceInfo()).ToList();
        return;
      }
      if (roRequest is CLeGetDeviceListRequest roLeList) {
        roLeList.DeviceList = roDrives.Select(d => d.ToDeviceInfo()).ToList();
        return;
      }
      if (roRequest is CLeMountHelpRequest roHelp) {
        roHelp.HelpExitCode = (roHelp.OptArgs ?? new string[0]).All(IsKnownMountArg) ? 0 : 2;
        return;
      }
      if (roRequest is CConfigureRequest roConfigure) {
        foreach (CLtfsDeviceInfo roInfo in roConfigure.DeviceList) {
          CSimDrive roSim = ByAddress(roDrives, roInfo.DottedScsiNotation);
          SetLetter(roDrives, roSim, roInfo.DriveLetter);
          roSim.Save();
        }
        return;
      }
      if (roRequest is CLeConfigureRequest roLeConfigure) {
        foreach (CLtfsDeviceInfo roInfo in roLeConfigure.DeviceList) {
          CSimDrive roSim = ByAddress(roDrives, roInfo.DottedScsiNotation);
          string strUnknown = (roInfo.OptionalArgs ?? new string[0]).FirstOrDefault(s => !IsKnownMountArg(s));
          if (null != strUnknown) {
            var roExc = new CMgmtException(string.Format(MessageResources.LTFS60246E, strUnknown));
            roExc.Data[CMgmtException.GetDataKeyName(CMgmtException.EDataKey.ExitCode)] = 2;
            throw roExc;
          }
          if ("" != roInfo.DriveLetter) {
            Require("data" == roSim.Medium, roRequest, roSim);
            SetLetter(roDrives, roSim, roInfo.DriveLetter);
          }
          else {
            roSim.Letter = "";
          }
          roSim.Mounted = "" != roInfo.DriveLetter;
          roSim.Save();
        }
        return;
      }

      CSimDrive roDrive = ByLetter(roDrives, ((CDriveRequest)roRequest).DriveLetter);
      bool flgFormatted = roDrive.Generations.Count > 0;
      if (roRequest is CLoadRequest) {
        Require("" != roDrive.Medium && !roDrive.Mounted && !roDrive.RollbackPending, roRequest, roDrive);
        Report(CMgmtRequest.EProgress.LTFS14077I);
        if ("cleaning" == roDrive.Medium) {
          roDrive.Remove(true);
        }
        else {
          roDrive.Mounted = true;
        }
      }
      else if (roRequest is CEjectRequest) {
        Require("" != roDrive.Medium && !roDrive.RollbackPending, roRequest, roDrive);
        Report(CMgmtRequest.EProgress.LTFS14076I);
        roDrive.Remove(true);
      }
      else if (roRequest is CFormatRequest roFormat) {
        Require(roDrive.Mounted && "data" == roDrive.Medium, roRequest, roDrive);
        CFormatOptions roOpt = roFormat.FormatOptions;
        if ("" != roOpt.TapeSerialNumber) {
          roDrive.VolumeSerial = roOpt.TapeSerialNumber;
        }
        roDrive.VolumeName = roOpt.TapeVolumeName;
        roDrive.Uuid = Guid.NewGuid().ToString();
        roDrive.Generations = new List<string> { "1|" + strNow };
        roDrive.CurrentGeneration = 1;
        roDrive.InconsistencyReason = 0;
        roDrive.FormatOptions = roOpt.ToString();
        roFormat.ResultList.Add(string.Format("Formatted volume {0} ({1}) in drive {2}: with UUID {3}.", roDrive.VolumeSerial, roDrive.VolumeName, roDrive.Letter, roDrive.Uuid));
        roFormat.ResultList.Add("Options: " + roDrive.FormatOptions);
        if (roOpt.EjectAfterFormat) {
          roDrive.Remove(true);
          roFormat.ResultList.Add("Ejected the tape.");
        }
      }
      else if (roRequest is CUnformatRequest roUnformat) {
        Require(roDrive.Mounted && "data" == roDrive.Medium, roRequest, roDrive);
        roDrive.Generations.Clear();
        roDrive.CurrentGeneration = 0;
        roDrive.VolumeName = "";
        roDrive.Uuid = "";
        roDrive.InconsistencyReason = 0;
        roUnformat.ResultList.Add(string.Format("Unformatted volume {0} in drive {1}:.", roDrive.VolumeSerial, roDrive.Letter));
        if (roUnformat.UnformatOptions.LongErase) {
          roUnformat.ResultList.Add("Erased the whole tape (long erase).");
        }
        if (roUnformat.UnformatOptions.EjectAfterFormat) {
          roDrive.Remove(true);
          roUnformat.ResultList.Add("Ejected the tape.");
        }
      }
      else if (roRequest is CCheckRequest roCheck) {
        Require(roDrive.Mounted && flgFormatted, roRequest, roDrive);
        roCheck.CheckTimeStamp = strNow;
        roCheck.CheckStatus = 0 != roDrive.InconsistencyReason ? ECheckStatus.WARNING : ECheckStatus.SUCCESS;
        roCheck.ResultList.Add(0 != roDrive.InconsistencyReason
          ? string.Format("Volume {0}: the end of data was missing; the index was rebuilt.", roDrive.VolumeSerial)
          : string.Format("Volume {0}: the index and the data are consistent.", roDrive.VolumeSerial));
        roCheck.ResultList.Add(string.Format("Current generation: {0}.", roDrive.CurrentGeneration));
        roDrive.InconsistencyReason = 0;
      }
      else if (roRequest is CPrepareRollbackRequest roPrepare) {
        Require(roDrive.Mounted && !roDrive.RollbackPending, roRequest, roDrive);
        Report(CMgmtRequest.EProgress.LTFS14076I);
        roDrive.Mounted = false;
        roDrive.RollbackPending = true;
        roDrive.Save();
        Report(CMgmtRequest.EProgress.LTFS14078I);
        roPrepare.RollbackPointList = roDrive.RollbackPoints;
      }
      else if (roRequest is CPerformRollbackRequest roPerform) {
        Require(roDrive.RollbackPending, roRequest, roDrive);
        if (!roDrive.RollbackPoints.Any(p => p.Generation == roPerform.Generation)) {
          throw new CMgmtException(string.Format(MessageResources.LTFS60202E, "PerformRollback"));
        }
        Report(CMgmtRequest.EProgress.LTFS14079I);
        if (roPerform.EraseRecentGenerations) {
          roDrive.Generations = roDrive.RollbackPoints.Where(p => p.Generation <= roPerform.Generation).Select(p => p.Generation + "|" + p.DateTime).ToList();
        }
        roDrive.CurrentGeneration = roPerform.Generation;
        Report(CMgmtRequest.EProgress.LTFS14077I);
        roDrive.Mounted = true;
        roDrive.RollbackPending = false;
      }
      else if (roRequest is CCancelRollbackRequest) {
        Require(roDrive.RollbackPending, roRequest, roDrive);
        Report(CMgmtRequest.EProgress.LTFS14077I);
        roDrive.Mounted = true;
        roDrive.RollbackPending = false;
      }
      roDrive.Save();
    }

    /// <summary>Sets or clears the letter; a new letter counts an assignment.</summary>
    private static void SetLetter(List<CSimDrive> roDrives, CSimDrive roSim, string strLetter)
    {
      if ("" != strLetter && roDrives.Any(d => d != roSim && d.Letter == strLetter)) {
        throw new CConfigurationException(string.Format(MessageResources.LTFS60243E, strLetter));
      }
      if ("" != strLetter && strLetter != roSim.Letter) {
        roSim.AssignCount++;
      }
      roSim.Letter = strLetter;
    }

    /// <summary>The mount command helper knows options of the form -o&lt;name&gt;.</summary>
    private static bool IsKnownMountArg(string strArg)
    {
      return strArg.StartsWith("-o") && strArg.Length > 2;
    }
  }
}

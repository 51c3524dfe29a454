using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Xunit;

using LtfsMgmtLib.Properties;
using LtfsMgmtSvcStub;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>
  /// Starts the management stand-in once, in this process, at a free loopback port that the
  /// requester's setting names; each test lays out its own drive table with the stand-in's verbs.
  /// </summary>
  public static class CStandIn
  {
    private static bool sm_flgStarted;

    /// <summary>Starts the stand-in if needed and makes a table with drive E at 0.0.1.0 holding a mounted tape with the generations given.</summary>
    public static void Reset(int nGenerations = 3, bool flgMounted = true)
    {
      if (!sm_flgStarted) {
        var roProbe = new TcpListener(IPAddress.Loopback, 0);
        roProbe.Start();
        int nPort = ((IPEndPoint)roProbe.LocalEndpoint).Port;
        roProbe.Stop();
        SetValue(InternalResources.REGKEY_LTFS_Management, InternalResources.REGVAL_ServerPort, nPort);
        new Thread(() => Program.Main(new[] { "serve" })) { IsBackground = true }.Start();
        Thread.Sleep(500);
        sm_flgStarted = true;
      }
      Registry.LocalMachine.DeleteSubKeyTree(CSimDrive.DeviceTableKey, false);
      Program.Main(new[] { "add-drive", "0.0.1.0", "E" });
      Program.Main(new[] { "insert", "0.0.1.0", "VOL001", nGenerations.ToString() });
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      roDrive.Mounted = flgMounted;
      roDrive.Save();
    }

    /// <summary>Sets a value under HKEY_LOCAL_MACHINE so that the programs that the test starts see it at once.</summary>
    public static void SetValue(string strKeyName, string strValueName, object roValue)
    {
      using (RegistryKey roKey = Registry.LocalMachine.CreateSubKey(strKeyName.Substring(Registry.LocalMachine.Name.Length + 1))) {
        roKey.SetValue(strValueName, roValue);
        roKey.Flush();
      }
    }
  }
}

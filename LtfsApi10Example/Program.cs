using System;
using Microsoft.Win32;

using LtfsApi10;
using LtfsMgmtLib.Properties;

namespace LtfsApi10Example
{
  /// <summary>
  /// Example caller of the API library: mounts and unmounts a drive in LE mode, then assigns a
  /// letter to it, loads, ejects and unassigns it, printing the device list after each step.
  /// Usage: LtfsApi10Example.exe &lt;address h.b.t.l&gt; &lt;drive letter&gt;; the drive has a
  /// cartridge and no letter.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      string strAddress = args[0];
      string strLetter = args[1];

      // The LE calls, with the LE setting on for this object only.
      object roOldLeMode = Registry.GetValue(InternalResources.REGKEY_LTFS_Management, InternalResources.REGVAL_LeMode, 0);
      Registry.SetValue(InternalResources.REGKEY_LTFS_Management, InternalResources.REGVAL_LeMode, 1);
      var roLe = new CLtfsObject();
      Registry.SetValue(InternalResources.REGKEY_LTFS_Management, InternalResources.REGVAL_LeMode, roOldLeMode);
      Step("Initialize (LE)", roLe, roLe.Initialize());
      Step("LeMountHelp", roLe, roLe.LeMountHelp(new[] { "-osync" }));
      Step("LeMount " + strLetter, roLe, roLe.LeMount(strLetter, strAddress, new[] { "-osync" }));
      Print(roLe.LeDevList);
      Step("LeUnmount " + strLetter, roLe, roLe.LeUnmount(strLetter));
      Print(roLe.LeDevList);
      roLe.Terminate();

      var roObj = new CLtfsObject();
      roObj.ProgressEventListner += (roSender, roArgs) => Console.WriteLine("  progress: {0}", roArgs.Progress);
      Step("Initialize", roObj, roObj.Initialize());
      Print(roObj.Drives);
      Step("Assign " + strLetter, roObj, roObj.Assign(strLetter, strAddress));
      Print(roObj.Drives);
      Step("Load " + strLetter, roObj, roObj.Load(strLetter));
      Print(roObj.Drives);
      Step("Eject " + strLetter, roObj, roObj.Eject(strLetter));
      Print(roObj.Drives);
      Step("Unassign " + strLetter, roObj, roObj.Unassign(strLetter));
      Print(roObj.Drives);
      Step("Load Q (no such drive)", roObj, roObj.Load("Q"));
      return roObj.Terminate();
    }

    private static void Step(string strWhat, CLtfsObject roObj, int nRet)
    {
      Console.WriteLine("{0}: rc={1} LastError={2} operation={3}", strWhat, nRet, roObj.LastError, roObj.OperationResult.Operation);
    }

    private static void Print(object[] aoDrives)
    {
      foreach (CLtfsDrive roDrive in aoDrives) {
        Console.WriteLine("  {0,-8} letter={1,-2} state={2,-12} volume={3}", roDrive.DriveAddress, roDrive.DriveLetter, roDrive.DriveState, roDrive.VolumeSerial);
      }
    }
  }
}

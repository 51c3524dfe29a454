using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

using LtfsAtMntSvc;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;
using LtfsMgmtSvcStub;

namespace Tests
{
  public class LtfsAtMntSvcTests
  {
    [Fact]
    public void ServiceMountsAnInsertedCartridgeAndLeavesAMountedOneAlone()
    {
      CStandIn.Reset(0, false);
      // Removing the cartridge leaves the drive empty, so the service's first polls see no
      // cartridge.
      LtfsMgmtSvcStub.Program.Main(new[] { "remove", "0.0.1.0" });
      string strLog = Path.GetTempFileName();
      // The service log goes to a fresh temp file so its text can be checked after stopping.
      Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\LtfsMgr\Log", "LogFileName", strLog);
      Registry.SetValue(InternalResources.REGKEY_LtfsAtMntSvc_Parameters, InternalResources.REGVAL_DelayOnServiceStart, "00:00:00");
      Registry.SetValue(InternalResources.REGKEY_LtfsAtMntSvc_Parameters, InternalResources.REGVAL_MediaInsertionCheckInterval, "00:00:00.2");
      var roService = new CLtfsAutoMountService();
      roService.StartDebug(new string[0]);
      // With a 0.2 s interval, this wait lets about three polls see the empty drive, so the insert
      // shows up as a change.
      Thread.Sleep(600);
      LtfsMgmtSvcStub.Program.Main(new[] { "insert", "0.0.1.0", "VOL001", "2" });
      // Waits at most 100 × 100 ms, about 10 s, for the drive to come ONLINE.
      for (int i = 0; i < 100 && CSimDrive.LoadAll()[0].DriveState != EDriveState.ONLINE; i++) {
        Thread.Sleep(100);
      }
      Assert.Equal(EDriveState.ONLINE, CSimDrive.LoadAll()[0].DriveState);
      // About three more polls run while the cartridge is already mounted; the Single check below
      // proves none of them loads it again.
      Thread.Sleep(600);
      roService.StopDebug();
      string strText = File.ReadAllText(strLog);
      Assert.Contains("Loaded medium E", strText);
      Assert.Single(System.Text.RegularExpressions.Regex.Matches(strText, "Loading medium E"));
      Assert.Contains("LTFS60221I", strText);
    }

    [Fact]
    public void ServiceLeavesACleaningCartridgeThatTheLastPollSawAlone()
    {
      CStandIn.Reset(0, false);
      LtfsMgmtSvcStub.Program.Main(new[] { "insert-cleaning", "0.0.1.0" });
      Registry.SetValue(InternalResources.REGKEY_LtfsAtMntSvc_Parameters, InternalResources.REGVAL_DelayOnServiceStart, "00:00:00");
      // A one-hour interval keeps the timer from firing on its own, so only the direct call below
      // runs a poll.
      Registry.SetValue(InternalResources.REGKEY_LtfsAtMntSvc_Parameters, InternalResources.REGVAL_MediaInsertionCheckInterval, "01:00:00");
      var roService = new CLtfsAutoMountService();
      roService.StartDebug(new string[0]);
      const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
      // The current map holds the drive as it is now, with the cleaning cartridge, and stands in
      // for what the last poll saw.
      var roLastPoll = new Dictionary<string, CLtfsDeviceInfo> { { "0.0.1.0", CSimDrive.LoadAll()[0].ToDeviceInfo() } };
      typeof(CLtfsAutoMountService).GetField("m_roCurrDeviceMap", PRIVATE).SetValue(roService, roLastPoll);
      // Both handler arguments are null, so the handler must not rely on its sender or event data.
      typeof(CLtfsAutoMountService).GetMethod("On_Timer_Elapsed", PRIVATE).Invoke(roService, new object[] { null, null });
      Thread.Sleep(500);
      roService.StopDebug();
      // The cleaning cartridge is still in the drive, so the poll neither loaded nor removed it.
      Assert.Equal("cleaning", CSimDrive.LoadAll()[0].Medium);
    }

    /// <summary>
    /// Any change of identity gives NoCartridge: a drive missing before, an empty previous letter,
    /// a new letter, or a changed AssignCount. Otherwise the previous state, Loaded here, is kept,
    /// even when the current map lacks the drive.
    /// </summary>
    [Theory]
    [InlineData(false, "E", 1, "E", 1, EMediaState.NoCartridge)]   // a new drive
    [InlineData(true, "", 1, "E", 1, EMediaState.NoCartridge)]     // no letter before
    [InlineData(true, "E", 1, "F", 1, EMediaState.NoCartridge)]    // the letter changed
    [InlineData(true, "E", 1, "E", 2, EMediaState.NoCartridge)]    // assigned again
    [InlineData(true, "E", 1, "E", 1, EMediaState.Loaded)]         // otherwise the previous state
    [InlineData(true, "E", 1, "", 0, EMediaState.Loaded)]          // no current entry
    public void PreviousMediaStateRules(bool flgPrevious, string strPrevLetter, int nPrevCount, string strCurLetter, int nCurCount, EMediaState eExpected)
    {
      var roService = new CLtfsAutoMountService();
      var roPrev = new Dictionary<string, CLtfsDeviceInfo>();
      if (flgPrevious) {
        // The previous entry is always Loaded, so a Loaded result shows the previous state was
        // kept.
        roPrev["0.0.1.0"] = new CLtfsDeviceInfo { DriveLetter = strPrevLetter, AssignCount = nPrevCount, MediaState = EMediaState.Loaded };
      }
      var roCurr = new Dictionary<string, CLtfsDeviceInfo>();
      if ("" != strCurLetter) {
        roCurr["0.0.1.0"] = new CLtfsDeviceInfo { DriveLetter = strCurLetter, AssignCount = nCurCount, MediaState = EMediaState.Loaded };
      }
      const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
      typeof(CLtfsAutoMountService).GetField("m_roPrevDeviceMap", PRIVATE).SetValue(roService, roPrev);
      typeof(CLtfsAutoMountService).GetField("m_roCurrDeviceMap", PRIVATE).SetValue(roService, roCurr);
      Assert.Equal(eExpected, typeof(CLtfsAutoMountService).GetMethod("GetPreviousMediaState", PRIVATE).Invoke(roService, new object[] { "0.0.1.0" }));
    }
  }
}

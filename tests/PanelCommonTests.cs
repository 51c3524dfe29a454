using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Xunit;

using LtfsMgmtSvcStub;
using PanelCommon;

namespace Tests
{
  public class PanelCommonTests
  {
    /// <summary>Names the tool stand-ins beside the test assembly as the format and check tools.</summary>
    private static LtfsTools ToolsInRegistry()
    {
      // Turns the assembly's CodeBase URI into a local path, then takes its directory.
      string strBin = Path.GetDirectoryName(new Uri(typeof(PanelCommonTests).Assembly.CodeBase).LocalPath);
      // Built with the full HKEY_LOCAL_MACHINE name, because CStandIn.SetValue strips that prefix
      // and its backslash.
      string strPanels = Registry.LocalMachine.Name + @"\Software\IBM\LTFS\Panels";
      CStandIn.SetValue(strPanels, "FormatExe", Path.Combine(strBin, "LtfsFormatStub.exe"));
      CStandIn.SetValue(strPanels, "CheckExe", Path.Combine(strBin, "LtfsCheckStub.exe"));
      return new LtfsTools();
    }

    [Fact]
    public void FormatPathCollectsTheResultLinesOfTheTool()
    {
      CStandIn.Reset(0);
      var roList = new ArrayList();
      string strMessage = "";
      Assert.True(ToolsInRegistry().KickFormatExe("E VOL777 Backup", ref roList, ref strMessage, "E"));
      Assert.StartsWith("Formatted volume VOL777 (Backup) in drive E:", (string)roList[0]);
      // Formatting the blank tape leaves exactly one generation.
      Assert.Single(CSimDrive.LoadAll()[0].Generations);
    }

    [Fact]
    public void CheckListPathCollectsTheGenerationsBetweenTheMarkers()
    {
      CStandIn.Reset(3);
      var roList = new ArrayList();
      string strMessage = "";
      Assert.True(ToolsInRegistry().KickCheckExeGetList("--rollback-list E", ref roList, ref strMessage, LtfsTools.CHECK_TYPE.ROLLBACK_LIST, "E"));
      // Three generations give three entries, in order, with generation 1 first.
      Assert.Equal(3, roList.Count);
      Assert.StartsWith("1 ", (string)roList[0]);
      Assert.False(CSimDrive.LoadAll()[0].RollbackPending);
    }

    [Theory]
    [InlineData("E", "The check found errors that were left uncorrected.")]
    [InlineData("Q", "The check stopped on an operational error.")]
    public void CheckToolExitCodesBecomeTheirMessages(string strLetter, string strExpected)
    {
      CStandIn.Reset(3);
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      roDrive.InconsistencyReason = 1;
      roDrive.Save();
      var roList = new ArrayList();
      string strMessage = "";
      // Both cases fail with an empty list; only the message differs, because E has a recorded
      // inconsistency and Q names no drive.
      Assert.False(ToolsInRegistry().KickCheckExeGetList("--media " + strLetter, ref roList, ref strMessage, LtfsTools.CHECK_TYPE.CHECK_MEDIA, strLetter));
      Assert.Equal(strExpected, strMessage);
      Assert.Empty(roList);
    }

    [Fact]
    public void DriveIsFoundByItsLetterInATableOfTwo()
    {
      CStandIn.Reset(3);
      LtfsMgmtSvcStub.Program.Main(new[] { "add-drive", "0.0.2.0", "F" });
      LtfsMgmtSvcStub.Program.Main(new[] { "insert", "0.0.2.0", "VOL002", "1" });
      var roInfo = new RegistryAccess.TAPE_VOLUME_INFO();
      Assert.True(RegistryAccess.GetTapeVolumeInfo("F", ref roInfo));
      Assert.Equal("VOL002", roInfo.volume_serial);
      Assert.Equal(2500000000000UL, roInfo.capacity);
      Assert.Equal("0.0.2.0", RegistryAccess.GetDeviceName("F"));
      Assert.False(RegistryAccess.GetTapeVolumeInfo("Q", ref roInfo));
      // The failed lookup resets volume_serial to "", although it held VOL002 before, and the
      // device name comes back empty.
      Assert.Equal("", roInfo.volume_serial);
      Assert.Equal("", RegistryAccess.GetDeviceName("Q"));
    }
  }
}

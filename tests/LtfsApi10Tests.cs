using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

using LtfsApi10;
using LtfsMgmtLib.Base;
using LtfsMgmtSvcStub;

namespace Tests
{
  public class LtfsApi10Tests
  {
    [Fact]
    public void ExampleMountsAndUnmountsInLeModeThenAssignsLoadsEjectsAndUnassigns()
    {
      CStandIn.Reset(2, false);
      // Blanks the letter of the drive entry that Reset laid out, so the example starts from an
      // unassigned drive and can give it F.
      Registry.LocalMachine.CreateSubKey(CSimDrive.DeviceTableKey + @"\Device0").SetValue("drive_letter", "");
      var roOut = new StringWriter();
      Console.SetOut(roOut);
      LtfsApi10Example.Program.Main(new[] { "0.0.1.0", "F" });
      // The earlier writer was not kept, so a fresh auto-flushing stdout writer takes its place.
      Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
      string strOut = roOut.ToString();
      foreach (string strStep in new[] { "LeMount F", "LeUnmount F", "Assign F", "Load F", "Eject F", "Unassign F" }) {
        Assert.Contains(strStep + ": rc=0 ", strOut);
      }
      Assert.Contains("letter=F  state=ONLINE", strOut);
      // Q names no drive, so the call fails, and its return code and LastError are both 60232.
      Assert.Contains("Load Q (no such drive): rc=60232 LastError=60232", strOut);
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      Assert.Equal("", roDrive.Letter);
      Assert.Equal(EDriveState.NO_MEDIUM, roDrive.DriveState);
      Assert.Equal(2, roDrive.AssignCount);
    }

    [Fact]
    public void ErrorReportOfTheServiceReachesLastErrorAndItsExitCode()
    {
      CStandIn.Reset(3, false);
      var roObj = new CLtfsObject();
      Assert.Equal(0, roObj.Initialize());
      // Frees letter E, so that G can be tried next.
      Assert.Equal(0, roObj.Unassign("E"));
      // The return value and LastError differ here: the call returns 2, while LastError holds the
      // service's code 60246.
      Assert.Equal(2, roObj.LeMount("G", "0.0.1.0", new[] { "bad" }));
      Assert.Equal(60246, roObj.LastError);
      Assert.Equal(60239, roObj.Assign("G", "9.9.9.9"));
      roObj.Terminate();
    }

    [Theory]
    [InlineData("10", "10", "B")]
    [InlineData("10MB", "10", "MiB")]
    [InlineData("2g", "2", "giB")]
    [InlineData("1.5GB", "1.5GB", "")]
    [InlineData("10", "10", "B", "  ")]
    public void ToInternalOptionSplitsTheSizeFilter(string strFilter, string strNumber, string strUnit, string strSerial = "")
    {
      var roOpt = CLtfsFormatOption.ToInternalOption(new CLtfsFormatOption { SizeFilter = strFilter, TapeSerialNumber = strSerial });
      Assert.Equal(strNumber, roOpt.SizeFilter);
      Assert.Equal(strUnit, roOpt.SizeFilterUnit);
      // In these cases validity follows only from whether a unit came out; a padded serial of
      // spaces still passes.
      Assert.Equal(strUnit != "", roOpt.IsValid);
    }

    [Theory]
    [InlineData("LTFS60232E No drive", 60232)]
    [InlineData("  LTFS14077I mounting", 14077)]
    [InlineData("ABC123E other product", 60241)]
    [InlineData("no code at all", 60241)]
    public void MessageCodesBecomeExitCodes(string strMsg, int nCode)
    {
      // Leading spaces are skipped; a text without an LTFS-prefixed code falls back to 60241.
      Assert.Equal(nCode, CLtfsObject.GetLtfsExitCode(new System.Exception(strMsg)));
    }

    [Fact]
    public void RollbackPendingDriveAllowsOnlyPerformAndCancel()
    {
      CStandIn.Reset();
      var roObj = new CLtfsObject();
      roObj.Initialize();
      // With nothing prepared, cancelling is refused with 60233.
      Assert.Equal(60233, roObj.CancelRollback("E"));
      Assert.Equal(0, roObj.PrepareRollback("E"));
      Assert.Equal(60233, roObj.Check("E"));
      // Generation 7 does not exist on the three-generation tape, so the call gives 60202, and the
      // drive stays pending.
      Assert.Equal(60202, roObj.PerformRollback("E", 7, false));
      Assert.Equal(0, roObj.CancelRollback("E"));
      Assert.Equal(0, roObj.Check("E"));
      // Assert.Equal on arrays also compares order, so the list must be exactly these three, in
      // this order.
      Assert.Equal(new[] { CLtfsObject.EMethodCode.Assign, CLtfsObject.EMethodCode.Load, CLtfsObject.EMethodCode.Unassign },
                   CLtfsObject.GetAvailableMethods(EDriveState.TAPE_LOADED));
      roObj.Terminate();
    }
  }
}

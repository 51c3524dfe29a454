using System;
using System.IO;
using Xunit;

using LtfsCmdLib;
using LtfsMgmtSvcStub;

namespace Tests
{
  public class LtfsCmdTests
  {
    /// <summary>Runs the command as its Program does, returning its exit code and what it printed.</summary>
    private static int Run(CLtfsCmd roCmd, out string strOut, params string[] astrArgs)
    {
      var roOut = new StringWriter();
      TextWriter roOldOut = Console.Out, roOldErr = Console.Error;
      Console.SetOut(roOut);
      // Out and error share one writer, so a message is found whichever stream it went to.
      Console.SetError(roOut);
      try {
        return roCmd.Run(astrArgs);
      }
      finally {
        Console.SetOut(roOldOut);
        Console.SetError(roOldErr);
        // Set in finally, so the captured text and the old streams come back even when Run throws.
        strOut = roOut.ToString();
      }
    }

    [Fact]
    public void DrivesPrintsTheTable()
    {
      CStandIn.Reset();
      string strOut;
      Assert.Equal(0, Run(new LtfsCmdDrives.CDrivesCmd(), out strOut));
      Assert.Matches(@"E\s+0\.0\.1\.0\s+SIM0010\s+ONLINE", strOut);
    }

    [Fact]
    public void FormatFormatsAndPrintsTheResults()
    {
      CStandIn.Reset(0);
      string strOut;
      // The letter is given as "E:", and the size filter as lowercase "10mb".
      Assert.Equal(0, Run(new LtfsCmdFormat.CFormatCmd(), out strOut, "E:", "/S", "VOL009", "-n", "Backup", "/SF", "10mb", "/E"));
      Assert.Contains("The format is complete.", strOut);
      Assert.Contains("Formatted volume VOL009 (Backup)", strOut);
      // As the output shows, "10mb" is printed as 10miB: the unit's case is kept and "iB" is
      // added.
      Assert.Contains("SF=10miB", strOut);
      Assert.Equal(LtfsMgmtLib.Base.EDriveState.NO_MEDIUM, CSimDrive.LoadAll()[0].DriveState);
    }

    [Fact]
    public void UnformatMakesTheTapeBlank()
    {
      CStandIn.Reset();
      string strOut;
      Assert.Equal(0, Run(new LtfsCmdUnformat.CUnformatCmd(), out strOut, "E", "/LW"));
      Assert.Contains("The unformat is complete.", strOut);
      Assert.Contains("long erase", strOut);
      Assert.Empty(CSimDrive.LoadAll()[0].Generations);
    }

    [Fact]
    public void CheckRepairsAnInconsistentVolume()
    {
      CStandIn.Reset();
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      // A nonzero reason makes the first check report a repair; the second check then proves the
      // repair was saved.
      roDrive.InconsistencyReason = 1;
      roDrive.Save();
      string strOut;
      Assert.Equal(0, Run(new LtfsCmdCheck.CCheckCmd(), out strOut, "E"));
      Assert.Contains("The volume was inconsistent and has been repaired.", strOut);
      Assert.Equal(0, Run(new LtfsCmdCheck.CCheckCmd(), out strOut, "E"));
      Assert.Contains("The volume is consistent.", strOut);
    }

    [Fact]
    public void RollbackListsThenRollsBackAndErases()
    {
      CStandIn.Reset(3);
      string strOut;
      Assert.Equal(0, Run(new LtfsCmdRollback.CRollbackCmd(), out strOut, "E", "/L"));
      // Matches a line that starts with generation 3 followed by a four-digit year.
      Assert.Matches(@"(?m)^3\s+\d{4}-", strOut);
      // Listing alone leaves no rollback pending.
      Assert.False(CSimDrive.LoadAll()[0].RollbackPending);
      Assert.Equal(0, Run(new LtfsCmdRollback.CRollbackCmd(), out strOut, "E", "/G", "2", "/E"));
      CSimDrive roDrive = CSimDrive.LoadAll()[0];
      // Rolling back to 2 with /E leaves two generations, and the tape ends up mounted again.
      Assert.Equal(2, roDrive.Generations.Count);
      Assert.True(roDrive.Mounted);
    }

    [Fact]
    public void ServiceErrorIsPrintedAndBecomesTheExitCode()
    {
      CStandIn.Reset();
      string strOut;
      // The exit code equals the number in the printed LTFS60232E message.
      Assert.Equal(60232, Run(new LtfsCmdCheck.CCheckCmd(), out strOut, "Q"));
      Assert.Contains("LTFS60232E", strOut);
    }

    /// <summary>
    /// The cases are an unknown option, /G together with /L, /E alone, no drive, and two drives.
    /// </summary>
    [Theory]
    [InlineData("E /X")]
    [InlineData("E /G 1 /L")]
    [InlineData("E /E")]
    [InlineData("/L")]
    [InlineData("E F /L")]
    public void MistakenRollbackArgumentsPrintTheMessageAndTheHelp(string strArgs)
    {
      string strOut;
      Assert.NotEqual(0, Run(new LtfsCmdRollback.CRollbackCmd(), out strOut, strArgs.Split(' ')));
      Assert.Matches("LTFS602(37|40)E", strOut);
      Assert.Contains("Usage: LtfsCmdRollback", strOut);
    }

    [Theory]
    [InlineData("/S", "abc", false)]
    [InlineData("/S", "ABC12", false)]
    [InlineData("/S", "ABC123", true)]
    [InlineData("/SF", "10KB", true)]
    [InlineData("/SF", "1.5GB", false)]
    [InlineData("/SF", "10TB", false)]
    public void FormatPatternsOfSerialAndSizeFilter(string strOpt, string strValue, bool flgValid)
    {
      var roCmd = new LtfsCmdFormat.CFormatCmd();
      roCmd.SetupArgParser();
      Assert.Equal(flgValid, roCmd.ArgParser.Parse(new[] { "E", strOpt, strValue }, roCmd.ArgErrMsgs));
      // A failed parse leaves exactly one error message; a good one leaves none.
      Assert.Equal(flgValid ? 0 : 1, roCmd.ArgErrMsgs.Count);
    }
  }
}

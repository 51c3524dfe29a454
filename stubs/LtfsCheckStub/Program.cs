// Stand-in for the check tool that PanelCommon's LtfsTools starts, acting on the drives of the
// management stand-in. Not the real tool. Exit codes: 0 no error left, 4 errors left uncorrected,
// 8 operational error.
// Usage: LtfsCheckStub.exe [--quiet|--trace] <drive letter>     checks and repairs the volume
//        LtfsCheckStub.exe [--quiet|--trace] --rollback-list <L>  prints the generations
//        LtfsCheckStub.exe [--quiet|--trace] --media <L>          reads the medium, repairs nothing
using System;
using System.Linq;
using LtfsApi10;
using LtfsMgmtSvcStub;

namespace LtfsCheckStub
{
  public static class Program
  {
    private const int UNCORRECTED = 4;
    private const int OPERATIONAL_ERROR = 8;

    public static int Main(string[] args)
    {
      string[] astrArgs = args.Where(s => s != "--quiet" && s != "--trace").ToArray();
      string strLetter = astrArgs.Last();
      if (astrArgs[0] == "--media") {
        CSimDrive roDrive = CSimDrive.LoadAll().FirstOrDefault(d => d.Letter == strLetter && d.Mounted);
        if (roDrive == null) {
          Console.WriteLine("LTFS11224E No mounted medium in drive {0}.", strLetter);
          return OPERATIONAL_ERROR;
        }
        Console.WriteLine("LTFS11223I Checking the medium in drive {0}.", strLetter);
        Console.WriteLine("LTFS16023I Volume serial: {0}", roDrive.VolumeSerial);
        Console.WriteLine("LTFS16024I Volume name: {0}", roDrive.VolumeName);
        Console.WriteLine("LTFS16025I Generations: {0}, current: {1}", roDrive.Generations.Count, roDrive.CurrentGeneration);
        Console.WriteLine("LTFS16026I Consistent: {0}", roDrive.InconsistencyReason == 0 ? "yes" : "no");
        return roDrive.InconsistencyReason == 0 ? 0 : UNCORRECTED;
      }

      var roObj = new CLtfsObject();
      int nRet = roObj.Initialize();
      int nExit = 0;
      if (nRet == 0 && astrArgs[0] == "--rollback-list") {
        nRet = roObj.PrepareRollback(strLetter);
        if (nRet == 0) {
          Console.WriteLine(new string('-', 75));
          foreach (CLtfsRollbackPoint roPoint in roObj.RollbackPoints) {
            Console.WriteLine("{0,-11} {1}", roPoint.Generation, roPoint.DateTime);
          }
          Console.WriteLine("close: {0} generations", roObj.RollbackPoints.Length);
          nRet = roObj.CancelRollback(strLetter);
        }
      } else if (nRet == 0) {
        nRet = roObj.Check(strLetter);
        if (nRet == 0) {
          foreach (object roLine in roObj.OperationResult.Results) {
            Console.WriteLine(roLine);
          }
          nExit = roObj.OperationResult.Status == "FAIL" ? UNCORRECTED : 0;
        }
      }
      roObj.Terminate();
      if (nRet != 0) {
        Console.WriteLine("LTFS{0}E The check failed.", nRet);
        return OPERATIONAL_ERROR;
      }
      return nExit;
    }
  }
}

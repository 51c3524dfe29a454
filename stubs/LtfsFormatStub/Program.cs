// Stand-in for the format tool that PanelCommon's LtfsTools starts: formats the tape in a drive of
// the management stand-in and prints each result line after the code LTFS15013I. Not the real tool.
// Usage: LtfsFormatStub.exe [--quiet|--trace] <drive letter> [serial [volume name]]
using System;
using System.Linq;
using LtfsApi10;

namespace LtfsFormatStub
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      string[] astrArgs = args.Where(s => s != "--quiet" && s != "--trace").ToArray();
      var roOpt = new CLtfsFormatOption();
      roOpt.TapeSerialNumber = astrArgs.Length > 1 ? astrArgs[1] : "";
      roOpt.TapeVolumeName = astrArgs.Length > 2 ? astrArgs[2] : "";
      var roObj = new CLtfsObject();
      int nRet = roObj.Initialize();
      if (nRet == 0) {
        nRet = roObj.Format(astrArgs[0], roOpt);
      }
      if (nRet != 0) {
        Console.WriteLine("LTFS{0}E The format failed.", nRet);
      }
      foreach (object roLine in roObj.OperationResult.Results) {
        Console.WriteLine("LTFS15013I {0}", roLine);
      }
      roObj.Terminate();
      return nRet == 0 ? 0 : 1;
    }
  }
}

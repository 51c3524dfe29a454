/*
 * Runs a check of the drive named by a single drive-letter argument. When Check returns zero, it
 * prints the timestamp, a status line and each entry of OperationResult.Results.
 */
using System;
using LtfsCmdLib;
using LtfsMgmtLib.Base;
using LtfsMgmtRes.Properties;

namespace LtfsCmdCheck
{
    public class CCheckCmd : CLtfsCmd
    {
        public override void SetupArgParser()
        {
            // Register Drive letter argument.
            ArgParser.SetArgHandler("", HandleArg_DriveLetterOnly);
        }

        public override System.Collections.Generic.IEnumerable<string> HelpText
        {
            get
            {
                return new string[]
                {
                    GetHelpLine(StringResources.cmdCheck_Help_Summary),
                    GetHelpLine(StringResources.cmdCheck_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdCheck_Help_Description)
                };
            }
        }

        protected override int ExecuteCmd()
        {
            var ret = Check(m_strDriveLetter);
            // A nonzero code from Check is passed back unchanged, and nothing is printed.
            if (ret != 0)
                return ret;

            Console.WriteLine($"{StringResources.formCheck_Date_Label} {OperationResult.TimeStamp}");

            var status = OperationResult.Status;
            // The status is a string compared with enum names. Any value other than SUCCESS or
            // WARNING prints the failure line.
            if (status.Equals(ECheckStatus.SUCCESS.ToString()))
                Console.WriteLine(StringResources.formCheck_Status_Consistent);
            else if (status.Equals(ECheckStatus.WARNING.ToString()))
                Console.WriteLine(StringResources.formCheck_Status_Repaired);
            else
                Console.WriteLine(StringResources.formCheck_Status_Fail);

            foreach (var result in OperationResult.Results)
                Console.WriteLine(result.ToString());

            // This is always zero here, because nonzero codes returned earlier.
            return ret;
        }
    }
}

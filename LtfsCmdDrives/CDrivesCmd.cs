/*
 * Prints the LTFS drives as a console table: a header row and separator, then one row for each
 * drive with its letter, address, serial and state. CDrivesCmd fills in the CLtfsCmd base by
 * needing no drive letter, giving three help lines and registering a handler for the no-argument
 * case. ExecuteCmd does the listing, and its return value is the command's result code.
 */
using System;
using System.Collections.Generic;
using LtfsCmdLib;
using LtfsApi10;
using LtfsMgmtRes.Properties;

namespace LtfsCmdDrives
{
    public class CDrivesCmd : CLtfsCmd
    {
        // Implementation of CLtfsCmd abstract
        public override bool IsDriveLetterRequired
        {
            get { return false; }
        }

        public override IEnumerable<string> HelpText 
        {
            get
            {
                return new string[]
                {
                    GetHelpLine(StringResources.cmdDrives_Help_Summary),
                    GetHelpLine(StringResources.cmdDrives_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdDrives_Help_Description)
                };
            }
        }

        public override void SetupArgParser()
        {
            // No option to parse
            ArgParser.SetArgHandler("", HandleArg_NoArg);
        }

        protected override int ExecuteCmd()
        {
            int iResult = 0;
            Object[] drives = Drives;
            string format;

            if (drives == null)
            {
                // A null drive list gives LastError as the result when it is zero or more, and 1
                // otherwise. For example, LastError 3 gives 3, and LastError -2 gives 1.
                iResult = (LastError >= 0) ? LastError : 1;
            }
            else
            {
                // The header and every drive row use one format string, so the columns line up.
                format = StringResources.cmdDrives_Line_Format;
                Console.WriteLine(String.Format(format,
                                                StringResources.cmdDrives_Header_Assigned, 
                                                StringResources.cmdDrives_Header_Address, 
                                                StringResources.cmdDrives_Header_Serial, 
                                                StringResources.cmdDrives_Header_Status)
                                  );
                Console.WriteLine(StringResources.cmdDrives_Header_Separator);
                foreach (var drive in drives)
                {
                    // Drives comes back as Object[], so any entry that is not a CLtfsDrive is
                    // skipped without output.
                    CLtfsDrive oDrive = drive as CLtfsDrive;

                    if (oDrive != null)
                    {
                        Console.WriteLine(String.Format(format, 
                                                oDrive.DriveLetter,
                                                oDrive.DriveAddress, 
                                                oDrive.DriveSerial, 
                                                oDrive.DriveState.ToString()
                                  ));
                    }
                } 
            }
            return iResult;
        }
    }
}

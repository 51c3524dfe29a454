/*
 * Calls PanelCommon's registry, misc and tool methods for one drive and prints what each returns.
 * Main first reads the drive's state, volume and drive data, then writes the drive's device-table
 * entry and the device count back, then prints the mutex names, the local time and an error text,
 * and ends with four tool runs. The tool runs share one list and one message string, which Print
 * writes out and empties after each run.
 */
using System;
using System.Collections;
using System.Text;
using PanelCommon;

namespace PanelCommonExample
{
    /// <summary>
    /// Example caller of PanelCommon: prints a drive's registry data, rewrites its table entry,
    /// prints the Misc values, then runs the registry-named format and check tools on the drive.
    /// Usage: PanelCommonExample.exe &lt;drive letter&gt; [format tool options [check tool options]]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The first argument is required: with no arguments args[0] throws
        /// IndexOutOfRangeException. The return is 0 whatever the calls return.
        /// </summary>
        public static int Main(string[] args)
        {
            string drive_letter = args[0];

            var state = RegistryAccess.DRIVE_STATE.RESET;
            var volume = new RegistryAccess.TAPE_VOLUME_INFO();
            var drive = new RegistryAccess.DRIVE_INFO();
            Console.WriteLine("GetDriveState: {0} {1}", RegistryAccess.GetDriveState(drive_letter, ref state), state);
            Console.WriteLine("GetTapeVolumeInfo: {0} serial={1} name={2} uuid={3} used={4} free={5} capacity={6}",
                RegistryAccess.GetTapeVolumeInfo(drive_letter, ref volume), volume.volume_serial, volume.volume_name,
                volume.uuid, volume.used_space, volume.free_space, volume.capacity);
            Console.WriteLine("GetDriveInfo: {0} id={1} serial={2} firmware={3}",
                RegistryAccess.GetDriveInfo(drive_letter, ref drive), drive.id, drive.serial, drive.firmware);
            Console.WriteLine("GetDeviceName: {0}", RegistryAccess.GetDeviceName(drive_letter));

            // Rewrites the drive's own entry and the count, as a panel that edits the table does.
            int num_of_devices;
            RegistryAccess.ReadNumOfDevices(out num_of_devices);
            for (int i = 0; i < num_of_devices; i++)
            {
                int host, bus, target, lun;
                StringBuilder letter;
                // Only entries that read successfully and carry the given letter are written, and
                // they are written back with the very values just read.
                if (RegistryAccess.ReadDeviceX(i, out host, out bus, out target, out lun, out letter) && letter.ToString() == drive_letter)
                {
                    Console.WriteLine("WriteDeviceX({0}): {1}", i, RegistryAccess.WriteDeviceX(i, host, bus, target, lun, drive_letter));
                }
            }
            // The count read above is written back unchanged.
            Console.WriteLine("WriteNumOfDevices({0}): {1}", num_of_devices, RegistryAccess.WriteNumOfDevices(num_of_devices));

            Console.WriteLine("Mutex names: {0} {1} {2}", Misc.GetPanelMutexName(drive_letter),
                Misc.GetPropertiesMutexName(drive_letter), Misc.GetEjectMutexName(drive_letter));
            var time = new Misc.SYSTEMTIME();
            Misc.GetLocalTime(ref time);
            Console.WriteLine("Local time: {0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", time.wYear, time.wMonth, time.wDay, time.wHour, time.wMinute, time.wSecond);
            Console.Write("Error text of 2: {0}", Misc.GetErrorMessage(2));

            var tools = new LtfsTools();
            var list = new ArrayList();
            string message = "";
            // Missing options default to the bare drive letter, so with the one argument E the
            // rollback call gets "--rollback-list E" and the media call "--media E".
            string format_options = args.Length > 1 ? args[1] : drive_letter;
            string check_options = args.Length > 2 ? args[2] : drive_letter;
            Print("KickFormatExe", tools.KickFormatExe(format_options, ref list, ref message, drive_letter), list, ref message);
            // KickCheckExe is not given the list, and the previous Print emptied it, so no list
            // lines are printed for this call.
            Print("KickCheckExe", tools.KickCheckExe(check_options, ref message, drive_letter), list, ref message);
            Print("KickCheckExeGetList ROLLBACK_LIST", tools.KickCheckExeGetList("--rollback-list " + check_options, ref list, ref message,
                LtfsTools.CHECK_TYPE.ROLLBACK_LIST, drive_letter), list, ref message);
            Print("KickCheckExeGetList CHECK_MEDIA", tools.KickCheckExeGetList("--media " + check_options, ref list, ref message,
                LtfsTools.CHECK_TYPE.CHECK_MEDIA, drive_letter), list, ref message);
            return 0;
        }

        /// <summary>
        /// Prints the result and the message, then each list line indented, then empties both so
        /// the next call's output does not mix with this one's; the foreach casts each element to
        /// string, so an element of another type throws InvalidCastException.
        /// </summary>
        private static void Print(string what, bool result, ArrayList list, ref string message)
        {
            Console.WriteLine("{0}: {1} {2}", what, result, message);
            foreach (string line in list)
            {
                Console.WriteLine("  {0}", line);
            }
            list.Clear();
            message = "";
        }
    }
}

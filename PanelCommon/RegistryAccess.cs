/*
 * Reads and writes the Windows registry values that describe attached tape devices and the
 * settings of the panel programs, under two HKEY_LOCAL_MACHINE roots plus one HKEY_CLASSES_ROOT
 * key. The service root holds a device table and log settings, and the application root holds
 * executable names, version strings and display options. Every method is static and follows one
 * shape: build a key path from the constants, open the key, read or write named values, and close
 * the key in a finally block; most failures are also reported through LogReport. Device entries
 * are subkeys Device0 to Device(N-1), where N is the NumOfDevices value. The per-drive getters
 * first map a drive letter to such an index with GetDeviceIndex, then open that entry a second
 * time to read its values. The boolean methods signal failure with false, and the string getters
 * return an empty string or null instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace PanelCommon
{
    /// <summary>
    /// No field holds state between calls, so each method reopens its key. A device entry can
    /// therefore change between a drive-letter lookup and the read that follows it, because the two
    /// are separate opens of the registry.
    /// </summary>
    public class RegistryAccess
    {
        // Key
        private const string key_service = @"SYSTEM\CurrentControlSet\services\LtfsMgr";
        /// <summary>
        /// The application root and the service root above are both opened from HKEY_LOCAL_MACHINE.
        /// The service root carries DeviceTable and Log. This root carries Libraries, Main, Panels,
        /// Version and Product.
        /// </summary>
        private const string key_application = @"Software\IBM\LTFS";

        // Sub-key
        private const string subkey_device_table = @"DeviceTable";
        /// <summary>
        /// Subkey names are joined to one of the two roots with a backslash. For example, the
        /// device table path is the service root followed by \DeviceTable.
        /// </summary>
        private const string subkey_fsd = @"FSD";
        private const string subkey_fsdusr = @"usrfsdrv";
        private const string subkey_log = @"Log";
        private const string subkey_main = @"Main";
        private const string subkey_tool = @"Tools";
        private const string subkey_lib = @"Libraries";
        private const string subkey_panel = @"Panels";
        private const string subkey_version = @"Version";
        private const string subkey_product = @"Product";

        // Context
        private const string context_num_device = "NumOfDevices";
        /// <summary>
        /// Prefix of the per-device subkeys. The zero-based index follows it directly, with no
        /// separator or padding, so device 2 is DeviceTable\Device2 and device 10 is
        /// DeviceTable\Device10.
        /// </summary>
        private const string context_device = "Device";
        private const string context_host = "host";
        private const string context_bus = "bus";
        private const string context_target = "target";
        private const string context_lun = "lun";
        private const string context_volume_serial = "volume_serial";
        private const string context_volume_name = "volume_name";
        private const string context_uuid = "UUID";
        private const string context_used_space = "used_space";
        private const string context_free_space = "free_space";
        private const string context_capacity = "capacity";
        private const string context_drive_state = "drive_state";
        private const string context_drive_ID = "ID";
        private const string context_drive_serial = "DriveSerial";
        private const string context_drive_firmware = "DriveFirmware";
        /// <summary>
        /// Only this value links a device entry to a caller: GetDeviceIndex and GetDeviceName
        /// compare it to the caller's letter with a case-sensitive string comparison, so the stored
        /// form and the passed form must match exactly.
        /// </summary>
        private const string context_drive_letter = "drive_letter";
        private const string context_inconsistency_reason = "inconsistency_reason";
        private const string context_eventlog_level = "EventLogLevel";
        private const string context_logfile_level = "LogFileLevel";
        private const string context_logview_level = "LogViewLevel";
        private const string context_logfile_name = "LogFileName";
        private const string context_kernel = "KernelModeFSD";
        private const string context_usr = "FilesystemFSD";
        private const string context_ltfs_exe = "LtfsExe";
        private const string context_work_dir = "WorkDirectory";
        private const string context_backend = "Backend";
        private const string context_drive_interface = "DriveInterface";
        private const string context_config_panel = "ConfigPanel";
        private const string context_check_exe = "CheckExe";
        private const string context_check_panel = "CheckPanel";
        private const string context_rollback_panel = "RollbackPanel";
        private const string context_version_panel = "VersionPanel";
        private const string context_load_panel = "LoadPanel";
        private const string context_info_center = "InfoCenter";
        /// <summary>
        /// Block size candidates and RecentLogLevel are read as string arrays, so they are expected
        /// as multi-string registry values.
        /// </summary>
        private const string context_block_size = "BlockSizeCandidate";
        private const string context_recent_logs = "NumRecentEventLogs";
        private const string context_recent_log_level = "RecentLogLevel";
        private const string context_media_presence = "MediaPresence";
        private const string context_login_user = "LoginUser";
        private const string context_format_exe = "FormatExe";
        private const string context_ltfs = "LTFS";
        private const string context_libltfs = "LibLTFS";
        private const string context_format = "Format";
        private const string context_license = "License";
        private const string context_name = "Name";
        private const string context_copyright = "Copyright";

        /// <summary>
        /// This path is relative to HKEY_CLASSES_ROOT, not HKEY_LOCAL_MACHINE. Its unnamed default
        /// value holds the command line registered for opening http links, which GetWebBrowser
        /// trims down to the quoted program path.
        /// </summary>
        private const string key_default_browser = @"http\shell\open\command";

        /// <summary>
        /// GetTapeVolumeInfo fills this from one Device entry. Because it is a struct, it is passed
        /// by ref so the caller's copy is updated in place, and ClearInfo resets it whenever the
        /// lookup or the read fails.
        /// </summary>
        public struct TAPE_VOLUME_INFO
        {
            public string volume_serial;        // Tape serial number
            public string volume_name;            // volume label
            public string uuid;                    // UUID
            /// <summary>
            /// The space figures are read with Convert.ToUInt64, so a missing value becomes 0 and a
            /// negative stored DWORD throws OverflowException, which fails the whole read.
            /// </summary>
            public UInt64 used_space;            // used space
            public UInt64 free_space;            // free space
            public UInt64 capacity;                // capacity

            /// <summary>
            /// Resets to empty strings and zeros rather than null, so the string fields can be used
            /// after a failed read without a null check.
            /// </summary>
            public void ClearInfo()
            {
                volume_serial = "";
                volume_name = "";
                uuid = "";
                used_space = 0;
                free_space = 0;
                capacity = 0;
            }
        }

        /// <summary>
        /// GetDriveState casts the numeric drive_state value to this type by position, with no
        /// range check. For example, 0 gives RESET, 3 gives LTFS_MEDIA and 9 gives MEDIA_EJECTING.
        /// </summary>
        public enum DRIVE_STATE : int
        {
            RESET,
            NO_MEDIA,
            NO_LTFS_MEDIA,
            LTFS_MEDIA,
            LTFS_WRITE_PROTECTED,
            LTFS_READ_ONLY,
            LTFS_UNFORMATTED,
            LTFS_INCONSISTENT,
            MEDIA_LOADING,
            MEDIA_EJECTING,

            /// <summary>
            /// With the implicit numbering, MAX_ICON is 10, which equals the number of states
            /// listed above it.
            /// </summary>
            MAX_ICON,
        }

        /// <summary>
        /// Mirrors the numeric inconsistency_reason value of a device entry. A missing value reads
        /// as 0, which is CONSISTENT.
        /// </summary>
        public enum INCONSISTENCY_REASON : int
        {
            CONSISTENT = 0,
            EOD_MISSING = 1,
        }

        /// <summary>
        /// GetDriveInfo fills these fields one at a time, in the order id, serial, firmware. If a
        /// read fails partway, the fields set before it keep their new values.
        /// </summary>
        public struct DRIVE_INFO
        {
            public string id;
            public string serial;
            public string firmware;
        }


        #region Device Table

        /// <summary>
        /// Get the device table
        /// </summary>
        /// <param name="name">Sub-key name</param>
        /// <param name="buffer">The buffer to store the device table</param>
        /// <returns>true for success</returns>
        public static bool ReadDeviceTable(string name, out string buffer)
        {
            // Reads one value that sits directly under DeviceTable, named by the caller, rather
            // than a value inside a Device subkey.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();

            try
            {
                path.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // A missing DeviceTable key makes OpenSubKey return null, so this line throws
                // NullReferenceException and the catch below handles it. A missing value yields
                // the empty default. A value that is not a string throws InvalidCastException.
                buffer = (string)reg_key.GetValue(name, "");
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, string.Format("ReadDeviceTable: key={0}\\{1}, name={2}, value={3}", key_service, subkey_device_table, name, buffer));
            }
            catch (Exception e)
            {
                // On any failure the out value is set to empty, so callers never receive null from
                // this method and learn of the error from the false result.
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_DeviceTable_1, name, e.Message));
                buffer = "";
                return false;
            }
            finally
            {
                // reg_key is still null when OpenSubKey threw or found no key. The null check
                // keeps the finally block from throwing a second exception over the original
                // outcome.
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Get the number of device info
        /// </summary>
        /// <param name="val">The buffer to store the number of device info</param>
        /// <returns>true for success</returns>
        public static bool ReadNumOfDevices(out int val)
        {
            // NumOfDevices is the count N of Device subkeys. GetDeviceIndex, GetDeviceName and
            // DeleteDeviceAll all loop over indices 0 to N-1 using the value read here.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();

            try
            {
                path.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // Convert.ToInt32 turns a missing value (null) into 0, so an absent count succeeds
                // with zero devices. Only a missing key or data that cannot be converted takes the
                // failure path.
                val = Convert.ToInt32(reg_key.GetValue(context_num_device));
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, string.Format("ReadNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_NumOfDevices_1, e.Message));
                // The out parameter must be assigned on every exit path. Setting it to 0 makes
                // callers that ignore the result run their loops zero times.
                val = 0;
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Update the number of device info
        /// </summary>
        /// <param name="val">The number of device info</param>
        /// <returns>true for success</returns>
        public static bool WriteNumOfDevices(int val)
        {
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();

            try
            {
                path.AppendFormat(@"{0}\{1}", key_service, subkey_device_table);
                // The second argument opens the key for writing, because SetValue on a read-only
                // key throws UnauthorizedAccessException. Unlike WriteDeviceX, this does not
                // create DeviceTable, so a missing key returns false.
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString(), true);
                // Passing an int stores a DWORD, the kind that ReadNumOfDevices converts back.
                // Writing under HKEY_LOCAL_MACHINE normally needs administrative rights, and being
                // denied takes the catch path.
                reg_key.SetValue(context_num_device, val);
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, string.Format("WriteNumOfDevices: {0}", val.ToString()));
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_WRITE_FAILURE, String.Format(Properties.Resources.RegistryAccess_NumOfDevices_1, e.Message));
                val = 0;
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the device#x info
        /// </summary>
        /// <param name="x">device number</param>
        /// <param name="host">The buffer to store a host number</param>
        /// <param name="bus">The buffer to store a bus number</param>
        /// <param name="target">The buffer to store a target number</param>
        /// <param name="lun">The buffer to store a lun number</param>
        /// <param name="letter">The buffer to store a drive letter</param>
        /// <returns>true for success</returns>
        public static bool ReadDeviceX(int x, out int host, out int bus, out int target, out int lun, out StringBuilder letter)
        {
            RegistryKey reg_key = null;
            // Builds the entry path, for example ...\DeviceTable\Device0 for x = 0. x is not
            // checked against NumOfDevices, so an index past the table fails only because its key
            // is missing.
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, x);
            // letter is created before the try block, so it is an empty builder, never null, when
            // the read fails.
            letter = new StringBuilder();

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, path.ToString());
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // Each address part goes through Convert.ToInt32, so a missing host, bus, target
                // or lun value reads as 0 instead of failing. A missing Device key or data that
                // cannot be converted sends control to the catch block.
                host = Convert.ToInt32(reg_key.GetValue(context_host));
                bus = Convert.ToInt32(reg_key.GetValue(context_bus));
                target = Convert.ToInt32(reg_key.GetValue(context_target));
                lun = Convert.ToInt32(reg_key.GetValue(context_lun));
                // The empty default makes an entry without a drive letter read as an empty string,
                // which cannot match a non-empty letter in GetDeviceName.
                letter.Append(reg_key.GetValue(context_drive_letter, "").ToString());
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_ReadDeviceX, x, e.Message));
                // Setting every address part to -1 marks the failure. This keeps it apart from the
                // 0 that a merely missing value produces.
                host = -1;
                bus = -1;
                target = -1;
                lun = -1;
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the device#x info
        /// </summary>
        /// <param name="x">device number</param>
        /// <param name="host">host number</param>
        /// <param name="bus">bus number</param>
        /// <param name="target">target number</param>
        /// <param name="lun">lun number</param>
        /// <param name="letter">drive letter</param>
        /// <returns>true for success</returns>
        public static bool WriteDeviceX(int x, int host, int bus, int target, int lun, string letter)
        {
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, x);

            try
            {
                // CreateSubKey opens the entry for writing and creates DeviceTable and DeviceN if
                // they are absent, so this can add a device. It does not change NumOfDevices: an
                // index at or above that count is not visited by the readers that loop 0 to N-1
                // until the count is raised with WriteNumOfDevices.
                reg_key = Registry.LocalMachine.CreateSubKey(path.ToString());
                // Values are written one at a time, so if a later SetValue throws, the earlier
                // ones stay written and the entry is left partly updated. The ints are stored as
                // DWORDs and letter as a string. A null letter makes SetValue throw, which returns
                // false.
                reg_key.SetValue(context_host, host);
                reg_key.SetValue(context_bus, bus);
                reg_key.SetValue(context_target, target);
                reg_key.SetValue(context_lun, lun);
                reg_key.SetValue(context_drive_letter, letter);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_WRITE_FAILURE, String.Format(Properties.Resources.RegistryAccess_WriteDeviceX, x, host, bus, target, lun, e.Message));
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the element related to the device#x info
        /// </summary>
        /// <param name="x">device number</param>
        /// <returns>true for success</returns>
        private static bool DeleteDeviceX(int x)
        {
            // In this class only DeleteDeviceAll calls this. No key handle is opened here, which
            // is why there is no finally block to close one.
            StringBuilder sub_key = new StringBuilder();
            sub_key.AppendFormat(@"{0}\{1}\{2}{3}", key_service, subkey_device_table, context_device, x);

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, string.Format("DeleteDeviceX: subkey={0}", sub_key.ToString()));
                // DeleteSubKeyTree removes DeviceN and everything beneath it. It throws when the
                // subkey does not exist, so deleting an index that is already gone returns false.
                Registry.LocalMachine.DeleteSubKeyTree(sub_key.ToString());
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_DELETE_FAILURE, String.Format(Properties.Resources.RegistryAccess_DeleteDeviceX, x, sub_key.ToString(), e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the elements related to the device#x info
        /// </summary>
        /// <returns>true for success</returns>
        public static bool DeleteDeviceAll()
        {
            // Deletes Device0 to Device(N-1) in order and stops at the first failure. With N = 3
            // and Device1 already missing, Device0 is removed, Device1 fails, and Device2 is left
            // in place. NumOfDevices itself is never changed here.
            int num_of_devices;

            // If the count cannot be read, nothing is deleted and the method returns false.
            if (!ReadNumOfDevices(out num_of_devices)) return false;

            for (int i = 0; i < num_of_devices; i++)
            {
                if (!DeleteDeviceX(i)) return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the volume info
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <param name="info">The buffer to store the volume info</param>
        /// <returns>true for success</returns>
        public static bool GetTapeVolumeInfo(string drive_letter, ref TAPE_VOLUME_INFO info)
        {
            // Resolving the letter first means a letter with no matching entry clears info and
            // returns false before any value is read.
            int index = 0;
            if (!GetDeviceIndex(drive_letter, ref index)) {                         // Get a device index for the target tape.
                info.ClearInfo();
                return false;
            }

            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, path.ToString());
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // The string values are read with ToString, so a missing volume_serial,
                // volume_name or UUID throws NullReferenceException and the whole read fails. The
                // numeric values below read as 0 when missing instead.
                info.volume_serial = reg_key.GetValue(context_volume_serial).ToString();
                info.volume_name = reg_key.GetValue(context_volume_name).ToString();
                info.uuid = reg_key.GetValue(context_uuid).ToString();
                info.used_space = Convert.ToUInt64(reg_key.GetValue(context_used_space));
                info.free_space = Convert.ToUInt64(reg_key.GetValue(context_free_space));
                info.capacity = Convert.ToUInt64(reg_key.GetValue(context_capacity));
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_OTHERS, String.Format(PanelCommon.Properties.Resources.RegistryAccess_GetTapeVolumeInfo, index, e.Message));
                // Clearing here discards any fields already assigned above, so a failed call
                // leaves empty defaults and never a mix of new and old data.
                info.ClearInfo();
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the drive info
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <param name="info">The buffer to store the drive info</param>
        /// <returns>true for success</returns>
        public static bool GetDriveInfo(string drive_letter, ref DRIVE_INFO info)
        {
            // Unlike GetTapeVolumeInfo, failures do not reset info. A letter with no device leaves
            // it untouched, and a failure partway leaves the fields read so far updated.
            int index = 0;
            if (!GetDeviceIndex(drive_letter, ref index))                           // Get a device index for the target tape.
            {
                return false;
            }

            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, path.ToString());
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // ToString on a missing value throws, so ID, DriveSerial and DriveFirmware must
                // all be present for the method to return true.
                info.id = reg_key.GetValue(context_drive_ID).ToString();
                info.serial = reg_key.GetValue(context_drive_serial).ToString();
                info.firmware = reg_key.GetValue(context_drive_firmware).ToString();
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_GetTapeVolumeInfo, index, e.Message));
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a index to the device info
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <param name="index">The buffer to store the target index</param>
        /// <returns>true for success</returns>
        private static bool GetDeviceIndex(string drive_letter, ref int index)
        {
            // A linear scan: reads NumOfDevices, then opens Device0, Device1 and so on until one
            // entry's drive_letter equals the argument. The first match wins, so if two entries
            // share a letter the lower index is returned. For example, with N = 3 and the letter
            // only in Device2, two entries are checked and rejected before index becomes 2.
            int num_of_devices;

            if (!ReadNumOfDevices(out num_of_devices)) return false;

            for (int i = 0; i < num_of_devices; i++)
            {
                RegistryKey reg_key = null;
                StringBuilder path = new StringBuilder(key_service);
                path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, i);

                try
                {
                    reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                    // The missing-value default is an empty string, so an entry without a letter
                    // only matches an empty argument. A null argument never matches, because any
                    // string compares greater than null.
                    if (reg_key.GetValue(context_drive_letter, "").ToString().CompareTo(drive_letter) == 0)
                    {
                        index = i;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // A missing or unreadable entry ends the whole search with false, even when a
                    // later index would match. GetDeviceName, by contrast, skips such entries and
                    // keeps looking.
                    LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_GetDeviceIndex, i, e.Message));
                    return false;
                }
                finally
                {
                    // The finally block also runs on the early return true above, so the entry's
                    // key is closed on a match as well.
                    if (reg_key != null)
                    {
                        reg_key.Close();
                    }
                }
            }

            // Reached when N is 0 or no entry matches. index is left as the caller set it, and
            // only the false result signals the miss.
            return false;
        }

        /// <summary>
        /// Gets the drive state
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <param name="state">The buffer to store the drive state</param>
        /// <returns>true for success</returns>
        public static bool GetDriveState(string drive_letter, ref DRIVE_STATE state)
        {
            int index = 0;
            if (!GetDeviceIndex(drive_letter, ref index))                           // Get a device index for the target tape.
            {
                return false;
            }

            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, path.ToString());
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // The value passes through Convert.ToUInt32 before the enum cast. A missing value
                // gives 0, which is RESET, with true. A negative DWORD throws OverflowException
                // and fails. Numbers past MAX_ICON are cast without a check.
                state = (DRIVE_STATE)Convert.ToUInt32(reg_key.GetValue(context_drive_state));
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_GetTapeVolumeInfo, index, e.Message));
                // state is a ref parameter, so on this path and on the failed lookup above it
                // keeps whatever value the caller passed in.
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Gets the device name from specified drive letter
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <returns>device name</returns>
        public static string GetDeviceName(string drive_letter)
        {
            // Unlike the index-based getters, this walks every entry through ReadDeviceX and
            // ignores entries that fail to read. It returns the address of the first entry whose
            // drive letter matches.
            int num_of_devices;
            string name = "";

            if (ReadNumOfDevices(out num_of_devices))
            {
                for (int i = 0; i < num_of_devices; i++)
                {
                    int host, bus, target, lun;
                    StringBuilder letter;

                    if (ReadDeviceX(i, out host, out bus, out target, out lun, out letter))
                    {
                        if (letter.ToString().CompareTo(drive_letter) == 0)
                        {
                            return string.Format("{0}.{1}.{2}.{3}", host, bus, target, lun);
                        }
                    }
                }
            }
            // Reached when the count cannot be read or no entry matches. The empty string is the
            // not-found result, and a failure message naming the letter is logged.
            LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_DeviceName, drive_letter));
            return name;
        }

        /// <summary>
        /// Gets the reason why inconsistency happend
        /// </summary>
        /// <param name="drive_letter">A drive letter</param>
        /// <param name="inconsistency_reason">The buffer to store the reason</param>
        /// <returns>true for success</returns>
        public static bool GetInconsistencyReason(string drive_letter, ref INCONSISTENCY_REASON inconsistency_reason)
        {
            int index = 0;
            if (!GetDeviceIndex(drive_letter, ref index))                           // Get a device index for the target tape.
            {
                return false;
            }

            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder(key_service);
            path.AppendFormat(@"\{0}\{1}{2}", subkey_device_table, context_device, index);

            try
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_SUCCESS, path.ToString());
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // A missing value converts to 0, which gives CONSISTENT with true. Other numbers
                // are cast without a check, and a negative DWORD throws OverflowException into the
                // general catch.
                inconsistency_reason = (INCONSISTENCY_REASON)Convert.ToUInt32(reg_key.GetValue(context_inconsistency_reason));
            }
            catch (NullReferenceException)
            {
                // Only a null reg_key can raise NullReferenceException in this try block, so this
                // branch means the Device key could not be opened. It logs a fixed message without
                // exception text.
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_InconsistencyReason_1);
                return false;
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, string.Format(Properties.Resources.RegistryAccess_InconsistencyReason_2, e.Message));
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }

            return true;
        }

        #endregion



        #region Log Setting

        /// <summary>
        /// Gets the maximum log level
        /// </summary>
        /// <param name="log_level">The buffer to store the max log level</param>
        /// <returns>true for success</returns>
        public static bool GetMaxLogLevel(out int log_level)
        {
            // Unlike the other readers, this method sends no failure to LogReport. The error is
            // visible only through the false result.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();

            // QUIET is the floor for the result and is also what the caller gets when the read
            // fails, because log_level is assigned before the try block.
            log_level = LogReport.QUIET;
            try
            {
                path.AppendFormat(@"{0}\{1}", key_service, subkey_log);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                int eventlog_level, logfile_level, logview_level;
                // Each level is read as a boxed int, so a stored value that is not a DWORD throws
                // InvalidCastException and the method returns false. A missing value counts as 0.
                // The result is the largest of QUIET and the three levels, e.g. levels 1, 4 and 3
                // give 4.
                if (log_level < (eventlog_level = (int)reg_key.GetValue(context_eventlog_level, 0))) log_level = eventlog_level;
                if (log_level < (logfile_level = (int)reg_key.GetValue(context_logfile_level, 0))) log_level = logfile_level;
                if (log_level < (logview_level = (int)reg_key.GetValue(context_logview_level, 0))) log_level = logview_level;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the log file name including full path
        /// </summary>
        /// <returns>log file name</returns>
        public static string GetLogFileName()
        {
            // Missing value and missing key give different paths. A missing LogFileName value
            // returns the empty default without an error. A missing Log key or a non-string value
            // is logged and also returns empty.
            string path;
            RegistryKey reg_key = null;
            StringBuilder full_path = new StringBuilder();

            try
            {
                full_path.AppendFormat(@"{0}\{1}", key_service, subkey_log);
                reg_key = Registry.LocalMachine.OpenSubKey(full_path.ToString());
                path = (string)reg_key.GetValue(context_logfile_name, "");
            }
            catch (Exception e)
            {
                // The failure is logged as the raw exception text, with no resource message around
                // it.
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, e.Message);
                return "";
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }

            return path;
        }
        #endregion


        #region For MenuBar

        /// <summary>
        /// Gets Device Interface combobox
        /// </summary>
        /// <returns>combobox selection</returns>
        public static string GetDriveInterface()
        {
            // Reads DriveInterface from Libraries under the application root. The cast to string
            // means a missing value returns null, not the initial empty string. The empty string
            // comes back only when the key is missing or the value is not a string.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string selection = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_lib);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                selection = (string)reg_key.GetValue(context_drive_interface);
            }
            catch (NullReferenceException)
            {
                // NullReferenceException here comes from reg_key being null, that is, an absent
                // Libraries key. The initial empty selection is returned.
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_DriveInterface_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_DriveInterface_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return selection;
        }

        /// <summary>
        /// Gets a LTFS executable name
        /// </summary>
        /// <returns>A LTFS executable name</returns>
        public static string GetLtfsExe()
        {
            // Reads LtfsExe from Main. It returns null when the value is absent, and an empty
            // string when Main is absent or the value is not a string.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string selection = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                selection = (string)reg_key.GetValue(context_ltfs_exe);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_LtfsExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_LtfsExe_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return selection;
        }

        /// <summary>
        /// Gets a Work directory
        /// </summary>
        /// <returns>A Work directory</returns>
        public static string GetWorkDirectory()
        {
            // Reads WorkDirectory from Main, with the same outcomes: the stored text, null for a
            // missing value, or empty for a missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string selection = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                selection = (string)reg_key.GetValue(context_work_dir);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_WorkDirectory_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_WorkDirectory_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return selection;
        }

        #endregion



        #region Connection Configuration setting

        /// <summary>
        /// Gets a Backend combobox
        /// </summary>
        /// <returns>combobox selection</returns>
        public static string GetBackend()
        {
            // There are three outcomes: the stored string, null when the Backend value is absent,
            // or the fixed fallback below when the Main key is absent. A non-string value takes
            // the general catch and returns empty, not the fallback.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string selection = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_main);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                selection = (string)reg_key.GetValue(context_backend);
            }
            catch (NullReferenceException)
            {
                // The fallback applies only to a missing key, because a missing value makes the
                // cast yield null without throwing.
                selection = "scsilib";
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_Backend_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_Backend_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return selection;
        }


        /// <summary>
        /// Gets a Config panel executable name
        /// </summary>
        /// <returns>A  Config panel executable name</returns>
        public static string GetConfigPanel()
        {
            // Reads ConfigPanel from Panels. It returns null for a missing value, and an empty
            // string for a missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string selection = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                selection = (string)reg_key.GetValue(context_config_panel);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_ConfigPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_ConfigPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return selection;
        }

        #endregion



        #region File Copy page

        /// <summary>
        /// Gets a MediaPresence
        /// </summary>
        /// <returns>A MediaPresence</returns>
        public static bool GetMediaPresence()
        {
            // Any non-zero value counts as present, so a DWORD of 1 gives true. A missing value
            // converts to 0 and gives false, and so does every failure, so false alone cannot tell
            // absence from an error.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            bool media_presence = false;

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // Convert.ToInt32 also accepts numeric text, so a string "1" gives true. Text such
                // as "yes" throws FormatException, is logged, and returns false.
                media_presence = Convert.ToInt32(reg_key.GetValue(context_media_presence)) != 0;
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_MediaPresence_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_MediaPresence_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return media_presence;
        }

        /// <summary>
        /// Gets a login user
        /// </summary>
        /// <returns>A login user</returns>
        public static string GetLoginUser()
        {
            // Reads LoginUser from Panels. It returns null for a missing value, and an empty
            // string for a missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string login = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                login = (string)reg_key.GetValue(context_login_user);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_LoginUser_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_LoginUser_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return login;
        }

        #endregion



        #region Panel configuration

        /// <summary>
        /// Gets a Format executable name
        /// </summary>
        /// <returns>A Format executable name</returns>
        public static string GetFormatExe()
        {
            // Uses ToString rather than a cast, so any value kind is returned as text and a
            // missing value throws NullReferenceException, leaving the empty default. The other
            // executable getters through GetInfoCenter read their Panels values the same way.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_format_exe).ToString();
            }
            catch (NullReferenceException)
            {
                // This branch catches both a missing Panels key and a missing FormatExe value,
                // because either one leaves a null to dereference.
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_FormatExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_FormatExe_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Check executable name
        /// </summary>
        /// <returns>A Check executable name</returns>
        public static string GetCheckExe()
        {
            // Returns the CheckExe value from Panels as text, or empty when the key or the value
            // is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_check_exe).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_CheckExe_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_CheckExe_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Check panel executable name
        /// </summary>
        /// <returns>A Check panel executable name</returns>
        public static string GetCheckPanel()
        {
            // Returns the CheckPanel value from Panels as text, or empty when the key or the value
            // is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_check_panel).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_CheckPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_CheckPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Rollback panel executable name
        /// </summary>
        /// <returns>A Rollback panel executable name</returns>
        public static string GetRollbackPanel()
        {
            // Returns the RollbackPanel value from Panels as text, or empty when the key or the
            // value is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_rollback_panel).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_RollbackPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_RollbackPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Check other versions panel executable name
        /// </summary>
        /// <returns>A Check other versions panel executable name</returns>
        public static string GetVersionPanel()
        {
            // Returns the VersionPanel value from Panels as text, or empty when the key or the
            // value is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_version_panel).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Media load panel executable name
        /// </summary>
        /// <returns>A Media load panel executable name</returns>
        public static string GetLoadPanel()
        {
            // Returns the LoadPanel value from Panels as text, or empty when the key or the value
            // is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_load_panel).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_LoadPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_LoadPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Information Center executable name
        /// </summary>
        /// <returns>A Information Center executable name</returns>
        public static string GetInfoCenter()
        {
            // Returns the InfoCenter value from Panels as text, or empty when the key or the value
            // is missing.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string exe = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                exe = reg_key.GetValue(context_info_center).ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return exe;
        }

        /// <summary>
        /// Gets a Block size candidate to be set
        /// </summary>
        /// <returns>A Block size candidate</returns>
        public static string[] GetBlockSizeCandidate()
        {
            // Returns null when the Panels key is missing, when the value is missing, or when it
            // is not a multi-string, so callers must check for null before iterating the array.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string[] list = null;

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                // The cast succeeds only for multi-string data, which GetValue returns as
                // string[]. A plain string value throws InvalidCastException and leaves list null.
                list = (string[])reg_key.GetValue(context_block_size);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, PanelCommon.Properties.Resources.RegistryAccess_VersionPanel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_VersionPanel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the path of web browser
        /// </summary>
        /// <returns>A path of web browser</returns>
        public static string GetWebBrowser()
        {
            // Reads the command line registered for http links under HKEY_CLASSES_ROOT and keeps
            // only the text between its first two double quotes.
            RegistryKey reg_key = null;
            string exe = "";

            int s, e;

            try
            {
                reg_key = Registry.ClassesRoot.OpenSubKey(key_default_browser);
                // An empty name reads the key's default value. If that value is missing, ToString
                // throws NullReferenceException and exe stays empty for the trimming below.
                exe = reg_key.GetValue("").ToString();
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, PanelCommon.Properties.Resources.RegistryAccess_WebBrowser_1);
            }
            catch (Exception ex)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_WebBrowser_2, ex.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }

            // Suppose the command is "C:\Apps\browser.exe" "%1". Then s = 0 and e = 20, and
            // Substring(1, 19) returns C:\Apps\browser.exe. With no quote at all, s is -1, the
            // second search starts at 0 and also gives -1, and exe is returned unchanged.
            s = exe.IndexOf('\"');
            e = exe.IndexOf('\"', s + 1);
            // Both quotes must be found. A single quote leaves e at -1, and the full command line,
            // or the empty string after a failed read, is returned as it is.
            if (s != -1 && e != -1)
            {
                exe = exe.Substring(s + 1, e - s - 1);
            }
            return exe;
        }

        /// <summary>
        /// Gets the number of recent event logs to be displayed
        /// </summary>
        /// <returns>the number of recent event logs</returns>
        public static int GetNumRecentEventLogs()
        {
            // A missing value converts to 0. A string such as "20" converts to 20. Text that is
            // not a number takes the general catch and returns 0, the same as a missing Panels
            // key.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            int number = 0;

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                number = Convert.ToInt32(reg_key.GetValue(context_recent_logs));
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, PanelCommon.Properties.Resources.RegistryAccess_RecentLogs_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_RecentLogs_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return number;
        }

        /// <summary>
        /// Gets the display format of recent log event
        /// </summary>
        /// <returns>The display format</returns>
        public static string[] GetRecentLogLevel()
        {
            // The same multi-string read as GetBlockSizeCandidate: the array, or null on any
            // missing key, missing value or wrong value kind.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string[] list = null;

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_panel);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                list = (string[])reg_key.GetValue(context_recent_log_level);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, PanelCommon.Properties.Resources.RegistryAccess_RecentLogLevel_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(PanelCommon.Properties.Resources.RegistryAccess_RecentLogLevel_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return list;
        }

        #endregion



        #region Version option

        /// <summary>
        /// Gets the ltfs version
        /// </summary>
        /// <returns>The ltfs version</returns>
        public static string GetLtfsVersion()
        {
            // Version strings come from the Version key under the application root. These getters
            // cast to string, so a missing value returns null and a missing key returns empty.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string version = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                version = (string)reg_key.GetValue(context_ltfs);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_LtfsVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_LtfsVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return version;
        }

        /// <summary>
        /// Gets the library version
        /// </summary>
        /// <returns>The library version</returns>
        public static string GetLibraryVersion()
        {
            // Reads LibLTFS from Version. It returns null for a missing value, and empty for a
            // missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string version = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                version = (string)reg_key.GetValue(context_libltfs);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_LibraryVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_LibraryVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return version;
        }


        /// <summary>
        /// Gets the format version
        /// </summary>
        /// <returns>the format version</returns>
        public static string GetFormatVersion()
        {
            // Reads Format from Version. It returns null for a missing value, and empty for a
            // missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string version = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                version = (string)reg_key.GetValue(context_format);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return version;
        }

        /// <summary>
        /// Gets the license
        /// </summary>
        /// <returns>the license</returns>
        public static string GetLicense()
        {
            // Reads License from the Version key. It returns null for a missing value, and empty
            // for a missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string version = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_version);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                version = (string)reg_key.GetValue(context_license);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return version;
        }


        /// <summary>
        /// Gets the product info
        /// </summary>
        /// <returns>the product info</returns>
        public static string GetProductName()
        {
            // Reads Name from the Product key under the application root. It returns null for a
            // missing value, and empty for a missing key or a non-string value.
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string name = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_product);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                name = (string)reg_key.GetValue(context_name);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return name;
        }

        /// <summary>
        /// Gets the copyright
        /// </summary>
        /// <returns>the copyright</returns>
        public static string GetProductCopyright()
        {
            RegistryKey reg_key = null;
            StringBuilder path = new StringBuilder();
            string copyright = "";

            try
            {
                path.AppendFormat(@"{0}\{1}", key_application, subkey_product);
                reg_key = Registry.LocalMachine.OpenSubKey(path.ToString());
                copyright = (string)reg_key.GetValue(context_copyright);
            }
            catch (NullReferenceException)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, Properties.Resources.RegistryAccess_FormatVersion_1);
            }
            catch (Exception e)
            {
                LogReport.Send((UInt16)LogReport.MessageId.REG_READ_FAILURE, String.Format(Properties.Resources.RegistryAccess_FormatVersion_2, e.Message));
            }
            finally
            {
                if (reg_key != null)
                {
                    reg_key.Close();
                }
            }
            return copyright;
        }
        #endregion
    }
}

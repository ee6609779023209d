/*
 * Reads hardware identifiers through WMI and drive free space through DriveInfo. GetKey joins the
 * motherboard serial, the first processor ID and the volume serial of the first ready drive into a
 * key string. CheckDiskSpace picks the folder that matters for the running program type and grades
 * its free space against the warning and error thresholds from settings.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Models;
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Models;
using System.IO;
using System.Management;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Helpers
{
    public static class HardwareHelper
    {
        private static long GetTotalFreeSpace(string driveName)
        {
            foreach (var item in DriveInfo.GetDrives())
            {
                if (item.IsReady == true)
                    if (item.Name.ToLower() == driveName.ToLower())
                        return item.TotalFreeSpace;
            }
            // Returned when no ready drive matches the given root name.
            return -1;
        }

        public static long GetPathTotalFreeSpace(string path)
        {
            if (!Path.IsPathRooted(path))
                path = Path.Combine(Application.StartupPath, path);

            // Takes the first three characters as the drive root, so D:\Images gives D:\, which is
            // then matched against DriveInfo.Name ignoring case; a path shorter than three
            // characters throws.
            return GetTotalFreeSpace(path.Substring(0, 3));
        }

        /// <summary>
        /// Hardware hash code
        /// </summary>
        /// <param name="v">1: older version/ 2: newer version</param>
        /// <returns></returns>
        public static HardwareModel GetKey(int v = 2)
        {
            HardwareModel hardware = new HardwareModel
            {
                HDVolumID = GetVolumeSerial(GetFirstDrive()),
                MotherBoardID = GetMotherID(),
                ProcessorID = GetCPUID()
            };

            if (v == 1)
                hardware.Key = hardware.ProcessorID + VersionHelper.KeyConst + hardware.MotherBoardID;
            else
                hardware.Key = hardware.MotherBoardID + VersionHelper.KeyConst + hardware.ProcessorID.Substring(13) + hardware.ProcessorID.Substring(1, 4) + hardware.HDVolumID + hardware.ProcessorID.Substring(4, 4);

            return hardware;
        }

        public static DiskCheckResult CheckDiskSpace()
        {
            var result = new DiskCheckResult();

            string path = GeneralSettingsHelper.CapturedImagesFolderPath;
            if (VersionHelper.Version == VersionType.CapturingProgram)
                path = GeneralSettingsHelper.DatabaseDirectory;

            result.FreeSpace = GetPathTotalFreeSpace(path);
            // Error is tested first, so a value below both thresholds reports Error. The -1 from
            // an unmatched drive also lands here whenever ErrorDiskFreeSpace is -1 or more.
            if (result.FreeSpace <= GeneralSettingsHelper.ErrorDiskFreeSpace)
                result.Status = FreeSpaceStatus.Error;
            else if (result.FreeSpace <= GeneralSettingsHelper.WarningDiskFreeSpace)
                result.Status = FreeSpaceStatus.Warning;

            return result;
        }

        private static string GetFirstDrive()
        {
            string ds = "";
            foreach (var item in DriveInfo.GetDrives())
            {
                if (item.IsReady == true)
                {
                    ds = item.RootDirectory.ToString();
                    break;
                }
            }

            // Turns a root such as C:\ into C, because GetVolumeSerial adds the colon itself; with
            // no ready drive the result stays empty.
            if (ds.EndsWith(":\\"))
                ds = ds.Substring(0, ds.Length - 2);
            return ds;
        }

        private static string GetVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            disk.Get();

            string volumeSerial = DataFormat.GetString(disk["VolumeSerialNumber"]);
            disk.Dispose();
            return volumeSerial;
        }

        private static string GetCPUID()
        {
            string cpuInfo = "";
            ManagementClass mc = new ManagementClass(@"win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                // Takes the first processor instance with a non-empty ID, so on a multi-socket
                // machine later processors are ignored.
                cpuInfo = DataFormat.GetString(mo?.Properties["processorID"]?.Value);
                if (!string.IsNullOrEmpty(cpuInfo))
                    break;
            }
            return cpuInfo;
        }

        private static string GetMotherID()
        {
            string serial = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection information = searcher.Get();
            foreach (ManagementObject obj in information)
            {
                serial = (string)obj["SerialNumber"];
                if (!string.IsNullOrEmpty(serial))
                    break;
            }

            return serial;
        }
    }
}

/*
 * Builds a machine key from hardware identifiers read through WMI: the volume serial of the first
 * ready drive, the baseboard serial number and the processor ID. GetKey gathers all three first.
 * It then joins them with VersionHelper.KeyConst in one of two layouts chosen by the version
 * argument, so the same machine yields a different key per version.
 */
using BELNEREN.Core.Models;
using System.IO;
using System.Management;

namespace BELNEREN.Core.Helpers
{
    public static class HardwareHelper
    {
        public static HardwareModel GetKey(int v = 1)
        {
            HardwareModel info = new HardwareModel
            {
                HDVolumID = getVolumeSerial(getFirstDrive()),
                MotherBoardID = getMotherID(),
                ProcessorID = getCPUID()
            };
            // Version 1 uses only the processor and motherboard IDs. Any other value of v takes
            // the version 2 layout, which also mixes in the volume serial and slices of the
            // processor ID, and so expects that ID to be at least 13 characters long.
            if (v == 1)
            {
                // Version 1
                info.Key = info.ProcessorID + VersionHelper.KeyConst + info.MotherBoardID;
            }
            else
            {
                //Version 2
                info.Key =
                    info.MotherBoardID + VersionHelper.KeyConst
                    + info.ProcessorID.Substring(13)
                    + info.ProcessorID.Substring(1, 4)
                    + info.HDVolumID
                    + info.ProcessorID.Substring(4, 4);
            }

            return info;
        }

        private static string getFirstDrive() {
            string res = "";
            // check first available HD
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                {
                    res = drive.RootDirectory.ToString();
                    break;
                }
            }
            // Turns a root such as "C:\" into "C", which getVolumeSerial wraps back into the
            // device ID "C:". When no drive is ready, the empty string is passed on.
            if (res.EndsWith(":\\"))
                res = res.Substring(0, res.Length - 2);

            return res;
        }

        private static string getVolumeSerial(string drive)
        {
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            disk.Get();
            string res = DataFormat.GetString(disk["VolumeSerialNumber"]);
            disk.Dispose();
            return res;
        }

        private static string getCPUID()
        {
            string mbInfo = "";
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                mbInfo = DataFormat.GetString(mo?.Properties["processorID"]?.Value);
                // The first processor that reports a non-empty ID is used, and any further
                // instances are ignored.
                if (!string.IsNullOrEmpty(mbInfo))
                    break;
            }
            return mbInfo;
        }

        private static string getMotherID()
        {
            string mbInfo = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection information = searcher.Get();
            foreach (ManagementObject obj in information)
            {
                mbInfo = (string) obj["SerialNumber"];
                if (!string.IsNullOrEmpty(mbInfo))
                    break;
            }
            return mbInfo;
        }
    }
}

/*
 * Wraps common file operations so that most of them report failure as a return value (false, null
 * or 0) rather than an exception. CreateFile makes missing parent folders and an empty file, and
 * the writers build on it: WriteFileContent overwrites an existing file as UTF-8 or calls
 * CreateFile with content, which creates the file and then writes through WriteFileContent's
 * overwrite branch. ReadFileContent creates a missing file holding its default text. The class
 * also copies files in fixed-size chunks, returns file sizes, builds unique paths under the user's
 * application data folder and formats byte counts.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BELNEREN.Core.Helpers
{
    public static class FileHelper
    {
        #region File Functions

        public static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {

            }
        }

        public static bool CreateFile(string filePath)
        {
            try
            {
                // An existing file is left as it is and counts as success, so its content is kept.
                if (File.Exists(filePath))
                {
                    return true;
                }

                string directoryPath = Path.GetDirectoryName(filePath);

                // A bare file name has an empty directory part, so no folder needs to be made.
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // The stream is disposed at once so the file is not held open; the result is an
                // empty file.
                using (File.Create(filePath))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public static bool CreateFile(string filePath, string defaultContent)
        {
            try
            {
                // The file exists by the time WriteFileContent runs, so it takes its overwrite
                // branch and does not call back here.
                if (CreateFile(filePath))
                {
                    return WriteFileContent(filePath, defaultContent);
                }

            }
            catch
            {
            }

            return false;
        }

        public static string ReadFileContent(string filePath, string defaultData = "")
        {
            // A missing file is created holding the default, and the default is returned without
            // being read back; an existing file is read outside any try, so read errors reach the
            // caller.
            if (File.Exists(filePath))
            {
                return File.ReadAllText(filePath);
            }
            else
            {
                CreateFile(filePath, defaultData);
                return defaultData;
            }
        }

        public static bool WriteFileContent(string filePath, string content)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.WriteAllText(filePath, content, System.Text.Encoding.UTF8);
                    return true;
                }

                // For a missing file, CreateFile first makes it empty and then writes through the
                // branch above.
                return CreateFile(filePath, content);
            }
            catch
            {
            }

            return false;
        }

        public static byte[] ReadFileContentAsBytes(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static bool WriteBitmapFile(string filePath, Bitmap img)
        {
            try
            {
                // The format is not chosen from the file extension.
                img.Save(filePath);
                return true;
            }
            catch
            {
            }

            return false;
        }

        public static bool CopyFileContent(string sourcePath, string destinationPath)
        {
            try
            {
                // 2^19 = 524,288 bytes, used as the read chunk and as each stream's buffer size.
                int bufferLength = (int)Math.Pow(2, 19);
                byte[] buffer = new byte[bufferLength];

                // FileShare.None keeps other openers off both files during the copy;
                // FileMode.Create overwrites an existing destination.
                using (var fsSource = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.None, bufferLength))
                using (var br = new BinaryReader(fsSource, System.Text.Encoding.UTF8))
                using (FileStream fsDestination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferLength))
                using (BinaryWriter bw = new BinaryWriter(fsDestination, System.Text.Encoding.UTF8))
                {
                    int readLength;
                    while (true)
                    {
                        // Read may return fewer bytes than asked, so only readLength bytes are
                        // written; 0 marks the end of the source.
                        readLength = br.Read(buffer, 0, bufferLength);
                        if (readLength == 0)
                        {
                            break;
                        }

                        bw.Write(buffer, 0, readLength);
                    }
                }

                return true;
            }
            catch
            {
            }
            return false;
        }

        public static long FileSize(string filePath)
        {
            try
            {
                // A missing file and a failure both give 0, the same as an empty file.
                if (!File.Exists(filePath))
                {
                    return 0;
                }

                FileInfo fi = new FileInfo(filePath);

                return fi.Length;
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Unlike the string overload, this overwrites or creates in one call and reports no
        /// result.
        /// </summary>
        public static void WriteFileContent(string filePath, byte[] data)
        {
            try
            {
                File.WriteAllBytes(filePath, data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the path is produced: the parent folder is created if missing, but the file itself
        /// is not.
        /// </summary>
        public static string CreateApplicationDataRandomFile(string parentDirecory = "WelvazaApps", string extention = ".xyz")
        {
            var appdata = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var fullDir = Path.Combine(appdata, parentDirecory);
            if (!Directory.Exists(fullDir))
            {
                Directory.CreateDirectory(fullDir);
            }

            // A new GUID plus the extension gives a name that will not repeat.
            var fileName = Guid.NewGuid().ToString() + extention;

            return Path.Combine(fullDir, fileName);
        }

        /// <summary>
        /// A byte count as text in the largest unit that keeps the number at 1 or more, with one
        /// decimal: 512 gives "512 B", 1536 gives "1.5 KB", 13207024435 gives "12.3 GB".
        /// </summary>
        public static string BytesToString(long byteCount)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (byteCount == 0)
            {
                return "0 " + units[0];
            }

            // A negative count is sized by its magnitude and the sign is restored at the end, so
            // -1536 gives "-1.5 KB".
            long bytes = Math.Abs(byteCount);
            // The base-1024 logarithm picks the unit: for 1536 it is about 1.06, floored to 1, so
            // KB; the index is capped at the last unit, EB.
            int place = Math.Min(units.Length - 1, (int)Math.Floor(Math.Log(bytes, 1024)));
            double number = Math.Round(bytes / Math.Pow(1024, place), 1);
            // The invariant culture keeps the decimal point a dot in every locale.
            return (Math.Sign(byteCount) * number).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + units[place];
        }

        #endregion File Functions
    }
}

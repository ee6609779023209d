/*
 * Tracks the path of the opened file and keeps a working copy of it at
 * VersionHelper.WorkingFilePath, where reads and writes happen. SetFilePath records the path,
 * notifies listeners and by default copies the opened file into the working copy. Saving copies
 * the working copy back out, and IsFileChanged compares the two files by MD5. The asynchronous
 * methods run file work on a thread-pool task, swallow its exceptions and report through a
 * callback.
 */
using BELNEREN.Core.Extensions;
using System;
using System.Threading.Tasks;

namespace BELNEREN.Core.Helpers
{
    public static class WorkingFileHelper
    {
        public static string FilePath { get; private set; }
        public static event EventHandler FilePathChanged;

        public static bool SetFilePath(string newFilePath, bool copyToWorkingFile = true)
        {
            FilePath = newFilePath;
            // The event fires with the new path as sender before the copy, so listeners see the
            // change even if InitFile then fails.
            FilePathChanged?.Invoke(FilePath, EventArgs.Empty);
            if (copyToWorkingFile)
                return WorkingFileHelper.InitFile();
            return true;
        }

        private static bool InitFile()
        {
            // The working folder may not exist yet (first open on a new machine).
            FileHelper.CreateFile(VersionHelper.WorkingFilePath);
            return FileHelper.CopyFileContent(FilePath, VersionHelper.WorkingFilePath);
        }

        public static bool SaveFileTo(string filePath)
        {
            return FileHelper.CopyFileContent(VersionHelper.WorkingFilePath, filePath);
        }

        public static async void SaveFileToAsync(string filePath, Action<bool> callback)
        {
            bool isok = false;
            await Task.Run(() =>
            {
                try
                {
                    isok = WorkingFileHelper.SaveFileTo(filePath);
                }
                catch(Exception)
                {

                }
            });
            // isok stays false when the copy throws, so the callback gets false for both a failed
            // save and a thrown one.
            callback?.Invoke(isok);
        }
        
        private static async void ReadFileContentAsync(Action<string> callback)
        {
            string res = "";
            await Task.Run(() =>
            {
                try
                {
                    res = FileHelper.ReadFileContent(VersionHelper.WorkingFilePath, "");
                }
                catch(Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            });
            // When the read throws, the callback receives an empty string.
            callback?.Invoke(res);
        }

        /// <summary>
        /// الأدخال غير متزامن في الملف
        /// </summary>
        public static async Task WriteFileContentAsync(string content, Action callback)
        {
            await Task.Run(() =>
            {
                try
                {
                    FileHelper.WriteFileContent(VersionHelper.WorkingFilePath, content);
                }
                catch (Exception)
                {

                }
            });
            callback?.Invoke();
        }

        public static void ReadFileContentAsync<T>(Action<T> callback)
        {
            // Reads the working copy as text, then deserializes it from JSON into T before calling
            // back.
            ReadFileContentAsync(async (string s) =>
            {
                if(callback != null)
                {
                    callback?.Invoke(await s.FromJsonAsync<T>());
                }
            });
        }

        public static bool IsFileChanged()
        {
            try
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return false;
                }
                string openedFileMd5 = FilePath?.FileMD5();
                string workingFileMd5 = VersionHelper.WorkingFilePath?.FileMD5();
                // Any difference in MD5 counts as a change. An empty FilePath or a hashing error
                // reports no change.
                if (!openedFileMd5.Equals(workingFileMd5))
                {
                    return true;
                }
            }
            catch(Exception exc)
            {
                DebugLogHelper.LogException(exc);
            }
            return false;
        }
    }
}

/*
 * Keeps application settings in one dictionary keyed by SettingOption. The dictionary is read from
 * a JSON file the first time Settings is used and written back after every Set. Get turns a stored
 * object into the requested type and returns the given default on any failure. Loading and saving
 * share one lock, and a main file that was read or written is copied to a backup file that loading
 * falls back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;

namespace BELNEREN.Core.Helpers
{
    public static class AppSettingsHelper
    {
        private static object lockObject = new object();

        private static Dictionary<SettingOption, object> sets = null;
        /// <summary>
        /// LoadSettings never returns null, so the first read caches a dictionary and all later
        /// reads and Set calls work on that same instance.
        /// </summary>
        public static Dictionary<SettingOption, object> Settings
        {
            get
            {
                if (sets == null)
                {
                    sets = LoadSettings();
                }

                return sets;
            }
        }

        public static bool Exists(SettingOption option)
        {
            if (Settings == null || Settings.Count == 0)
            {
                return false;
            }

            return Settings.Keys.Contains(option);
        }
        /// <summary>
        /// Enums are parsed from the value's text, so a stored number or member name both work.
        /// Primitives and strings go through Convert.ChangeType, so a stored 5 of another numeric
        /// type becomes an int 5. Any other T is read as JSON from the value's text.
        /// </summary>
        public static T Get<T>(SettingOption option, T defaultValue = default)
        {
            try
            {
                if (Exists(option))
                {
                    var valueObj = Settings[option];
                    if (valueObj != null && valueObj != DBNull.Value)
                    {
                        if (typeof(T).IsEnum)
                        {
                            return (T)Enum.Parse(typeof(T), valueObj.ToString());
                        }
                        if (typeof(T).IsPrimitive || typeof(T) == typeof(string))
                        {
                            valueObj = Convert.ChangeType(valueObj, typeof(T));
                            return (T)valueObj;
                        }
                        return valueObj.ToString().FromJson<T>();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Null or DBNull entries, missing keys and any conversion exception, such as an
            // unknown enum name, all end here.
            return defaultValue;
        }

        /// <summary>
        /// The save writes before its first await, so when no save is pending Set returns after the
        /// file write; otherwise it returns at once and the pending save picks the change up.
        /// </summary>
        public static void Set(SettingOption option, object value)
        {
            if (Exists(option))
            {
                Settings[option] = value;
            }
            else
            {
                Settings.Add(option, value);
            }
            SaveSettings();
        }

        private static Dictionary<SettingOption, object> LoadSettings()
        {
            lock (lockObject)
            {
                // Falls back to the backup file when the main file is missing or empty, and to an
                // empty set when both fail. Only a main file that was read is copied to the backup.
                var set = VersionHelper.SettingsFilePath.FromJsonFile<Dictionary<SettingOption, object>>();
                if (set == null || set.Count <= 0)
                {
                    set = VersionHelper.SettingsBackupFilePath.FromJsonFile<Dictionary<SettingOption, object>>();
                }
                else
                {
                    TryTakeBackup();
                }
                if (set == null)
                {
                    set = new Dictionary<SettingOption, object>();
                }
                return set;
            }
        }

        /// <summary>
        /// Counts save requests: only the request that raises it to 1 writes, and later requests
        /// only raise it, so after the 500 ms pause a count above 1 leads to one more save.
        /// </summary>
        private static int isWriting = 0;
        private static async void SaveSettings()
        {
            isWriting++;
            
            if (isWriting == 1)
            {
                // Copies the settings so the file gets a fixed snapshot even if Set changes the
                // shared dictionary during the write.
                var set = new Dictionary<SettingOption, object>(Settings);
                lock (lockObject)
                {
                    var saved = false;
                    var tryCount = 0;
                    // Tries up to 100 writes; if all fail, the loop ends unsaved and no backup is
                    // taken.
                    do
                    {
                        saved = VersionHelper.SettingsFilePath.ToJsonFile(set);
                        tryCount++;
                        if(!saved && tryCount>=100)
                        {
                            break;
                        }
                    } while (!saved);

                    if (saved)
                    {
                        TryTakeBackup();
                    }
                }
                await Task.Delay(500);

                if (isWriting > 1)
                {
                    isWriting = 0;
                    SaveSettings();
                }

                isWriting = 0;
            }
        }

        /// <summary>
        /// Copies only when the main file's FileHelper.FileSize is above 50, the backup can be
        /// created and the two MD5 hashes differ, so an unchanged backup is not rewritten; errors
        /// are ignored.
        /// </summary>
        private static void TryTakeBackup()
        {
            
            try
            {
                var settingsFileSize = FileHelper.FileSize(VersionHelper.SettingsFilePath);

                if (settingsFileSize > 50)
                {
                    if (FileHelper.CreateFile(VersionHelper.SettingsBackupFilePath))
                    {
                        var settingsFileMd5 = VersionHelper.SettingsFilePath.FileMD5();
                        var settingsBackupFileMd5 = VersionHelper.SettingsBackupFilePath.FileMD5();

                        if (settingsFileMd5 != settingsBackupFileMd5)
                        {
                            FileHelper.CopyFileContent(VersionHelper.SettingsFilePath, VersionHelper.SettingsBackupFilePath);
                        }
                    }
                }
            }
            catch { }
        }
    }
}

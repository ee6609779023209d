/*
 * Appends log rows to one CSV file per calendar day inside the configured log directory. WriteLog
 * hands each row to a thread-pool task, and a shared lock keeps concurrent writes from
 * interleaving. Inside the lock, GetLogFilesPaths lists the existing "Log" files and the row's
 * date decides which one to append to, or a new file is created with the row's header first. Any
 * failure while writing is swallowed, so a lost row leaves no trace.
 */
using BELNEREN.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BELNEREN.Core.Helpers
{
    public static class CSVFileLogHelper
    {
        /// <summary>
        /// Serialises the whole WriteLog body, including the directory listing, so two rows for a
        /// new day cannot both create that day's file.
        /// </summary>
        private static object lockObject = new object();

        public static async void WriteLog(ILogRow row)
        {
            if (row == null) return;

            await Task.Run(() =>
            {
                lock (lockObject)
                {
                    string logDir = GeneralSettingsHelper.LogDirectory;
                    var filesList = GetLogFilesPaths();
                    string fpath = "";
                    if (filesList != null && filesList.Count > 0)
                    {
                        foreach (var p in filesList)
                        {
                            string fname = Path.GetFileName(p);
                            if (fname.EndsWith("[" + row.Date.Date.ToString("dd_MM_yyyy") + "].csv"))
                            {
                                fpath = p;
                                break;
                            }
                        }
                    }
                    try
                    {
                        if (fpath != "")
                        {
                            File.AppendAllText(fpath, row.ToString());
                        }
                        else
                        {
                            fpath = Path.Combine(logDir, "Log [" + row.Date.Date.ToString("dd_MM_yyyy") + "].csv");
                            // Only a newly created file gets the header, so appended rows rely on
                            // the header already being in the file.
                            string content = row.GetHeader() + row.ToString();
                            File.WriteAllText(fpath, content);
                        }
                    }
                    catch
                    {
                    }
                }
            });
        }

        public static List<string> GetLogFilesPaths()
        {
            string logDir = GeneralSettingsHelper.LogDirectory;
            if (!Directory.Exists(logDir))
            {
                try
                {
                    Directory.CreateDirectory(logDir);
                }
                catch { return new List<string>(); }
            }
            // Paths are sorted descending by full path string, then filtered to file names
            // starting with "Log". If creating the directory fails, an empty list is returned
            // instead.
            return Directory.GetFiles(logDir)?
                .ToList()?
                .OrderByDescending(x => x)?
                .ToList()?
                .Where(x => Path.GetFileName(x).StartsWith("Log"))?
                .ToList();
        }
    }
}

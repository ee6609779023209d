/*
 * Queues log messages in memory, raises LogHandler for each one and has one background thread
 * append them to a text file per day. Log adds the message to the shared list under LockObject and
 * calls StartLog only while IsRuning is false. StartLog's thread takes messages oldest first until
 * the list is empty, sleeps a second, and drains again until the list stays empty, then clears
 * IsRuning. LogDebug, LogError and LogInfo join their lines with newlines before calling Log, and
 * LogException sends the message and stack trace as an error.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BELNEREN.Core.Helpers
{
    public static class DebugLogHelper
    {
        #region Feilds

        static List<string> logsQueue = new List<string>();
        private static readonly object LockObject = new object();
        static bool IsRuning = false;

        #endregion Feilds

        #region Events

        public static event EventHandler<LogEventArgs> LogHandler;

        #endregion Events

        #region Properties

        public static string LogFilePath
        {
            get
            {
                // Base path with no date or extension; the writer thread appends the bracketed
                // date and ".txt".
                return Path.Combine("DebugLog", $"log");
            }
        }

        #endregion Properties

        #region Methods

        public static async void Log(string msg, LogType type)
        {
            try
            {
                lock (LockObject)
                {
                    logsQueue.Add(msg);

                    if (!IsRuning)
                    {
                        StartLog();
                    }
                }

                // Raised after the lock is released, with a newline appended; the sender is null
                // because the class is static.
                LogHandler?.Invoke(null, new LogEventArgs(msg + Environment.NewLine, type));
            }
            catch (Exception)
            {
                await Task.Delay(1);
            }
        }

        private static async void StartLog()
        {
            // Set before the first await, so it runs while Log still holds LockObject, and any
            // later caller sees the writer as running and only queues.
            IsRuning = true;
            await Task.Delay(10);

            string logMessage = null;
            // The thread loops while this count is positive; each pass refreshes it under the
            // lock.
            var logCount = logsQueue.Count;

            Thread thread = new Thread(() =>
            {
                while (logCount > 0)
                {
                    while (logCount > 0)
                    {
                        lock (LockObject)
                        {
                            // Takes the oldest entry; Remove drops the first equal string, which
                            // is that same entry, so duplicate messages are still written once
                            // each.
                            logMessage = logsQueue.First();
                            logsQueue.Remove(logMessage);
                            logCount = logsQueue.Count;
                        }
                        try
                        {
                            // The day goes in square brackets after "log", so each calendar day
                            // gets its own file in the DebugLog folder.
                            var filePath = LogFilePath + DateTime.Today.ToString("[yyyy-MM-dd]") + ".txt";
                            FileHelper.CreateFile(filePath);
                            var fileSizeInfo = new FileInfo(filePath);
                            // Once the day's file reaches 2,000,000 bytes, later messages that day
                            // are dropped; each written message is preceded by a time line.
                            if (fileSizeInfo.Length < 2000000)
                            {
                                File.AppendAllText(filePath, DateTime.Now.ToString("HH:mm:ss") + "  ---------------------------------" + Environment.NewLine);
                                File.AppendAllText(filePath, logMessage + Environment.NewLine);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // After the queue empties, the thread waits a second and checks again, so
                    // messages that arrive shortly after are handled by the same thread.
                    Thread.Sleep(1000);
                    lock (LockObject)
                    {
                        logCount = logsQueue.Count;
                    }
                }
                // Cleared outside the lock; the next Log call then starts a new writer.
                IsRuning = false;
            })
            {
                // A background thread does not keep the process alive at exit.
                IsBackground = true
            };

            thread.Start();
        }

        public static void LogDebug(params string[] lines)
        {
            var line = string.Join(Environment.NewLine, lines);
            Log(line, LogType.Debug);
        }

        public static void LogError(params string[] lines)
        {
            var line = string.Join(Environment.NewLine, lines);
            Log(line, LogType.Error);
        }

        public static void LogInfo(params string[] lines)
        {
            var line = string.Join(Environment.NewLine, lines);
            Log(line, LogType.Info);
        }

        public static void LogException(this Exception exc)
        {
            LogError(exc.Message, exc.StackTrace);
        }

        #endregion Methods
    }
}

using System;

namespace Core.Example
{
    /// <summary>
    /// Runs BELNEREN.Core's jobs one after the other, each in its own file:
    ///   mono Core.Example.exe [image file]
    /// Files (Settings.set, WorkingDirectory, Projects, Lang, DebugLog, Logs) are read and written in the
    /// current directory, as the program that used Core did.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int result = 0;
            if (args.Length > 0)
            {
                result |= ImageExample.Run(args[0]);
            }
            result |= SettingsExample.Run();
            return result;
        }
    }
}

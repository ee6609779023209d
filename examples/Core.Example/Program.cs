using System;

namespace Core.Example
{
    /// <summary>
    /// Runs the BELNEREN.Core examples one after the other, each in its own file:
    ///   mono Core.Example.exe [image file [captured image file [result image file]]]
    /// Files (Settings.set, WorkingDirectory, Projects, Lang, DebugLog, Logs) are read and written in the
    /// current directory, as the program that used Core did.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int result = 0;
            if (args.Length == 3 && args[0] == "--make-pictures")
            {
                return CompareExample.MakePictures(args[1], args[2]);
            }
            if (args.Length > 0)
            {
                result |= ImageExample.Run(args[0]);
            }
            if (args.Length > 1)
            {
                result |= CompareExample.Run(args[0], args[1], args.Length > 2 ? args[2] : "result.png");
            }
            result |= SettingsExample.Run();
            return result;
        }
    }
}

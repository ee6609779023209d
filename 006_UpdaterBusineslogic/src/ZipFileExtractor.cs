using Ionic.Zip;
using System.IO;

namespace Updater.Busineslogic
{
    public class ZipFileExtractor
    {
        public static void Extract(string fromFile, string toDirectory)
        {
            if (!Directory.Exists(Path.GetDirectoryName(toDirectory)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(toDirectory));
            }
            using(ZipFile zip = ZipFile.Read(fromFile))
            {
                foreach(ZipEntry ent in zip)
                {
                    ent.Extract(toDirectory,ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }
    }
}

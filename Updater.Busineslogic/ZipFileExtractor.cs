/*
 * Extracts every entry of a zip archive into a folder, overwriting existing files, after checking
 * that each entry's resolved path stays under the target folder.
 */
using Ionic.Zip;
using System.IO;

namespace Updater.Busineslogic
{
    public class ZipFileExtractor
    {
        public static void Extract(string fromFile, string toDirectory)
        {
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(toDirectory))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(toDirectory)));
            }
            string root = Path.GetFullPath(toDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using(ZipFile zip = ZipFile.Read(fromFile))
            {
                foreach(ZipEntry ent in zip)
                {
                    if (!Path.GetFullPath(Path.Combine(toDirectory, ent.FileName)).StartsWith(root, System.StringComparison.Ordinal))
                    {
                        throw new IOException("The entry " + ent.FileName + " leads outside " + toDirectory);
                    }
                    ent.Extract(toDirectory,ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }
    }
}

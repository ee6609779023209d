/*
 * Downloads a URL to a local file, creating the file's parent directory first so the write has a
 * folder to land in.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Updater.Busineslogic
{
    public class FileDownloader
    {
        public static async Task DownloadFile(string url, string filePath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(filePath))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            }
            using (var wc = new WebClient())
            {
               await wc.DownloadFileTaskAsync(url, filePath);
            }
        }
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Updater.Busineslogic;

namespace Updater.Example
{
    /// <summary>
    /// Checks for an update as the updater does: reads the update XML from a URL, checks its role against the
    /// local version, downloads and extracts the package, then records the new version in this program's .config.
    /// Usage: mono Updater.Example.exe [update-xml-url]   (default: the http_update_xml_file_path setting)
    /// </summary>
    static class Program
    {
        static async Task<int> Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : AppManager.HttpUpdateXMLFilePath;
            Console.WriteLine($"Language: {AppManager.Language}, local version: {AppManager.LocalVersion}");
            Console.WriteLine(AppManager.LoadingMsg);

            string content = await new HttpFileReader(url).ReadFileContent();
            var xml = new XMLManager(content, true);
            Console.WriteLine($"Update XML: version {xml.UpdatedVersion}, files {xml.UpdatedFilesHttpPath}, role {xml.UpdateRole}");

            if (xml.UpdatedVersion == AppManager.LocalVersion || !new RoleManager(xml.UpdateRole).IsApplayRole(AppManager.LocalVersion))
            {
                Console.WriteLine(AppManager.YouHaveLastUpdateMsg);
                return 0;
            }

            Console.WriteLine(AppManager.DownloadingMsg);
            await FileDownloader.DownloadFile(xml.UpdatedFilesHttpPath, Path.GetFullPath(AppManager.DownloadedFilesPath));

            Console.WriteLine(AppManager.ExtractingMsg);
            ZipFileExtractor.Extract(AppManager.DownloadedFilesPath, AppManager.ExtractFolderPath);
            foreach (var file in Directory.GetFiles(AppManager.ExtractFolderPath, "*", SearchOption.AllDirectories))
            {
                Console.WriteLine("  " + file);
            }

            AppManager.SetSetting(AppManager.local_version, xml.UpdatedVersion);
            Console.WriteLine($"{AppManager.UpdatedMsg} local version {xml.UpdatedVersion} written to the .config");
            return 0;
        }
    }
}

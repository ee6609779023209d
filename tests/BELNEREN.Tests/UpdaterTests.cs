/*
 * Exercises the updater's parts against a local HTTP server. The tests cover settings and
 * localized messages from the test .config, reading and parsing the update XML, and the role rules
 * that decide whether an update applies to a local version. They also cover downloading and
 * extracting the package, refusing archive entries that would land outside the target folder, and
 * writing a setting back into a program's .config. UpdateServer builds the package and the XML in
 * memory, then answers requests on a background task until it is disposed. The SetSetting test
 * builds and saves a small executable and runs it in a separate AppDomain, so the code under test
 * runs with an entry assembly and that program's own config file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Updater.Busineslogic;
using Xunit;

namespace BELNEREN.Tests
{
    /// <summary>A listener on 127.0.0.1 serving an update XML and its package, as the update server does.</summary>
    public sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// Owned by the server; Dispose closes it, which also ends the request loop.
        /// </summary>
        private readonly HttpListener listener = new HttpListener();
        public string Url { get; }
        public byte[] Zip { get; }

        public UpdateServer(string role = "2.1.5.0.0.0")
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped at once so
            // the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddEntry("BELNEREN.txt", "new program");
                zip.AddEntry("data/settings.ini", "cfg");
                zip.Save(ms);
                Zip = ms.ToArray();
            }
            // The XML has three add entries: version 4, the package URL on this same server, and
            // the role passed in, so callers can vary the role.
            string xml = "<update><add key=\"updated_version\" value=\"4\" />" +
                         $"<add key=\"updated_files_path\" value=\"{Url}update.zip\" />" +
                         $"<add key=\"apply_update_role\" value=\"{role}\" /></update>";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The request loop runs off the test thread; GetContext throws once the listener is
            // closed, and the catch then ends the task.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    // Any path ending in .zip gets the package bytes and every other path gets the
                    // XML, so both update.xml and update.zip resolve.
                    byte[] body = ctx.Request.Url.AbsolutePath.EndsWith(".zip") ? Zip : Encoding.UTF8.GetBytes(xml);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }

    public class UpdaterTests
    {
        private static string TempDir()
        {
            // A new GUID on each call keeps tests from sharing folders.
            string dir = Path.Combine(Path.GetTempPath(), "belneren-upd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact] // settings from the .config, messages in the language of the `tr` setting (Ar in this config)
        public void AppManagerReadsSettingsAndGivesMessagesInConfiguredLanguage()
        {
            // AppManager reads these as static settings from the test host's .config, so these
            // expectations change whenever that file's appSettings change.
            Assert.Equal(Language.Ar, AppManager.Language);
            Assert.Equal("3", AppManager.LocalVersion);
            Assert.Equal("updates/package.zip", AppManager.DownloadedFilesPath);
            Assert.Equal("تم التحديث.", AppManager.UpdatedMsg);
            Assert.Equal("لديك آخر اصدار.", AppManager.YouHaveLastUpdateMsg);
        }

        [Fact] // the update XML read over HTTP and parsed
        public async Task HttpFileReaderAndXMLManagerReadTheUpdateXml()
        {
            using (var server = new UpdateServer())
            {
                string content = await new HttpFileReader(server.Url + "update.xml").ReadFileContent();
                var xml = new XMLManager(content, true);
                Assert.Equal("4", xml.UpdatedVersion);
                // The package URL is expected word for word, including this server's randomly
                // chosen port.
                Assert.Equal(server.Url + "update.zip", xml.UpdatedFilesHttpPath);
                Assert.Equal("2.1.5.0.0.0", xml.UpdateRole);
            }
        }

        [Theory] // each role type, and a malformed role that falls back to "0.0.0.0.0.0" and always applies
        [InlineData("1.3.0.0.0.0", "3", true)]
        [InlineData("1.3.0.0.0.0", "4", false)]
        [InlineData("2.1.5.0.0.0", "3", true)]
        [InlineData("2.1.5.0.0.0", "5", false)]
        [InlineData("3.2.0.0.0.0", "3", true)]
        [InlineData("3.2.0.0.0.0", "2", false)]
        [InlineData("4.4.0.0.0.0", "3", true)]
        [InlineData("4.4.0.0.0.0", "4", false)]
        [InlineData("2.1.5", "9", true)]
        [InlineData("", "9", true)]
        public void RoleManagerAppliesRoleRules(string role, string version, bool applies)
        {
            // Role and version are both passed as strings; the rows with a three-part or empty
            // role expect true even for version 9.
            Assert.Equal(applies, new RoleManager(role).IsApplayRole(version));
        }

        [Fact] // the package downloaded and extracted
        public async Task FileDownloaderAndZipFileExtractorFetchThePackage()
        {
            string dir = TempDir();
            using (var server = new UpdateServer())
            {
                // The down subfolder does not exist yet, so the test relies on DownloadFile
                // creating it.
                string zip = Path.Combine(dir, "down", "package.zip");
                await FileDownloader.DownloadFile(server.Url + "update.zip", zip);
                // A byte-for-byte comparison with the served package shows nothing was changed on
                // the way.
                Assert.Equal(server.Zip, File.ReadAllBytes(zip));

                string target = Path.Combine(dir, "extracted");
                ZipFileExtractor.Extract(zip, target);
                Assert.Equal("new program", File.ReadAllText(Path.Combine(target, "BELNEREN.txt")));
                // The nested data entry shows that folders inside entry names are recreated under
                // the target.
                Assert.Equal("cfg", File.ReadAllText(Path.Combine(target, "data", "settings.ini")));
            }
        }

        [Fact] // an entry with a rooted name is refused, not written outside the target folder
        public void ZipFileExtractorKeepsEntriesInsideTheTarget()
        {
            string dir = TempDir();
            string zip = Path.Combine(dir, "package.zip");
            string outside = Path.Combine(dir, "outside.txt");
            // System.IO.Compression stores the entry name as given, here a slash followed by the
            // full path of outside.txt.
            using (var archive = new System.IO.Compression.ZipArchive(File.Create(zip), System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("/" + outside).Open()))
            {
                writer.Write("x");
            }
            // Both asserts are needed: the throw alone would not show whether outside.txt had
            // already been written.
            Assert.Throws<IOException>(() => ZipFileExtractor.Extract(zip, Path.Combine(dir, "extracted")));
            Assert.False(File.Exists(outside));
        }

        [Fact] // SetSetting writes the value into the .config of the program that runs it
        public void AppManagerSetSettingWritesTheProgramsConfig()
        {
            // The test host has no entry assembly, so a one-line program made here runs
            // AppManager.SetSetting(args[0], args[1]) as the updater does.
            string dir = TempDir();
            // AssemblyBuilderAccess.Save, with dir as the output folder, lets program.Save write
            // the exe next to the config written below; this API exists on .NET Framework and
            // Mono.
            var program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("SetSettingProgram"), AssemblyBuilderAccess.Save, dir);
            var type = program.DefineDynamicModule("SetSettingProgram.exe").DefineType("Program");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            var il = main.GetILGenerator();
            // Pushes args[0] and then args[1], the two strings SetSetting takes, in that order.
            foreach (int i in new[] { 0, 1 })
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldelem_Ref);
            }
            // GetMethod by name alone works only while SetSetting has a single overload; otherwise
            // it throws AmbiguousMatchException.
            il.Emit(OpCodes.Call, typeof(AppManager).GetMethod(nameof(AppManager.SetSetting)));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // The entry point is set before Save so that the saved exe has a Main to run.
            program.SetEntryPoint(main);
            program.Save("SetSettingProgram.exe");
            // The new domain resolves assemblies from its ApplicationBase, so the updater library
            // is copied next to the exe.
            File.Copy(typeof(AppManager).Assembly.Location, Path.Combine(dir, "Updater.Busineslogic.dll"));
            string config = Path.Combine(dir, "SetSettingProgram.exe.config");
            // The config starts at local_version 3; after the run, the file must contain 4.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"local_version\" value=\"3\" /></appSettings></configuration>");

            // ConfigurationFile makes this file the app config of the new domain, which is the
            // file SetSetting is expected to rewrite.
            var domain = AppDomain.CreateDomain("updater", null, new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = config });
            try
            {
                domain.ExecuteAssembly(Path.Combine(dir, "SetSettingProgram.exe"), new[] { "local_version", "4" });
            }
            finally
            {
                // Unloading in finally frees the domain even when the program throws, and the
                // config is only read after the run has ended.
                AppDomain.Unload(domain);
            }
            Assert.Contains("key=\"local_version\" value=\"4\"", File.ReadAllText(config));
        }
    }
}

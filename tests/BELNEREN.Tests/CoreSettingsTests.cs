/*
 * Tests settings persistence and backup recovery, XML config reading, project save and open,
 * working-copy change tracking, debug and CSV logging, and translation, all against Core's static
 * helpers. Each test runs in its own empty temp folder made the current directory, with the
 * settings cache cleared so the files are read anew. The constructor and Dispose go through
 * private static fields by reflection to wait for background saves and to swap the cached settings
 * out and back. Dispose then puts back the directory, general settings, language and opened file
 * path before deleting the folder. Much of Core writes in the background, so tests poll with
 * bounded sleep loops before asserting.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Events;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Factories;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Image;
using BELNEREN.Core.Models.Shape;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using CoreSession = BELNEREN.Core.Session.Session;

namespace BELNEREN.Tests
{
    /// <summary>
    /// Core keeps its files (Settings.set, WorkingDirectory, Lang, DebugLog, Logs) in the current directory, so these
    /// tests run one at a time, alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CoreFilesCollection
    {
        /// <summary>
        /// Both the CollectionDefinition and the Collection attribute on the test class use this
        /// constant, so the names always match and xUnit runs the class in the non-parallel
        /// collection.
        /// </summary>
        public const string Name = "Core files in the current directory";
    }

    /// <summary>
    /// Settings, project files, logs and translation through Core's own code. Each test runs in a new empty folder made the current directory, as on a
    /// new machine, with the settings read anew (as at the program's next start); the folder, the settings and the
    /// opened file of the rest of the test run are put back afterwards.
    /// </summary>
    [Collection(CoreFilesCollection.Name)]
    public class CoreSettingsTests : IDisposable
    {
        /// <summary>
        /// If the private field "sets" were missing, GetField would return null and the first
        /// GetValue would throw NullReferenceException. The tests read this field to keep the run's
        /// settings and set it to null to force a reload.
        /// </summary>
        static readonly FieldInfo settingsCache = typeof(AppSettingsHelper).GetField("sets", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Read as an int, where nonzero means a background save is still under way; any other
        /// field type would make the cast throw InvalidCastException.
        /// </summary>
        static readonly FieldInfo savesRunning = typeof(AppSettingsHelper).GetField("isWriting", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Read as a bool telling whether the debug log writer is active.
        /// </summary>
        static readonly FieldInfo logWriterRunning = typeof(DebugLogHelper).GetField("IsRuning", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Field initializers run before the constructor body, so this and the opened file path are
        /// captured before the directory changes.
        /// </summary>
        readonly string originalDirectory = Directory.GetCurrentDirectory();
        readonly string originalFilePath = WorkingFileHelper.FilePath;
        readonly object originalSettings;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// folder under the temp path.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "belneren-core-" + Guid.NewGuid().ToString("N"));

        public CoreSettingsTests()
        {
            // The cache is captured only after pending saves finish, so a save still in flight
            // does not run once the empty folder is current.
            WaitForSettingsSaved();
            originalSettings = settingsCache.GetValue(null);
            Directory.CreateDirectory(folder);
            // The directory changes before RestartSettings, so the reload finds no settings files,
            // as on a new machine.
            Directory.SetCurrentDirectory(folder);
            RestartSettings();
        }

        public void Dispose()
        {
            // Lets this test's last save land in the test folder before the directory moves back.
            WaitForSettingsSaved();
            Directory.SetCurrentDirectory(originalDirectory);
            // The restored cache object comes first; ReloadGeneralSettings then rebuilds the
            // general settings from it.
            settingsCache.SetValue(null, originalSettings);
            GeneralSettingsHelper.ReloadGeneralSettings();
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetDefaultLanguage();
            // Set through reflection with the value read at construction, so later tests see the
            // run's opened file again.
            typeof(WorkingFileHelper).GetProperty(nameof(WorkingFileHelper.FilePath)).SetValue(null, originalFilePath);
            // Failures to delete are ignored, so a folder still in use stays behind in temp.
            try { Directory.Delete(folder, true); } catch { }
        }

        /// <summary>
        /// AppSettingsHelper saves in the background (a second save follows 500 ms after the first): wait for it.
        /// </summary>
        static void WaitForSettingsSaved()
        {
            // Waits at most 60 × 50 ms = 3 s and then returns even if a save is still running;
            // nothing fails here.
            for (int i = 0; i < 60 && (int)savesRunning.GetValue(null) != 0; i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Drops what the settings helpers hold in memory, so the next read loads the files as a new start would.
        /// </summary>
        static void RestartSettings()
        {
            // A null cache makes the next Get load from the files in the current directory.
            settingsCache.SetValue(null, null);
            GeneralSettingsHelper.ReloadGeneralSettings();
        }

        static void WaitFor(Func<bool> condition)
        {
            // Gives up after 100 × 50 ms = 5 s without failing; the assertions that follow each
            // call report any timeout.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void SettingsAreSavedToSettingsFileAndReadAtTheNextStart()
        {
            // Step is stored as 250, yet after the restart the test expects
            // GeneralSettingsHelper.Step to be 100, not the stored value.
            AppSettingsHelper.Set(SettingOption.GeneralSettings, new GeneralSettings { Step = 250, LogDirectoryPath = "Line4Logs" }.ToJson());
            AppSettingsHelper.Set(SettingOption.Standby, 3);
            // Waiting and then clearing the caches simulates the program's next start reading
            // Settings.set.
            WaitForSettingsSaved();
            RestartSettings();

            Assert.Equal(3, AppSettingsHelper.Get(SettingOption.Standby, 0));
            Assert.Equal("Line4Logs", GeneralSettingsHelper.LogDirectory);
            Assert.Equal(100, GeneralSettingsHelper.Step);
        }

        [Fact]
        public void DamagedSettingsFileIsReadFromBackup()
        {
            // This save is expected to leave Settings_backup.set next to Settings.set.
            AppSettingsHelper.Set(SettingOption.LastOpenedFilePath, Path.Combine("Projects", "Line 4", "Housing top.blr"));
            WaitForSettingsSaved();
            Assert.True(File.Exists("Settings_backup.set"));

            // A save cut off after more than 50 bytes; the backup must still hold the settings at the next start.
            File.WriteAllText("Settings.set", "{\"LastOpenedFilePath\": \"Projects/Line 4/Housing top.blr\", \"Standb");
            // The second restart checks that the value still comes back on a later start, not only
            // on the first read after the damage.
            RestartSettings();

            Assert.Equal(Path.Combine("Projects", "Line 4", "Housing top.blr"), AppSettingsHelper.Get(SettingOption.LastOpenedFilePath, ""));
            RestartSettings();
            Assert.Equal(Path.Combine("Projects", "Line 4", "Housing top.blr"), AppSettingsHelper.Get(SettingOption.LastOpenedFilePath, ""));
        }

        [Fact]
        public void XmlContentIsReadPastCommentsAndTextAndSetInMemory()
        {
            // The comment node and the text-only name element come before the add element;
            // GetValue still finds the value attribute by its key.
            var xml = new XMLFile(fileContent: "<configuration><!-- updater --><name>Updater</name><add key=\"local_version\" value=\"3\"/></configuration>");
            Assert.Equal("3", xml.GetValue("local_version"));

            // No file backs this XMLFile, so the change is checked only in memory.
            xml.SetValue("local_version", "4");
            Assert.Equal("4", xml.GetValue("local_version"));
        }

        [Fact]
        public void MissingSettingGivesItsDefault()
        {
            // Writing one setting makes a settings store exist, so the missing key is looked up in
            // real settings rather than in nothing.
            AppSettingsHelper.Set(SettingOption.Standby, 1);

            Assert.False(AppSettingsHelper.Exists(SettingOption.LicenseKey));
            Assert.Equal("none", AppSettingsHelper.Get(SettingOption.LicenseKey, "none"));
        }

        /// <summary>
        /// A project as the program makes it: a camera with a scene (reference image, a rectangle and a circle) and a
        /// role whose verdict is "rectangle AND circle passed"; saved through the working copy to filePath.
        /// </summary>
        static async Task<(SessionContent Content, byte[] ImageBytes)> SaveProject(string filePath)
        {
            // 8 × 6 × 3 = 144 values, each i × 5 as a ushort of 2 bytes, giving 288 bytes; the
            // largest, 715, fits in a ushort.
            var imageBytes = Enumerable.Range(0, 8 * 6 * 3).SelectMany(i => BitConverter.GetBytes((ushort)(i * 5))).ToArray();
            var scene = new CameraScene("Top", 1, new CImage(8, 6, 255) { Bytes = imageBytes });
            var rectangle = new Rectangle { Name = "Label" };
            rectangle.AddPointFromGUI(new CPoint(1, 1));
            rectangle.AddPointFromGUI(new CPoint(5, 4));
            var circle = new Circle { Name = "Hole" };
            circle.AddPointFromGUI(new CPoint(4, 2));
            circle.AddPointFromGUI(new CPoint(7, 5));
            scene.AddShape(rectangle);
            scene.AddShape(circle);

            var camera = new Camera { ID = "cam-1", Name = "Line camera", CameraType = CameraType.Virtual };
            camera.Scenes.Add(scene);
            var role = new BELNERENRole { Number = 2, Name = "Part complete" };
            // The converter is keyed to the rectangle, and its expression combines the rectangle
            // and circle results with AND.
            role.ShapeResultConverters.Add(new ShapeResultConverter
            {
                ShapeID = rectangle.ID,
                RedirectShapeResult = RedirectShapeResult.Expression,
                Expression = new LogicalOperation
                {
                    Operation = OperationUnion.AND,
                    LeftOperation = new ShapeOperation { ShapeID = rectangle.ID },
                    RightOperation = new ShapeOperation { ShapeID = circle.ID }
                }
            });

            var content = new SessionContent();
            content.Cameras.Add(camera);
            content.ComparisonRoles.Add(role);

            // The JSON goes to the working copy first; SaveFileTo then writes it to filePath and
            // its result is asserted.
            await WorkingFileHelper.WriteFileContentAsync(content.ToJson(), null);
            Assert.True(WorkingFileHelper.SaveFileTo(filePath));
            return (content, imageBytes);
        }

        [Fact]
        public async Task ProjectFileOpensIntoSessionContentIntact()
        {
            var (saved, imageBytes) = await SaveProject("Housing.blr");
            // A new machine: no working folder yet.
            Directory.Delete("WorkingDirectory", true);

            Assert.True(WorkingFileHelper.SetFilePath("Housing.blr"));
            bool read = false;
            var done = new ManualResetEventSlim();
            // The callback reports success; the event lets the test wait up to 10 s for the
            // asynchronous load.
            CoreSession.LoadWorkingFile(ok => { read = ok; done.Set(); });
            Assert.True(done.Wait(10000));
            Assert.True(read);

            var scene = CoreSession.Content.Cameras.Single().Scenes.Single();
            using (var image = scene.Image)
            {
                Assert.Equal(imageBytes, image.Bytes);
            }
            var savedScene = saved.Cameras[0].Scenes[0];
            // Shapes are compared in order by ID, name and points joined into one string.
            Assert.Equal(savedScene.Shapes.Select(s => s.ID + s.Name + string.Join(";", s.Points)), scene.Shapes.Select(s => s.ID + s.Name + string.Join(";", s.Points)));

            // The role is found by Number 2, and its expression must come back as a
            // LogicalOperation, not just any shape result type.
            var expression = Assert.IsType<LogicalOperation>(CoreSession.Content.ComparisonRoles.Single(r => r.Number == 2).ShapeResultConverters.Single().Expression);
            Assert.Equal(OperationUnion.AND, expression.Operation);
            Assert.Equal(savedScene.Circles[0].ID, Assert.IsType<ShapeOperation>(expression.RightOperation).ShapeID);
        }

        [Fact]
        public async Task EditedWorkingCopyIsChangedUntilSaved()
        {
            await SaveProject("Housing.blr");
            Assert.True(WorkingFileHelper.SetFilePath("Housing.blr"));
            // Right after SetFilePath, the working copy matches the file.
            Assert.False(WorkingFileHelper.IsFileChanged());

            // The edit goes into the working copy only, so IsFileChanged must stay true until
            // SaveFileTo writes it out.
            var content = File.ReadAllText(VersionHelper.WorkingFilePath).FromJson<SessionContent>();
            content.Cameras[0].Name = "Line camera 2";
            await WorkingFileHelper.WriteFileContentAsync(content.ToJson(), null);
            Assert.True(WorkingFileHelper.IsFileChanged());

            Assert.True(WorkingFileHelper.SaveFileTo("Housing.blr"));
            Assert.False(WorkingFileHelper.IsFileChanged());
        }

        [Fact]
        public void LinesLoggedFromManyThreadsAtOnceAllReachTheLogFile()
        {
            // No writer runs yet, so each of the threads may start one.
            WaitFor(() => !(bool)logWriterRunning.GetValue(null));
            // The barrier releases all 16 threads together, so their LogInfo calls overlap as much
            // as possible.
            var start = new Barrier(16);
            var threads = Enumerable.Range(1, 16).Select(n => new Thread(() => { start.SignalAndWait(); DebugLogHelper.LogInfo($"camera {n} ready"); })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());

            string file = Path.Combine("DebugLog", $"log[{DateTime.Today:yyyy-MM-dd}].txt");
            Func<int, bool> written = n => File.ReadAllText(file).Contains($"camera {n} ready");
            // Waits until every line is present; the assertion below then names any camera line
            // that is missing.
            WaitFor(() => File.Exists(file) && Enumerable.Range(1, 16).All(written));
            Assert.All(Enumerable.Range(1, 16), n => Assert.True(written(n), $"camera {n} ready"));
        }

        [Fact]
        public void LoggedExceptionGoesToTodaysLogFileAndLogHandler()
        {
            string raised = null;
            // Only Error events are kept, so other log traffic cannot overwrite the message.
            EventHandler<LogEventArgs> handler = (s, e) => { if (e.Type == LogType.Error) raised = e.Message; };
            DebugLogHelper.LogHandler += handler;
            try
            {
                new IOException("camera folder gone").LogException();

                string file = Path.Combine("DebugLog", $"log[{DateTime.Today:yyyy-MM-dd}].txt");
                WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("camera folder gone"));
                Assert.Contains("camera folder gone", File.ReadAllText(file));
                // StartsWith allows text after the exception message in the raised event.
                Assert.StartsWith("camera folder gone", raised);
            }
            finally
            {
                // Removing the handler in finally keeps the static event from holding it for later
                // tests.
                DebugLogHelper.LogHandler -= handler;
            }
        }

        /// <summary>
        /// Header and row each end with a newline, so every write adds whole lines to the CSV.
        /// </summary>
        class VerdictRow : ILogRow
        {
            public DateTime Date { get; set; } = DateTime.Now;
            public LogGeneratedBy GenerateBy { get; set; } = LogGeneratedBy.Device;
            public string Verdict { get; set; }
            public string GetHeader() => "Date,By,Verdict" + Environment.NewLine;
            public override string ToString() => $"{Date:HH:mm:ss},{GenerateBy},{Verdict}" + Environment.NewLine;
        }

        [Fact]
        public void CsvLogGetsOneFileADayWithItsHeaderOnce()
        {
            // The CSV name uses a dd_MM_yyyy date, unlike the yyyy-MM-dd of the debug log.
            string file = Path.Combine(GeneralSettingsHelper.LogDirectory, $"Log [{DateTime.Today:dd_MM_yyyy}].csv");
            CSVFileLogHelper.WriteLog(new VerdictRow { Verdict = "OK" });
            WaitFor(() => File.Exists(file));
            CSVFileLogHelper.WriteLog(new VerdictRow { Verdict = "NOK" });
            // Three lines means the header once plus the two rows.
            WaitFor(() => File.ReadAllLines(file).Length == 3);

            var lines = File.ReadAllLines(file);
            Assert.Equal("Date,By,Verdict", lines[0]);
            Assert.EndsWith(",Device,OK", lines[1]);
            Assert.EndsWith(",Device,NOK", lines[2]);
            Assert.Equal(new[] { Path.GetFullPath(file) }, CSVFileLogHelper.GetLogFilesPaths().Select(Path.GetFullPath));
        }

        [Fact]
        public void CsvLogFolderThatCannotBeMadeGivesNoFiles()
        {
            // A file stands where the log folder should be.
            File.WriteAllText(GeneralSettingsHelper.LogDirectory, "");

            Assert.Empty(CSVFileLogHelper.GetLogFilesPaths());
        }

        /// <summary>
        /// Takes key and value pairs in turn, so an odd count throws IndexOutOfRangeException when
        /// i + 1 is read.
        /// </summary>
        static void WriteLanguageFile(string name, params string[] keysAndValues)
        {
            var rows = new List<LanguageRow>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                rows.Add(new LanguageRow(keysAndValues[i], keysAndValues[i + 1]));
            }
            Path.Combine("Lang", name + ".lng").ToXmlFile(rows);
        }

        [Fact]
        public void TextIsTranslatedIntoTheCurrentLanguage()
        {
            WriteLanguageFile("Turkish", "Camera", "Kamera");
            WriteLanguageFile("Arabic", "Camera", "الكاميرا");

            // The test expects GetLanguage(1) to read the Turkish file and GetLanguage(3) the
            // Arabic file written above.
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetLanguage(1);
            Assert.Equal("Kamera", "Camera".T());
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetLanguage(3);
            Assert.Equal("الكاميرا", "Camera".T());
        }

        [Fact]
        public void UnknownKeyIsAddedToTheLanguageFile()
        {
            WriteLanguageFile("English", "Camera", "Camera");
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetLanguage(2);

            // An unknown key comes back unchanged and is expected to be appended to the current
            // language's file.
            Assert.Equal("Belt speed", "Belt speed".T());

            var rows = Path.Combine("Lang", "English.lng").FromXmlFile(new List<LanguageRow>());
            // The new key follows the existing row, so it is added at the end.
            Assert.Equal(new[] { "Camera", "Belt speed" }, rows.Select(r => r.Key));
        }
    }
}

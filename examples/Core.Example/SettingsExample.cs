/*
 * Runs a series of checks against Core's static helpers, in the fixed order set by Run: stored
 * settings, a project built in code, saved, reopened into Session and edited, debug and CSV logs,
 * every translation language, and a few service calls. The helpers keep their state between these
 * steps, so ProjectFile stores the path it reopens under LastOpenedFilePath, and Logs leaves its
 * handler attached. Each check that returns an int gives 1 on failure, and Run ORs those codes
 * into the exit code.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Factories;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Image;
using BELNEREN.Core.Models.Shape;
using BELNEREN.Core.Session;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Core.Example
{
    /// <summary>
    /// Settings, project file, session, logs, translation and the services whose hosts are missing here.
    /// </summary>
    static class SettingsExample
    {
        /// <summary>
        /// The log row the program hands to CSVFileLogHelper: one comparison verdict.
        /// </summary>
        class ComparisonLogRow : ILogRow
        {
            /// <summary>
            /// Defaults to the moment the row is created, so a row records when it was made unless
            /// Date is set.
            /// </summary>
            public DateTime Date { get; set; } = DateTime.Now;
            public LogGeneratedBy GenerateBy { get; set; } = LogGeneratedBy.Device;
            public string Role { get; set; }
            public bool Passed { get; set; }

            /// <summary>
            /// The five header columns must match the order of the fields in ToString.
            /// </summary>
            public string GetHeader() => "Date,Time,By,Role,Result" + Environment.NewLine;

            /// <summary>
            /// Date fills two columns, day and time, so the five values line up with the header;
            /// Passed is printed as OK or NOK.
            /// </summary>
            public override string ToString() => $"{Date:dd.MM.yyyy},{Date:HH:mm:ss},{GenerateBy},{Role},{(Passed ? "OK" : "NOK")}" + Environment.NewLine;
        }

        /// <summary>
        /// Only Settings, ProjectFile and Logs can fail the run: a 1 from any of them makes the
        /// result 1, while Translation and Services return nothing.
        /// </summary>
        public static int Run()
        {
            int result = 0;
            result |= Settings();
            result |= ProjectFile();
            result |= Logs();
            Translation();
            Services();
            // AppSettingsHelper writes a change made within 500 ms of its last save only in its second save,
            // 500 ms later: wait for it, so Settings.set holds every value set here.
            Thread.Sleep(1000);
            return result;
        }

        static int Settings()
        {
            Console.WriteLine("== Settings (Settings.set, backup Settings_backup.set)");
            var general = GeneralSettingsHelper.GeneralSettings;
            // 7 is the value the check at the end of this method compares against.
            general.Step = 7;
            general.LanguageID = 2;
            // The whole general settings object is stored as one JSON value, and reloading
            // afterwards makes GeneralSettingsHelper read back what was stored, so the Step check
            // tests the round trip.
            AppSettingsHelper.Set(SettingOption.GeneralSettings, general.ToJson());
            AppSettingsHelper.Set(SettingOption.Standby, 1);
            GeneralSettingsHelper.ReloadGeneralSettings();

            Console.WriteLine($"Standby = {AppSettingsHelper.Get(SettingOption.Standby, 0)}, GeneralSettings.Step = {GeneralSettingsHelper.Step}, language {GeneralSettingsHelper.LanguageID}");
            Console.WriteLine($"LicenseKey stored: {AppSettingsHelper.Exists(SettingOption.LicenseKey)}, default '{AppSettingsHelper.Get(SettingOption.LicenseKey, "none")}'");
            Console.WriteLine($"{Path.GetFullPath(VersionHelper.SettingsFilePath)}: {FileHelper.BytesToString(FileHelper.FileSize(VersionHelper.SettingsFilePath))}");
            // Gives 1 only when the reloaded Step is not 7.
            return GeneralSettingsHelper.Step == 7 ? 0 : 1;
        }

        /// <summary>
        /// A project made in code: one virtual camera with a scene (reference image, a rectangle and a
        /// circle) and a role whose verdict is "rectangle AND circle passed".
        /// </summary>
        static SessionContent MakeProject()
        {
            var image = new CImage(64, 48, 255);
            // Every one of the 64*48*3 channel values becomes a ushort written as two bytes: index
            // i belongs to pixel i/3 in column i/3 % 64, and its value is the column times 4, so
            // pixel 10 gets 40 and column 63 gets 252, a horizontal gradient.
            image.Bytes = Enumerable.Range(0, 64 * 48 * 3).SelectMany(i => BitConverter.GetBytes((ushort)(i / 3 % 64 * 4))).ToArray();

            var scene = new CameraScene("Top", 1, image);
            var rectangle = new Rectangle { Name = "Label", Number = 1 };
            rectangle.AddPointFromGUI(new CPoint(4, 4));
            rectangle.AddPointFromGUI(new CPoint(30, 20));
            var circle = new Circle { Name = "Hole", Number = 2 };
            circle.AddPointFromGUI(new CPoint(40, 24));
            circle.AddPointFromGUI(new CPoint(56, 40));
            scene.AddShape(rectangle);
            scene.AddShape(circle);

            var camera = new Camera { ID = "cam-1", Number = 1, Name = "Line camera", CameraType = CameraType.Virtual, SourceFilePath = "part.png" };
            camera.Scenes.Add(scene);

            var role = new BELNERENRole { Number = 1, Name = "Part complete" };
            role.ScenesIdsToCompare.Add(scene.ID);
            // The converter replaces the rectangle's own result with the expression, so the
            // rectangle reports a pass only when both it and the circle passed.
            role.ShapeResultConverters.Add(new ShapeResultConverter
            {
                ShapeID = rectangle.ID,
                ShapeFullName = rectangle.Name,
                RedirectShapeResult = RedirectShapeResult.Expression,
                Expression = new LogicalOperation
                {
                    Operation = OperationUnion.AND,
                    LeftOperation = new ShapeOperation { ShapeID = rectangle.ID, ShapeFullName = rectangle.Name },
                    RightOperation = new ShapeOperation { ShapeID = circle.ID, ShapeFullName = circle.Name }
                }
            });

            var content = new SessionContent();
            content.Cameras.Add(camera);
            content.ComparisonRoles.Add(role);
            return content;
        }

        static int ProjectFile()
        {
            Console.WriteLine("== Project file (WorkingFileHelper, Session)");
            // CreateDirectory does nothing when the folder already exists, so repeated runs reuse
            // it.
            Directory.CreateDirectory(GeneralSettingsHelper.ProjectsDirectory);
            string projectPath = Path.Combine(GeneralSettingsHelper.ProjectsDirectory, "Demo.blr");

            // Save: the working copy gets the content, then is copied to the project file.
            WorkingFileHelper.WriteFileContentAsync(MakeProject().ToJson(), null).Wait();
            // The result of the save is only printed; the return value of this method does not
            // depend on it.
            bool saved = WorkingFileHelper.SaveFileTo(projectPath);
            Console.WriteLine($"Saved {projectPath}: {saved}, {FileHelper.BytesToString(FileHelper.FileSize(projectPath))}");
            // Storing the path and then reading it back in the next step is how the last project
            // is reopened.
            AppSettingsHelper.Set(SettingOption.LastOpenedFilePath, projectPath);

            // Open: the project file is copied to the working copy and read into Session.Content.
            bool opened = WorkingFileHelper.SetFilePath(AppSettingsHelper.Get(SettingOption.LastOpenedFilePath, ""));
            var loaded = new ManualResetEventSlim();
            bool read = false;
            Session.LoadWorkingFile(ok => { read = ok; loaded.Set(); });
            // When the callback does not come within 10 seconds, read stays false and this method
            // returns 1.
            loaded.Wait(10000);
            Console.WriteLine($"Opened: {opened}, read into Session.Content: {read}");

            foreach (var camera in Session.Content.Cameras)
            {
                Console.WriteLine($"Camera {camera} ({camera.CameraType}, {camera.SourceFilePath})");
                foreach (var scene in camera.Scenes)
                {
                    // The image is disposed right after printing; the null-conditional accesses
                    // print empty sizes for a scene without one.
                    using (var image = scene.Image)
                    {
                        Console.WriteLine($"  Scene {scene}: image {image?.Width}x{image?.Height}, brightness {scene.ImageData?.ImageBrightnes:0.0}");
                    }
                    Console.WriteLine($"  Shapes {string.Join(", ", scene.Shapes.Select(s => s.Name + " " + s.Width + "x" + s.Height))}");
                }
            }
            foreach (var role in Session.Content.ComparisonRoles)
            {
                Console.WriteLine($"Role {role}: {string.Join("; ", role.ShapeResultConverters)}");
            }

            // An edit of the working copy marks the file as changed until it is saved again.
            var edited = Session.Content.ToJson().FromJson<SessionContent>();
            // Serializing and deserializing gives a separate copy, so the rename reaches only the
            // working copy on disk and leaves Session.Content as it was.
            edited.Cameras[0].Name = "Line camera (edited)";
            WorkingFileHelper.WriteFileContentAsync(edited.ToJson(), null).Wait();
            // Read before the save, so the flag reflects the edit; the value after the save is
            // printed below for comparison.
            bool changed = WorkingFileHelper.IsFileChanged();
            var done = new ManualResetEventSlim();
            // The callback ignores its result, and the wait is capped at 10 seconds.
            WorkingFileHelper.SaveFileToAsync(projectPath, ok => done.Set());
            done.Wait(10000);
            Console.WriteLine($"Changed after edit: {changed}, after save: {WorkingFileHelper.IsFileChanged()}");

            // The result depends on the reopened content and the change flag, not on the state
            // after the second save.
            return read && Session.Content.Cameras.Count == 1 && changed ? 0 : 1;
        }

        static int Logs()
        {
            Console.WriteLine("== Logs (DebugLog, CSV)");
            // The handler is added to a static event and is never removed, so it stays attached
            // for the rest of the process.
            DebugLogHelper.LogHandler += (s, e) => Console.Write($"LogHandler {e.Type}: {e.Message}");
            DebugLogHelper.LogInfo("Core.Example started");

            CSVFileLogHelper.WriteLog(new ComparisonLogRow { Role = "Part complete", Passed = true });

            // Both writers run in the background: wait for their files.
            string debugFile = DebugLogHelper.LogFilePath + DateTime.Today.ToString("[yyyy-MM-dd]") + ".txt";
            // Polls up to 50 times at 100 ms, about five seconds, until both the dated debug file
            // and at least one CSV file exist; after the timeout the code goes on and prints what
            // it finds.
            for (int i = 0; i < 50 && !(File.Exists(debugFile) && CSVFileLogHelper.GetLogFilesPaths().Count > 0); i++)
            {
                Thread.Sleep(100);
            }
            // Only the last line is printed, because the dated file can hold earlier entries from
            // the same day.
            Console.WriteLine($"{debugFile}: {(File.Exists(debugFile) ? File.ReadAllLines(debugFile).Last() : "missing")}");
            foreach (var csv in CSVFileLogHelper.GetLogFilesPaths())
            {
                Console.WriteLine($"{csv}: {File.ReadAllText(csv).Replace(Environment.NewLine, " | ")}");
            }
            // Only the debug file decides the result; without a CSV file the loop above simply
            // prints nothing.
            return File.Exists(debugFile) ? 0 : 1;
        }

        static void Translation()
        {
            Console.WriteLine("== Translation (Lang/*.lng)");
            foreach (var language in LanguagesFactory.Languages)
            {
                // Each language in turn becomes current, so T() shows that language's text for the
                // same three keys.
                LocalizerHelper.CurrentLanguage = language;
                Console.WriteLine($"{language.FullName}: {"Camera".T()} / {"Scene".T()} / {"Project saved".T()}");
            }
            // Restores the default language so that later code does not run in the last language
            // of the list.
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetDefaultLanguage();
        }

        static void Services()
        {
            Console.WriteLine("== Services");
            MemoryHelper.FreeMemory();
            SoundPlayerHelper.PlayDoneSound();
            // Result blocks until the send finishes; with an empty recipient the printed value is
            // whatever SendAsync reports.
            Console.WriteLine($"E-mail without a recipient sent: {SendEmailHelper.SendAsync("", "test", "<p>test</p>").Result}");
            try
            {
                // GetKey goes through WMI; where that is unavailable, the exception is caught and
                // printed by its type name so the run carries on.
                Console.WriteLine($"Hardware key: {HardwareHelper.GetKey().Key}");
            }
            catch (Exception exc)
            {
                Console.WriteLine($"Hardware key: not available here ({exc.GetType().Name}: WMI)");
            }
        }
    }
}

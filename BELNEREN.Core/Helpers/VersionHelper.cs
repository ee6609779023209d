/*
 * Selects values per edition from the static Version property, which starts as the comparison
 * edition: exception subject, product name, icon, splash, logo, background image, key text and
 * support link. Most of these give an empty string or null for any other edition, while KeyConst
 * has its own fallback and SupportUrl treats every edition except capturing as the comparison one.
 * ProductVersion reads the installed version from the updater's XML config under the startup
 * folder, and the remaining members are fixed file and folder names.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Models;
using BELNEREN.Core.Properties;

namespace BELNEREN.Core.Helpers
{
    public static class VersionHelper
    {
        /// <summary>
        /// Settable at run time; every getter below reads it on each access, so their values follow
        /// any change.
        /// </summary>
        public static VersionType Version { get; set; } = VersionType.ComparisonProgram;

        public static bool IsProtected { get => true; }

        public static string EmailFrom { get => "no-reply@apps.example"; }

        /// <summary>
        /// Editions other than these two get an empty subject.
        /// </summary>
        public static string ExceptionSubject
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return "GIS Exception";
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return "CS Exception";
                }
                else
                {
                    return "";
                }
            }
        }

        public static string ProductName
        {
            get
            {
                var p = "";
                if (Version == VersionType.ComparisonProgram)
                {
                    p = "GÖRÜNTÜ İŞLEME SİSTEMİ";
                }

                // Two separate checks; Version holds a single value, so at most one of them
                // applies.
                if (Version == VersionType.CapturingProgram)
                {
                    p = "Welvaza - Capturing System";
                }

                // The version is appended even when empty, for example "Welvaza - Capturing
                // System - V: ".
                return p + " - V: " + ProductVersion;
            }
        }

        public static string ProductVersion
        {
            get
            {
                // Reads the local_version value from the updater config on every access; any
                // exception gives an empty string.
                try
                {
                    var configFile = new XMLFile(Path.Combine(Application.StartupPath, "Updater", "SoftwareUpdater.exe.config"));
                    return configFile.GetValue("local_version");
                }
                catch
                {
                }

                return "";
            }
        }

        public static Icon VersionIcon
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return Resources.belneren;
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return Resources.bar;
                }
                else
                {
                    return null;
                }
            }
        }

        public static Image VersionSplash
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return Resources.belnerenSplash;
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return Resources.barSplash;
                }
                else
                {
                    return null;
                }
            }
        }

        public static Image VersionLogo
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return Resources.belnerenLogo;
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return Resources.barLogo;
                }
                else
                {
                    return null;
                }
            }
        }

        public static Image VersionBackground
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return Resources.belnerenBG;
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return Resources.barBG;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Relative paths, so they resolve against the process's current directory and not the
        /// startup folder that ProductVersion uses.
        /// </summary>
        public static string LanguageDirectory { get => "Lang"; }

        public static string SettingsFilePath { get => "Settings.set"; }

        public static string SettingsBackupFilePath { get => "Settings_backup.set"; }

        public static string WorkingFilePath { get => Path.Combine("WorkingDirectory", "workingfile.db"); }

        /// <summary>
        /// Each edition gets its own key text, and any other edition gets a shared fallback instead
        /// of an empty string.
        /// </summary>
        public static string KeyConst
        {
            get
            {
                if (Version == VersionType.ComparisonProgram)
                {
                    return "_version_v50_shapes_";
                }
                else if (Version == VersionType.CapturingProgram)
                {
                    return "_version_v01_barcodes_";
                }
                else
                {
                    return "_welvaza_";
                }
            }
        }

        public static string KeyFileName { get => "Key.txt"; }

        public static string SupportUrl
        {
            get
            {
                // Only the capturing edition gets its own guide link; every other edition,
                // including unknown ones, gets the comparison link.
                if (Version == VersionType.CapturingProgram)
                    return "http://support.example/userguid/cs";
                else
                    return "http://support.example/userguid/gis";
            }
        }
    }
}

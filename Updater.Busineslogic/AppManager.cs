/*
 * Reads the updater's settings from the appSettings section of the running program's config file,
 * writes one back through XMLHelper, and picks user-facing status texts in Turkish, Arabic or
 * English. Every property queries ConfigurationManager on each access, so nothing is cached here.
 * After SetSetting refreshes the section, the next read sees the new value. The Language property
 * drives every message getter, so changing the lang setting switches all texts at once.
 */
using System;
using System.Reflection;

namespace Updater.Busineslogic
{
    public static class AppManager
    {
        #region Degiskenler
        /// <summary>
        /// These constants are key names looked up in appSettings, not the values themselves; for
        /// example, the language is read from the key "tr".
        /// </summary>
        public const string lang = "tr";
        public const string http_update_xml_file_path = "http_update_xml_file_path";
        public const string download_file_path = "download_file_path";
        public const string start_program_path = "start_program_path";
        public const string local_version = "local_version";
        public const string local_Extract_folder_path = "local_Extract_folder_path";
        public const string applay_update_value= "applay_update_value";
        #endregion

        /// <summary>
        /// Each of these getters returns the raw string for its key, or null when the key is absent
        /// from appSettings, so callers must handle a missing setting.
        /// </summary>
        public static string HttpUpdateXMLFilePath
        {
            get
            {
               return System.Configuration.ConfigurationManager.AppSettings[http_update_xml_file_path];
            }
        }

        public static string DownloadedFilesPath
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings[download_file_path];
            }
        }

        public static string StartProgramPath
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings[start_program_path];
            }
        }

        public static string LocalVersion
        {
            get
            {
                return System.Configuration.ConfigurationManager.AppSettings[local_version];
            }
        }

        public static string ExtractFolderPath
        {
            get {
                return System.Configuration.ConfigurationManager.AppSettings[local_Extract_folder_path];
            }
        }

        public static string UpdateValue
        {
            get { return System.Configuration.ConfigurationManager.AppSettings[applay_update_value]; }
        }

        /// <summary>
        /// Same lookup for an arbitrary key; a missing key gives null.
        /// </summary>
        public static string GetSetting(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Writes a value into the executable's .config file on disk. SetValue2 searches the whole
        /// XML tree for an element whose key attribute matches case-insensitively after trimming,
        /// and sets its value attribute, trimmed. If no element has that key, nothing is added and
        /// the file is saved unchanged.
        /// </summary>
        public static void SetSetting(string key,string value)
        {
            var xml = new XMLHelper(Assembly.GetEntryAssembly().Location + ".config",false);
            xml.SetValue2(null, key, value);
            xml.Save();
            // ConfigurationManager caches appSettings, so without this refresh later reads in this
            // process would still return the old value.
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        public static Language Language
        {
            get { string key="Tr";
                try
                {
                    key = System.Configuration.ConfigurationManager.AppSettings[lang];
                } catch
                {
                }
                // Enum.TryParse is case-sensitive here, and on failure it leaves language at its
                // default, Tr; a missing or null setting also fails. For example, "Ar" gives Ar
                // and "En" gives En, while "ar" or "English" gives Tr; a numeric string such as
                // "2" gives En.
                Language language;
                Enum.TryParse(key, out language);
                return language;
            }
        }
        /// <summary>
        /// Each message getter compares Language to Tr, then Ar, and returns the English text for
        /// anything else, so adding a language means adding a branch to every getter.
        /// </summary>
        public static string LoadingMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "YÜKLENİYOR...";
                }else if (Language == Language.Ar)
                {
                    return "تحميل...";
                }
                else
                {
                    return "LOADING...";
                }
            }
            
        }

        public static string DownloadingMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "Dosyalar indiriliyor...";
                }
                else if (Language == Language.Ar)
                {
                    return "الملفات تحميل...";
                }
                else
                {
                    return "Downloading files...";
                }
            }
        }

        public static string ExtractingMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "Dosyalar ayıklanıyor...";
                }
                else if (Language == Language.Ar)
                {
                    return "الملفات فك ضغط...";
                }
                else
                {
                    return "Extracting files...";
                }
            }
        }

        public static string UpdatedMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "GÜNCELLENMİŞ.";
                }
                else if (Language == Language.Ar)
                {
                    return "تم التحديث." ;
                }
                else
                {
                    return "UPDATED.";
                }
            }
        }

        public static string YouHaveLastUpdateMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "Son Versiyonun Var.";
                }
                else if (Language == Language.Ar)
                {
                    return "لديك آخر اصدار.";
                }
                else
                {
                    return "You have last version.";
                }
            }
        }


        public static string WrongFileMsg
        {
            get
            {
                if (Language == Language.Tr)
                {
                    return "Yanlış exe dosyası yolu.";
                }
                else if (Language == Language.Ar)
                {
                    return "مسار ملف خاطىء." ;
                }
                else
                {
                    return "Wrong exe file path.";
                }
            }
        }
    }
    public enum Language
    {
        Tr,
        Ar,
        En
    }
}

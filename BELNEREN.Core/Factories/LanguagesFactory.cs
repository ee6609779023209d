/*
 * Holds a fixed catalogue of three UI languages and resolves a language by numeric ID. The list is
 * built lazily on first access to Languages and cached in a static field, so every caller shares
 * the same list and Language objects. Both lookups read through Languages, and an unknown ID falls
 * back to the default entry.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BELNEREN.Core.Factories
{
    public static class LanguagesFactory
    {
        /// <summary>
        /// Matches the Turkish entry's ID; if no entry has it, GetDefaultLanguage takes the first
        /// entry in the list.
        /// </summary>
        public const int DEFAULT_LANGUAGE_ID = 1;

        private static List<Language> lngs = null;

        public static List<Language> Languages
        {
            get
            {
                // The list is rebuilt when it is empty as well as when it is null. Each FilePath
                // uses VersionHelper.LanguageDirectory as it reads when the list is built.
                if (lngs == null || lngs.Count == 0)
                {
                    lngs = new List<Language>()
                    {
                        new Language() {
                            ID = 1,
                            Culture = "tr-TR",
                            Name = "Türkçe",
                            FullName="Türkçe(TR)",
                            FilePath = Path.Combine(VersionHelper.LanguageDirectory, "Turkish.lng"),
                            Direction = LanguageDirection.LeftToRight,
                            DefaultFont = "Arial",
                            FontFactor = 1
                        },
                        new Language() {
                            ID = 2,
                            Culture = "en-US",
                            Name = "English",
                            FullName="English(EN)",
                            FilePath = Path.Combine(VersionHelper.LanguageDirectory, "English.lng"),
                            Direction = LanguageDirection.LeftToRight,
                            DefaultFont = "Arial",
                            FontFactor = 1
                        },
                        new Language() {
                            ID = 3,
                            Culture = "ar-SY",
                            Name = "العربية",
                            FullName="العربية(AR)",
                            FilePath = Path.Combine(VersionHelper.LanguageDirectory, "Arabic.lng"),
                            Direction = LanguageDirection.RightToLeft,
                            DefaultFont = "Arial",
                            FontFactor = 1
                        }
                    };
                }
                return lngs;
            }
        }

        public static Language GetDefaultLanguage()
        {
            // SingleOrDefault throws if two entries share an ID, so IDs must stay unique.
            Language lng = Languages.SingleOrDefault(x => x.ID == DEFAULT_LANGUAGE_ID);
            if (lng != null) return lng;
            return Languages.First();
        }

        public static Language GetLanguage(int id)
        {
            // GetLanguage(7) finds nothing and returns the default, which is the Turkish entry
            // with ID 1.
            Language lng = Languages.SingleOrDefault(x => x.ID == id);
            if (lng != null) return lng;
            return GetDefaultLanguage();
        }
    }
}

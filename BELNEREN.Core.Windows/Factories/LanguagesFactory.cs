/*
 * Holds the fixed list of four languages the application can load and looks a language up by ID.
 * Languages builds the list lazily on first read. Each entry's file path is formed from
 * VersionHelper.LanguageDirectory at that moment. GetLanguage and GetDefaultLanguage both read
 * through Languages, so the list exists before any search. An unknown ID falls back to the default
 * language (ID 1), and if ID 1 were missing, to the first entry.
 */
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Helpers;
using BELNEREN.Core.Windows.Models;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Windows.Factories
{
    /// <summary>
    /// Yuklenebilecek dillerin listesi
    /// </summary>
    public static class LanguagesFactory
    {
        /// <summary>
        /// Must match the ID of one entry in Languages; otherwise GetDefaultLanguage falls back to
        /// the first entry.
        /// </summary>
        public const int DEFAULT_LANGUAGE_ID = 1;
        /// <summary>
        /// Cached list; it stays null until Languages is first read.
        /// </summary>
        private static List<Language> lngs;
        public static List<Language> Languages
        {
            get
            {
                // The list is rebuilt when it is null or empty, so a caller that clears it gets
                // all four entries back on the next read.
                if (lngs == null || lngs.Count == 0)
                {
                    //yeni dil geldiginde ekle
                    lngs = new List<Language> {
                        new Language()
                        {
                            // Using the constant here marks the Turkish entry as the default
                            // language.
                            ID = DEFAULT_LANGUAGE_ID,
                            Culture = "tr-TR",
                            Name = "Türkçe",
                            FullName = "Türkçe(TR)",
                            FilePath = VersionHelper.LanguageDirectory + "\\Turkish.lng",
                            Direction = LanguageDirection.LeftToRight,
                            DefaultFont = "Arial",
                            FontFactor = 1f
                        } ,
                        new Language()
                        {
                            ID =2,
                            Culture = "en-US",
                            Name = "English",
                            FullName = "English(EN)",
                            FilePath = VersionHelper.LanguageDirectory + "\\English.lng",
                            Direction = LanguageDirection.LeftToRight,
                            DefaultFont = "Arial",
                            FontFactor = 1f
                        } ,
                        new Language()
                        {
                            ID =3,
                            Culture = "ar-SY",
                            Name = "العربية",
                            FullName = "العربية(AR)",
                            FilePath = VersionHelper.LanguageDirectory + "\\Arabic.lng",
                            Direction = LanguageDirection.RightToLeft,
                            DefaultFont = "Arial",
                            FontFactor = 1f
                        } ,
                        new Language()
                        {
                            ID =4,
                            Culture = "ro-RO",
                            Name = "Romanian",
                            FullName = "Romanian(RO)",
                            FilePath = VersionHelper.LanguageDirectory + "\\Romanian.lng",
                            Direction = LanguageDirection.LeftToRight,
                            DefaultFont = "Arial",
                            FontFactor = 1f
                        } ,
                    };
                }
                // Returns the shared list itself, not a copy, so any change a caller makes affects
                // every later lookup.
                return lngs;
            }
        }

        /// <summary>
        /// default dil user atatan dil varsaydilan dilden yuklenebilri diceginden burada tanimlanmislardan birisi varsayilan olarak sokuyoruyz.
        /// eger varsayilan tanimli bir dil yok ise diger dillerden birisin derdincegini al varsa
        /// </summary>
        public static Language GetDefaultLanguage()
        {
            // SingleOrDefault throws if two entries share the ID and yields null if none has it.
            // First cannot meet an empty list, because Languages rebuilds an empty list.
            var d = Languages.SingleOrDefault(x => x.ID == DEFAULT_LANGUAGE_ID);
            return d ?? Languages.First();
        }

        /// <summary>
        /// Id deki degere gore dil alinir, tespit edilene kadar varsayilan dil alinir
        /// </summary>
        public static Language GetLanguage(int id)
        {
            // Example: GetLanguage(2) returns English. GetLanguage(9) finds no match and returns
            // the default, Turkish (ID 1).
            var s = Languages.SingleOrDefault(x => x.ID == id);
            if (s != null)
                return s;
            return Factories.LanguagesFactory.GetDefaultLanguage();
        }
    }
}

/*
 * Translates text keys for the current language from an XML file of LanguageRow entries and adds
 * unknown keys to that file. The language comes from LanguagesFactory on first access, and setting
 * it reloads the file. Get loads the rows on first use and returns the matching row's value or
 * else the key itself. Each matched row is recorded in translated, so text that was itself
 * returned as a translation is not added back as a new key.
 */
using BELNEREN.Core.Factories;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Helpers
{
    public static class LocalizerHelper
    {
        #region Feilds

        static Language currentLanguage;

        static List<LanguageRow> rows = null;

        static List<LanguageRow> translated = null;

        private static readonly object lockObject = new object();

        #endregion Feilds

        #region Properties

        public static Language CurrentLanguage
        {
            get
            {
                if (currentLanguage == null)
                {
                    currentLanguage = LanguagesFactory.GetDefaultLanguage();
                }

                return currentLanguage;
            }
            set
            {
                // A null value is replaced with the default language before the file is loaded.
                currentLanguage = value;
                if (currentLanguage == null)
                {
                    currentLanguage = LanguagesFactory.GetDefaultLanguage();
                }
                LoadLanguageFile();
            }
        }

        #endregion Properties

        #region Methods

        private static void LoadLanguageFile()
        {
            if (rows != null)
            {
                rows.Clear();
                rows = null;
            }

            lock (lockObject)
            {
                // The empty list is passed as a default; the null check below covers a null result
                // as well.
                rows = CurrentLanguage.FilePath.FromXmlFile<List<LanguageRow>>(new List<LanguageRow>());
            }

            if (rows == null)
            {
                rows = new List<LanguageRow>();
            }

            translated = new List<LanguageRow>();
        }

        internal static string Get(string key)
        {
            if (rows == null)
            {
                LoadLanguageFile();
            }

            // IsNullOrWhiteSpace also covers null and empty, and such keys come back unchanged.
            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
            {
                return key;
            }

            // Keys match while ignoring case under the current culture.
            var row = rows.FirstOrDefault(x => x.Key.Equals(key, System.StringComparison.CurrentCultureIgnoreCase));
            if (row != null)
            {
                // Each hit appends a clone, so translated grows by one on every successful lookup.
                translated.Add(row.Clone());
            }

            var result = row?.Value;
            // With no row, or a row whose value is null, the key itself is returned.
            if (result == null)
            {
                // Text that Get already returned as a translation, for example a label passed
                // through Get twice, is not added as a new key.
                var translatedRow = translated?.FirstOrDefault(x => x.Value.Equals(key, System.StringComparison.CurrentCultureIgnoreCase));
                if (translatedRow == null)
                {
                    // The new row is added in memory and the whole list is written back to the
                    // file, so later lookups of this key find that row.
                    rows.Add(new LanguageRow(key));
                    lock (lockObject)
                    {
                        CurrentLanguage.FilePath.ToXmlFile(rows);
                    }
                }
                return key;
            }
            else return result;
        }

        #endregion Methods
    }
}

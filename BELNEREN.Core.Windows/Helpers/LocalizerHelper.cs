/*
 * Translates UI strings from the XML file of the current language, which is loaded lazily into
 * rows. When a lookup misses, the key is appended as a new row and the whole list is saved back to
 * the file, so untranslated texts collect there.
 */
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Factories;
using BELNEREN.Core.Windows.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Helpers
{
    public static class LocalizerHelper
    {
        private static List<LanguageRow> rows = null;
        private static List<LanguageRow> translated = null;
        private static readonly object lockObject = new object();
        private static Language currentLanguage;
        public static Language CurrentLanguage
        {
            get
            {
                if (currentLanguage == null)
                    currentLanguage = LanguagesFactory.GetDefaultLanguage();
                return currentLanguage;
            }
            set
            {
                // Assigning null restores the default language, and any assignment reloads the
                // file, even if the language is unchanged.
                currentLanguage = value;
                if (currentLanguage == null)
                    currentLanguage = LanguagesFactory.GetDefaultLanguage();
                LoadLanguageFile();
            }
        }

        private static void LoadLanguageFile()
        {
            if (rows != null)
            {
                rows.Clear();
                rows = null;
            }

            lock (lockObject)
            {
                rows = CurrentLanguage.FilePath.FromXmlFile(new List<LanguageRow>());
            }

            if (rows == null)
                rows = new List<LanguageRow>();
            // Rebuilt on every load, so hits recorded for the previous language are dropped.
            translated = new List<LanguageRow>();
        }

        internal static string Get(string key)
        {
            if (rows == null)
                LoadLanguageFile();

            if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(key))
                return key;

            var row = rows.FirstOrDefault(x => x.Key.Equals(key, System.StringComparison.CurrentCultureIgnoreCase));
            // Each hit appends a clone, so a key that is looked up repeatedly appears repeatedly
            // in translated.
            if (row != null)
                translated.Add(row.Clone());

            var result = row?.Value;
            if (result == null)
            {
                // Skips saving when the key equals a translation that was already returned, so
                // passing translated text back in does not add it to the file as a new key.
                if (translated?.FirstOrDefault(x => x.Value.Equals(key, System.StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    rows.Add(new LanguageRow(key));
                    lock (lockObject)
                    {
                        CurrentLanguage.FilePath.ToXmlFile(rows);
                    }
                }

                return key;
            }

            return result;
        }
    }
}

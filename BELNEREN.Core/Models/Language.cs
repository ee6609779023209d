using BELNEREN.Core.Enums;

namespace BELNEREN.Core.Models
{
    /// <summary>
    /// One selectable interface language. FontFactor starts at 1.0, which leaves font sizes
    /// unchanged for languages that never set it.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Language ID used as indentifier in the database, must be unique.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Language name displayed on the comboBox when selecting language, also used as the file name when saving the language file.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// English name of the language.
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// Direction of the language either  Right to Left or Left to Right.
        /// </summary>
        public LanguageDirection Direction { get; set; }
        /// <summary>
        /// Font size factor, applied to the language on the translation process, use this to augment the font size if you think that the language's font is smaller than latin font, or to reduce it if you think it is bigger.
        /// </summary>
        public float FontFactor { get; set; } = 1.0f;
        /// <summary>
        /// Translation file path.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// if not null Set the certain Font to all Controls and its childrens when applying language translation.
        /// </summary>
        public string DefaultFont { get; set; }
        /// <summary>
        /// Culture info the the language to make the system wide localization.
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Initialize new language
        /// </summary>
        public Language()
        { }

        /// <summary>
        /// get language as string
        /// </summary>
        /// <returns>the language</returns>
        public override string ToString()
        {
            // Falls back to an empty string when Name is null, so the combo box and any string
            // concatenation never receive null.
            return Name ?? "";
        }
    }
}

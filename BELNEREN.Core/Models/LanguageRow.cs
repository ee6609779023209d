using System;
using System.Xml.Serialization;

namespace BELNEREN.Core.Models
{
    [Serializable]
    [XmlType("LanguageRow")]
    public class LanguageRow
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; both properties start as empty
        /// strings rather than null.
        /// </summary>
        public LanguageRow()
        {
            Key = "";
            Value = "";
        }

        /// <summary>
        /// The value starts as a copy of the key until it is set separately.
        /// </summary>
        public LanguageRow(string key)
        {
            Key = key;
            Value = key;
        }

        public LanguageRow(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Editing the returned row leaves this one unchanged, since the strings are immutable.
        /// </summary>
        public LanguageRow Clone()
        {
            return new LanguageRow() { Key = Key, Value = Value };
        }
    }
}

/*
 * A serializable key and value pair for a translation entry, displayed by its value.
 */
using System;
using System.Xml.Serialization;

namespace BELNEREN.Core.Windows.Models
{
    [Serializable]
    [XmlType(TypeName = "LanguageRow")]
    public class LanguageRow
    {

        public string Key { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }

        public LanguageRow(string key, string value)
        {
            Key = key;
            Value = value;
        }
        
        /// <summary>
        /// With only a key, the value starts equal to it, so a key of Save displays as Save.
        /// </summary>
        public LanguageRow(string key)
        {
            Key = key;
            Value = key;
        }

        public LanguageRow()
        {
            this.Key = "";
            this.Value = "";
        }

        /// <summary>
        /// Returns a new row holding the same key and value strings.
        /// </summary>
        public LanguageRow Clone()
        {
            return new LanguageRow()
            {
                Key = this.Key,
                Value = this.Value
            };
        }
    }
}

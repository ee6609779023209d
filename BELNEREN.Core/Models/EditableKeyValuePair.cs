namespace BELNEREN.Core.Models
{
    /// <summary>
    /// A key and value pair whose parts can be changed after creation (KeyValuePair's cannot),
    /// kept in lists that are edited in place and stored as JSON.
    /// </summary>
    public class EditableKeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }

        /// <summary>
        /// Used by the JSON reader, which then sets Key and Value.
        /// </summary>
        public EditableKeyValuePair()
        {
        }

        public EditableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return "[" + Key + ", " + Value + "]";
        }
    }
}

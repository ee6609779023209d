/*
 * Describes a comparison role with a lazily created identifier, a number and name, the scene
 * identifiers to compare and its shape result converters; Clone gives a copy with its own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace BELNEREN.Core.Windows.Models
{
    public class BELNERENRole
    {
        string id = "";
        public string ID
        {
            get
            {
                // A null or empty id gets a new GUID on first read, and later reads keep returning
                // that same value.
                if (string.IsNullOrEmpty(id))
                    id = Guid.NewGuid().ToString();
                return id;
            }
            set { id = value; }
        }
        public int Number { get; set; } = 1;
        public string Name { get; set; } = "Role";
        public List<string> ScenesIdsToCompare { get; set; } = new List<string>();
        public List<ShapeResultConverter> ShapeResultConverters { get; set; } = new List<ShapeResultConverter>();

        public BELNERENRole()
        { }

        public int ComparisonCount { get; set; }

        /// <summary>
        /// The copy keeps the same ID, so the original and the clone share one identity.
        /// </summary>
        public BELNERENRole Clone()
        {
            BELNERENRole role = new BELNERENRole()
            {
                ID = this.ID,
                Number = this.Number,
                Name = this.Name,
                ScenesIdsToCompare = ScenesIdsToCompare.ToList(),
                ComparisonCount = ComparisonCount,
                ShapeResultConverters = ShapeResultConverters.Select(x => x.Clone()).ToList()
                
            };
            return role;
        }

        public override string ToString()
        {
            // Shown as Number-Name, for example 1-Role with the default values.
            return string.Format("{0}-{1}", Number, Name);
        }
    }
}

/*
 * Describes a role: a numbered, named entry that lists the scene IDs to compare and the converters
 * that rewrite shape results. Its ID is created on first read and then kept, so clones share the
 * same ID.
 */
using BELNEREN.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class BELNERENRole
    {
        private string id = "";

        public string ID
        {
            get
            {
                // A null or empty ID is replaced by a new GUID when read, so the getter never
                // returns an empty string.
                if (string.IsNullOrEmpty(id)) { id = Guid.NewGuid().ToString(); }
                return id;
            }
            set => id = value;
        }
        public int Number { get; set; } = 1;
        public string Name { get; set; } = "Role";
        public int ComparisonCount { get; set; } = 0;
        public List<string> ScenesIdsToCompare { get; set; } = new List<string>();

        public List<ShapeResultConverter> ShapeResultConverters { get; set; } = new List<ShapeResultConverter>();

        public BELNERENRole Clone()
        {
            BELNERENRole role = new BELNERENRole()
            {
                ID = ID,
                Number = Number,
                Name = Name,
                ScenesIdsToCompare = ScenesIdsToCompare.ToList(),
                ComparisonCount = ComparisonCount,
                ShapeResultConverters = ShapeResultConverters.Select(x => x.Clone()).ToList()
            };
            return role;
        }

        public override string ToString()
        {
            // Gives "1-Role" with the default values.
            return string.Format("{0}-{1}", Number, Name);
        }
    }
}

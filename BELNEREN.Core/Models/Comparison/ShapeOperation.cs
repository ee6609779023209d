/*
 * Returns true when the shape with the stored ID has a result without an error. It returns false
 * when that result failed or when no result has that ID. The first result with the ID is used.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Comparison
{
    public class ShapeOperation : IOperation
    {
        public string ShapeID { get; set; }
        public string ShapeFullName { get; set; }

        public bool Execute(List<ShapeBELNERENResult> results)
        {
            ShapeBELNERENResult result = results?.FirstOrDefault(x => x.ShapeID == ShapeID);
            if (result == null) { return false; }

            return !result.Error;
        }

        public IOperation Clone()
        {
            return new ShapeOperation()
            {
                ShapeFullName = ShapeFullName,
                ShapeID = ShapeID
            };
        }

        public override string ToString()
        {
            // Shows the shape's full name in brackets, as "[ name ]".
            return "[ " + ShapeFullName + " ]";
        }
    }
}

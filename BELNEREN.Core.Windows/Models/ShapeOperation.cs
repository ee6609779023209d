/*
 * Checks one shape's result: Execute finds the first result whose ShapeID equals this one and
 * succeeds only if such a result exists and has no error flag. Clone copies both properties, and
 * ToString shows the name in brackets.
 */
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Windows.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Windows.Models
{
    public class ShapeOperation : IOperation
    {
        public string ShapeFullName { get; set; }
        public string ShapeID { get; set; }
        public bool Execute(List<ShapeBELNERENResult> results)
        {
            // A null or empty list, or no matching ID, gives null here and so false.
            var item = results?.FirstOrDefault(x => x.ShapeID == ShapeID);                  
            
            if (item == null)
                return false;

            return !item.Error;
        }
        public IOperation Clone()
        {
            return new ShapeOperation()
            {
                ShapeFullName = this.ShapeFullName,
                ShapeID = this.ShapeID,
            };
        }
        public override string ToString()
        {
            return $"[ {ShapeFullName} ]";             
        }        
    }
}

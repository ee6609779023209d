/*
 * Describes how one shape's outcome is decided: either a fixed redirect result or an operation
 * expression. Newtonsoft.Json reads and writes the expression through OperationConverter.
 */
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Interfaces;
using Newtonsoft.Json;

namespace BELNEREN.Core.Windows.Models
{
    public class ShapeResultConverter
    {
        public string ShapeID { get; set; }

        public string ShapeFullName { get; set; }

        public RedirectShapeResult RedirectShapeResult { get; set; }

        [JsonConverter(typeof(OperationConverter))]
        public IOperation Expression { get; set; }

        public override string ToString()
        {
            // When the redirect is Pass, the expression is not shown; the enum name is passed
            // through T() instead.
            if (RedirectShapeResult == RedirectShapeResult.Pass)
                return $"{ShapeFullName} = {RedirectShapeResult.ToString().T()}";
            else
                return $"{ShapeFullName} = {Expression?.ToString()}";
        }

        public ShapeResultConverter Clone()
        {
            // The expression is copied through IOperation.Clone, so the new object does not share
            // the original's expression instance; a null expression stays null.
            return new ShapeResultConverter()
            {
                 Expression = Expression?.Clone(),
                 RedirectShapeResult = RedirectShapeResult,
                 ShapeFullName = ShapeFullName,
                 ShapeID = ShapeID,
            };
        }
    }
}

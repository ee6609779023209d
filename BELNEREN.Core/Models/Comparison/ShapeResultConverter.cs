/*
 * Pairs a shape with an expression and a redirect mode for its result; the mode defaults to
 * Ignore. The expression is read from JSON through the operation converter, which picks its
 * concrete type. Cloning also clones the expression.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using Newtonsoft.Json;

namespace BELNEREN.Core.Models.Comparison
{
    public class ShapeResultConverter
    {
        public string ShapeID { get; set; }
        public string ShapeFullName { get; set; }

        [JsonConverter(typeof(OperationConverter))]
        public IOperation Expression { get; set; }

        public RedirectShapeResult RedirectShapeResult { get; set; } = RedirectShapeResult.Ignore;

        public override string ToString()
        {
            // In Ignore mode the expression is not shown; the mode's name is passed through T
            // instead.
            if(RedirectShapeResult == RedirectShapeResult.Ignore)
            {
                return ShapeFullName + " = " + RedirectShapeResult.ToString().T();
            }
            return ShapeFullName + " = " + Expression?.ToString();
        }

        public ShapeResultConverter Clone()
        {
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

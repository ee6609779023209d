/*
 * Combines two child operations into one boolean test over a list of shape results, so operations
 * nest into a tree that Execute evaluates, Clone copies child by child and ToString prints as a
 * parenthesized expression.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEREN.Core.Models.Comparison
{
    public class LogicalOperation : IOperation
    {
        /// <summary>
        /// Defaults to OR; any value other than AND or XOR is evaluated as OR.
        /// </summary>
        public OperationUnion Operation { get; set; } = OperationUnion.OR;

        [JsonConverter(typeof(OperationConverter))]
        public IOperation LeftOperation { get; set; }
        [JsonConverter(typeof(OperationConverter))]
        public IOperation RightOperation { get; set; }


        public IOperation Clone()
        {
            LogicalOperation operation = new LogicalOperation()
            {
                LeftOperation = this.LeftOperation?.Clone(),
                Operation = this.Operation,
                RightOperation = this.RightOperation?.Clone()
            };
            return operation;
        }

        public bool Execute(List<ShapeBELNERENResult> results)
        {

            // With one child missing, the other's result is returned as is, so a null left and a
            // right returning true gives true whatever Operation is; with both missing the result
            // is false.
            if (LeftOperation == null && RightOperation == null)
                return false;
            else if (LeftOperation != null && RightOperation == null)
                return LeftOperation.Execute(results);
            else if (LeftOperation == null && RightOperation != null)
                return RightOperation.Execute(results);
            else
            {
                // AND and OR short-circuit, so the right child is not run when the left already
                // decides the result; XOR always runs both.
                if (Operation == OperationUnion.AND)
                    return LeftOperation.Execute(results) && RightOperation.Execute(results);
                else if (Operation == OperationUnion.XOR)
                    return LeftOperation.Execute(results) ^ RightOperation.Execute(results);
                else
                    return LeftOperation.Execute(results) || RightOperation.Execute(results);
            }
        }

        public override string ToString()
        {
            return "( " + LeftOperation?.ToString() + " " + this.Operation.ToString().T() + " " + RightOperation?.ToString() + " )";
        }
    }
}

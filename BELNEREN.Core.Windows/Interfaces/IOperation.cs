/*
 * Contract for an operation that can clone itself and evaluate shape results to a bool.
 */
using BELNEREN.Core.Models.Comparison;
using System.Collections.Generic;

namespace BELNEREN.Core.Windows.Interfaces
{
    public interface IOperation
    {
        string ToString();
        IOperation Clone();
        bool Execute(List<ShapeBELNERENResult> results);
    }
}

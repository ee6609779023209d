/*
 * Cloneable operation whose Execute takes a list of comparison results and returns a bool.
 */
using BELNEREN.Core.Models.Comparison;
using System.Collections.Generic;

namespace BELNEREN.Core.Interfaces
{
    public interface IOperation
    {
        string ToString();
        IOperation Clone();
        bool Execute(List<ShapeBELNERENResult> results);
    }
}

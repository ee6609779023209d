/*
 * Log row contract with a settable Date and generator, plus GetHeader and ToString text.
 */
using System;

namespace BELNEREN.Core.Interfaces
{
    public interface ILogRow
    {
        DateTime Date { get; set; }
        Enums.LogGeneratedBy GenerateBy { get; set; }
        string GetHeader();
        string ToString();
    }
}

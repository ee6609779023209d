/*
 * Contract for a log row: its date, who generated it, a header line and text form.
 */
using BELNEREN.Core.Windows.Enums;
using System;

namespace BELNEREN.Core.Windows.Interfaces
{
    public interface ILogRow
    {
        DateTime Date { get; set; }
        LogGeneratedBy GenerateBy { get; set; }

        string GetHeader();
        string ToString();
    }
}

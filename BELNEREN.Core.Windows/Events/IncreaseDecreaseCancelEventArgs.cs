/*
 * Carries a cancellable request to adjust a tool: the constructor stores the requested
 * IncreaseDecrease value, and handlers can set the inherited Cancel flag.
 */
using BELNEREN.Core.Windows.Enums;
using System.ComponentModel;

namespace BELNEREN.Core.Windows.Events
{
    /// <summary>
    /// Данные для регулируемого инструмена
    /// </summary>
    public class IncreaseDecreaseCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Starts as Non, but the constructor always overwrites it with the value passed in.
        /// </summary>
        public IncreaseDecrease IncreaseDecrease { get; set; } = IncreaseDecrease.Non;
        public IncreaseDecreaseCancelEventArgs(IncreaseDecrease increaseDecrease)
        {
            IncreaseDecrease = increaseDecrease;
        }
    }
}

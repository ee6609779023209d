/*
 * Carries a cancellable movement request for a moving table: the constructor stores the direction,
 * and handlers can set the inherited Cancel flag.
 */
using BELNEREN.Core.Windows.Enums;
using System.ComponentModel;

namespace BELNEREN.Core.Windows.Events
{
    /// <summary>
    /// Данные для подвижного стола
    /// </summary>
    public class MovementCancelEventArgs : CancelEventArgs
    {
        public Movement Movement { get; set; } = Movement.Non;
        public MovementCancelEventArgs(Movement movement)
        {
            Movement = movement;
        }
    }
}

/*
 * Holds a port, bit and level as read-only event data, set once in the constructor, and renders
 * them as text.
 */
using System;

namespace GPIOWrapper
{
    public class GPIOEventArgs : EventArgs
    {
        public GPIOPort Port { get; }
        public GPIOBit Bit { get; }
        public GPIOBitValue Value { get; }

        public GPIOEventArgs(GPIOPort port, GPIOBit bit, GPIOBitValue value)
        {
            this.Port = port;
            this.Bit = bit;
            this.Value = value;
        }

        public override string ToString()
        {
            // Uses enum member names, e.g. port 3, bit 5, high gives "GPIO_3/Bit_5 (HIGH)".
            return $"{this.Port.ToString()}/{this.Bit.ToString()} ({this.Value.ToString()})";
        }
    }
}

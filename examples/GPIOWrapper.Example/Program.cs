using System;
using System.Threading;
using GPIOWrapper;

namespace GPIOWrapper.Example
{
    /// <summary>
    /// Opens the GPIO chip (here the Fintek stand-in), makes bits 0-3 of port 8 inputs and bits 4-7 outputs,
    /// writes the outputs and reads them back, then plays the machine: it drives input bit 2 high and low
    /// in the stand-in's pin-status register and prints the BitUp/BitDown edges the GPIO reports.
    /// Usage: mono GPIOWrapper.Example.exe
    /// </summary>
    static class Program
    {
        static int Main()
        {
            using (var gpio = new GPIO())
            {
                Console.WriteLine($"Open: {gpio.IsOpen}");
                if (!gpio.IsOpen)
                {
                    return 1;
                }
                gpio.BitUp += (s, e) => Console.WriteLine($"BitUp   {e}");
                gpio.BitDown += (s, e) => Console.WriteLine($"BitDown {e}");

                for (int i = 0; i < 8; i++)
                {
                    gpio.WriteBitState(GPIOPort.GPIO_8, (GPIOBit)i, i < 4 ? GPIOBitState.Input : GPIOBitState.Output);
                }
                gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_4, GPIOBitValue.HIGH);
                gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_6, GPIOBitValue.HIGH);
                gpio.WriteBitValue(GPIOPort.GPIO_8, GPIOBit.Bit_7, GPIOBitValue.LOW);
                Console.WriteLine($"Directions  {Bits(DirectionByte(gpio))}");
                Console.WriteLine($"Outputs     {Bits(gpio.ReadPortOutputValue(GPIOPort.GPIO_8))}  bit 6 reads {gpio.ReadBitOutputValue(GPIOPort.GPIO_8, GPIOBit.Bit_6)}");

                // The machine drives input bit 2 high, then low.
                Machine(0b0000_0100);
                Console.WriteLine($"Inputs      {Bits(gpio.ReadPortInputValue(GPIOPort.GPIO_8))}  bit 2 reads {gpio.ReadBitInputValue(GPIOPort.GPIO_8, GPIOBit.Bit_2)}");
                Machine(0b0000_0000);
                // A level on output bit 5's pin is no input edge: nothing is printed for it.
                Machine(0b0010_0000);
            }
            return 0;
        }

        /// <summary>Writes the stand-in's pin-status register of port 8, then gives the poller time to see it.</summary>
        static void Machine(int pins)
        {
            Console.WriteLine($"Machine sets pins {Bits((byte)pins)}");
            NativMethods.WriteGPIO(GPIO.PinStatusAddress(GPIOPort.GPIO_8), pins);
            Thread.Sleep(100);
        }

        static byte DirectionByte(GPIO gpio)
        {
            byte b = 0;
            for (int i = 0; i < 8; i++)
            {
                if (gpio.ReadBitState(GPIOPort.GPIO_8, (GPIOBit)i) == GPIOBitState.Output)
                {
                    b |= (byte)(1 << i);
                }
            }
            return b;
        }

        static string Bits(byte b) => Convert.ToString(b, 2).PadLeft(8, '0');
    }
}

/*
 * Tests the GPIO wrapper by writing port GPIO_1's pin-status register directly, as the machine
 * would, and checking what a GPIO instance reads back and which BitUp and BitDown events it
 * raises. Each test sets the register, opens a GPIO and attaches the edge recorder before changing
 * pins. Because events arrive asynchronously, each test then waits with a bounded poll.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using GPIOWrapper;
using Xunit;

namespace BELNEREN.Tests
{
    /// <summary>
    /// The GPIO on the Fintek stand-in: the test plays the machine by writing the pin-status register of port GPIO_1
    /// (a port no other part's tests use).
    /// </summary>
    public class GPIOTests
    {
        const GPIOPort Port = GPIOPort.GPIO_1;

        /// <summary>
        /// Overwrites the whole pin-status value, so each call sets every pin of the port at once.
        /// </summary>
        static void Machine(int pins) => NativMethods.WriteGPIO(GPIO.PinStatusAddress(Port), pins);

        /// <summary>
        /// Polls every 5 ms and returns silently after 10 seconds, so a timeout surfaces only in
        /// the assertion that follows.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Format D prints each enum's number, so GPIO_1 bit 0 records as "1/0". The queue is
        /// concurrent because handlers may run off the test thread.
        /// </summary>
        static ConcurrentQueue<string> Edges(GPIO gpio)
        {
            var edges = new ConcurrentQueue<string>();
            gpio.BitUp += (s, e) => edges.Enqueue($"up {e.Port:D}/{e.Bit:D}");
            gpio.BitDown += (s, e) => edges.Enqueue($"down {e.Port:D}/{e.Bit:D}");
            return edges;
        }

        [Fact]
        public void DirectionsBitsAndPortsAreWrittenAndReadAndAnInputEdgeIsRaisedOnce()
        {
            // Clearing outputs first lets the port output value equal exactly 0b0010_0000 once bit
            // 5 is set.
            NativMethods.WriteGPIO(GPIO.OutputAddress(Port), 0);
            Machine(0b0000_0001);
            using (var gpio = new GPIO())
            {
                var edges = Edges(gpio);
                Assert.True(gpio.IsOpen);
                gpio.WriteBitState(Port, GPIOBit.Bit_0, GPIOBitState.Input);
                gpio.WriteBitState(Port, GPIOBit.Bit_5, GPIOBitState.Output);
                gpio.WriteBitValue(Port, GPIOBit.Bit_5, GPIOBitValue.HIGH);

                Assert.Equal(GPIOBitState.Input, gpio.ReadBitState(Port, GPIOBit.Bit_0));
                Assert.Equal(GPIOBitState.Output, gpio.ReadBitState(Port, GPIOBit.Bit_5));
                Assert.Equal(GPIOBitValue.HIGH, gpio.ReadBitOutputValue(Port, GPIOBit.Bit_5));
                Assert.Equal(0b0010_0000, gpio.ReadPortOutputValue(Port));
                Assert.Equal(GPIOBitValue.HIGH, gpio.ReadBitInputValue(Port, GPIOBit.Bit_0));

                Machine(0b0000_0000);
                WaitFor(() => edges.Count == 1);
                Assert.Equal(0, gpio.ReadPortInputValue(Port));
                Machine(0b0000_0001);
                WaitFor(() => edges.Count == 2);
                // Gives any extra edge time to arrive before the exact-sequence assertion.
                Thread.Sleep(50);
                // The level bit 0 had when it became an input raised nothing; each change raised one edge.
                Assert.Equal(new[] { "down 1/0", "up 1/0" }, edges);
            }
        }

        [Fact]
        public void AnOutputBitsChangeRaisesNoEdge()
        {
            Machine(0);
            using (var gpio = new GPIO())
            {
                var edges = Edges(gpio);
                gpio.WriteBitState(Port, GPIOBit.Bit_2, GPIOBitState.Input);
                gpio.WriteBitState(Port, GPIOBit.Bit_3, GPIOBitState.Input);
                // The later direction must replace the earlier one, so bit 3 ends as an output.
                gpio.WriteBitState(Port, GPIOBit.Bit_3, GPIOBitState.Output);
                // Bit 3's pin follows its output; bit 2 (an input) changes last, so its edge shows the poller saw both.
                gpio.WriteBitValue(Port, GPIOBit.Bit_3, GPIOBitValue.HIGH);
                Machine(0b0000_1000);
                Thread.Sleep(50);
                Machine(0b0000_1100);
                WaitFor(() => edges.Count >= 1);
                // Same pause, so a wrongly raised bit 3 edge would be caught.
                Thread.Sleep(50);
                Assert.Equal(new[] { "up 1/2" }, edges);
            }
        }
    }
}

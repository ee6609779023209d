using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace GPIOWrapper
{
    /// <summary>
    /// The GPIO chip, reached only through NativMethods. Each port has three 8-bit registers:
    /// direction (1 = output), output data and pin status; bit n of each is GPIOBit n. Writes are
    /// read-modify-write under one lock. The driver has no callbacks, so a background thread polls
    /// the pin-status registers and raises BitUp (LOW to HIGH) and BitDown (HIGH to LOW) for the
    /// bits set to Input through this instance, from that one thread.
    /// </summary>
    public class GPIO : IDisposable
    {
        /// <summary>
        /// The one table of register addresses, in GPIOPort order: direction, output data, pin
        /// status. The tree does not give them; these follow the F81866 layout (bank base + 0, 1,
        /// 2). Confirm them against the Fintek SDK on the target.
        /// </summary>
        private static readonly int[,] Registers =
        {
            { 0xF0, 0xF1, 0xF2 }, // GPIO_0
            { 0xE0, 0xE1, 0xE2 }, // GPIO_1
            { 0xD0, 0xD1, 0xD2 }, // GPIO_2
            { 0xC0, 0xC1, 0xC2 }, // GPIO_3
            { 0xB0, 0xB1, 0xB2 }, // GPIO_4
            { 0xA0, 0xA1, 0xA2 }, // GPIO_5
            { 0x90, 0x91, 0x92 }, // GPIO_6
            { 0x80, 0x81, 0x82 }, // GPIO_7
            { 0x88, 0x89, 0x8A }  // GPIO_8
        };

        internal static int DirectionAddress(GPIOPort port) => Registers[(int)port, 0];
        internal static int OutputAddress(GPIOPort port) => Registers[(int)port, 1];
        internal static int PinStatusAddress(GPIOPort port) => Registers[(int)port, 2];

        private const int PollInterval = 10;

        private readonly object sync = new object();
        // Per port: the bits made inputs here, and their last polled levels.
        private readonly byte[] inputMask = new byte[Registers.GetLength(0)];
        private readonly byte[] lastPins = new byte[Registers.GetLength(0)];
        private readonly Thread poller;
        private volatile bool disposed;

        public event EventHandler<GPIOEventArgs> BitUp;
        public event EventHandler<GPIOEventArgs> BitDown;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the chip: it counts as open when the driver answers with success and a chip id.
        /// </summary>
        public GPIO()
        {
            uint icid;
            if (NativMethods.GetNowIcId(out icid) != 0 && icid != 0)
            {
                this.IsOpen = true;
                this.poller = new Thread(this.Poll) { IsBackground = true, Name = "GPIO poll" };
                this.poller.Start();
            }
            else
            {
                Trace.WriteLine($"GPIO: the chip did not open (id {icid}, error {Marshal.GetLastWin32Error()}).");
            }
        }

        public void WriteBitState(GPIOPort port, GPIOBit bit, GPIOBitState state)
        {
            lock (this.sync)
            {
                this.WriteBit(DirectionAddress(port), bit, state == GPIOBitState.Output);
                byte mask = (byte)(1 << (int)bit);
                if (state == GPIOBitState.Input)
                {
                    // The baseline is taken now, so an input raises no edge for the level it already has.
                    this.inputMask[(int)port] |= mask;
                    this.lastPins[(int)port] = (byte)((this.lastPins[(int)port] & ~mask) | (this.Read(PinStatusAddress(port)) & mask));
                }
                else
                {
                    this.inputMask[(int)port] &= (byte)~mask;
                }
            }
        }

        public GPIOBitState ReadBitState(GPIOPort port, GPIOBit bit) =>
            this.ReadBit(DirectionAddress(port), bit) ? GPIOBitState.Output : GPIOBitState.Input;

        public void WriteBitValue(GPIOPort port, GPIOBit bit, GPIOBitValue value)
        {
            lock (this.sync)
            {
                this.WriteBit(OutputAddress(port), bit, value == GPIOBitValue.HIGH);
            }
        }

        public GPIOBitValue ReadBitInputValue(GPIOPort port, GPIOBit bit) =>
            this.ReadBit(PinStatusAddress(port), bit) ? GPIOBitValue.HIGH : GPIOBitValue.LOW;

        public GPIOBitValue ReadBitOutputValue(GPIOPort port, GPIOBit bit) =>
            this.ReadBit(OutputAddress(port), bit) ? GPIOBitValue.HIGH : GPIOBitValue.LOW;

        public byte ReadPortInputValue(GPIOPort port) => this.Read(PinStatusAddress(port));

        public byte ReadPortOutputValue(GPIOPort port) => this.Read(OutputAddress(port));

        /// <summary>
        /// Stops polling; the registers keep their last values.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            if (this.poller != null && this.poller != Thread.CurrentThread)
            {
                this.poller.Join();
            }
            this.IsOpen = false;
        }

        /// <summary>
        /// Like a bus nobody answers, a closed chip or a failed read gives all ones, so bits read
        /// HIGH.
        /// </summary>
        private byte Read(int address)
        {
            int value;
            if (!this.IsOpen || NativMethods.ReadGPIO(address, out value) == 0)
            {
                return 0xFF;
            }
            return (byte)value;
        }

        private bool ReadBit(int address, GPIOBit bit) => (this.Read(address) & (1 << (int)bit)) != 0;

        private void WriteBit(int address, GPIOBit bit, bool one)
        {
            if (!this.IsOpen)
            {
                return;
            }
            byte mask = (byte)(1 << (int)bit);
            byte value = this.Read(address);
            value = one ? (byte)(value | mask) : (byte)(value & ~mask);
            if (NativMethods.WriteGPIO(address, value) == 0)
            {
                Trace.WriteLine($"GPIO: write to register 0x{address:X2} failed (error {Marshal.GetLastWin32Error()}).");
            }
        }

        private void Poll()
        {
            while (!this.disposed)
            {
                for (int port = 0; port < this.inputMask.Length; port++)
                {
                    byte changed, pins;
                    lock (this.sync)
                    {
                        if (this.inputMask[port] == 0)
                        {
                            continue;
                        }
                        pins = this.Read(PinStatusAddress((GPIOPort)port));
                        changed = (byte)((pins ^ this.lastPins[port]) & this.inputMask[port]);
                        this.lastPins[port] ^= changed;
                    }
                    for (int bit = 0; bit < 8 && !this.disposed; bit++)
                    {
                        if ((changed & (1 << bit)) == 0)
                        {
                            continue;
                        }
                        bool high = (pins & (1 << bit)) != 0;
                        var e = new GPIOEventArgs((GPIOPort)port, (GPIOBit)bit, high ? GPIOBitValue.HIGH : GPIOBitValue.LOW);
                        (high ? this.BitUp : this.BitDown)?.Invoke(this, e);
                    }
                }
                Thread.Sleep(PollInterval);
            }
        }
    }
}

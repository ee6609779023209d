/*
 * Holds the input and output byte images exchanged over Profinet-over-serial. Their sizes come
 * from the member counts of the ProfiNetInputBytes and ProfiNetOutputBytes enums, and the outputs
 * are extended by a shapes area. Enum values are used directly as list indexes, so they must run
 * 0..n-1. Bytes are read and written by enum member, and one setter addresses single bits across
 * consecutive bytes. Clone gives an independent copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Communication.Models
{
    public class ProfinetOverSerialData
    {
        List<byte> inputs;
        List<byte> outputs;

        public int ShapesBytesCount { get; }
        public IReadOnlyList<byte> Inputs => inputs;
        public IReadOnlyList<byte> Outputs => outputs;

        internal ProfinetOverSerialData(int shapesBytesCount)
        {
            // These count enum members rather than taking the highest value, which is why the
            // values must be contiguous from 0.
            var profiNetInputBytesCount = Enum.GetValues(typeof(Enums.ProfiNetInputBytes)).Cast<int>().Count();
            var profiNetOutputBytesCount = Enum.GetValues(typeof(Enums.ProfiNetOutputBytes)).Cast<int>().Count();

            ShapesBytesCount = shapesBytesCount;

            inputs = new List<byte>();
            for (int i = 0; i < profiNetInputBytesCount; i++) {
                inputs.Add(0);
            }

            outputs = new List<byte>();
            for (int i = 0; i < profiNetOutputBytesCount; i++) {
                outputs.Add(0);
            }

            // The shapes area starts on the last output enum byte and extends it by
            // ShapesBytesCount-1 bytes; with 16 shapes bytes and 5 enum members there are 20
            // output bytes. Zero or one adds nothing.
            for (int i = 1; i < ShapesBytesCount; i++) {
                outputs.Add(0);
            }
        }

        public byte GetValue(Enums.ProfiNetInputBytes inputByte) => inputs.ElementAt((int)inputByte);

        public byte GetValue(Enums.ProfiNetOutputBytes outputByte) => outputs.ElementAt((int)outputByte);

        public void SetValue(Enums.ProfiNetInputBytes inputByte, byte value) =>
            inputs[(int)inputByte] = value;

        public void SetValue(Enums.ProfiNetOutputBytes outputByte, byte value) =>
            outputs[(int)outputByte] = value;

        /// <summary>
        /// The bit offset may run past the named byte. For totalBitOffset 13, byteOffset is 1 and
        /// bitOffset is 5, so mask 0x20 is set or cleared in the byte after outputByte. An index
        /// past the list end throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetValue(Enums.ProfiNetOutputBytes outputByte, int totalBitOffset, bool value) {
            var byteOffset = totalBitOffset / 8;
            var bitOffset = totalBitOffset % 8;

            var outputsByte = outputs[(int)outputByte + byteOffset];
            if (value) {
                outputsByte = Convert.ToByte(outputsByte | Convert.ToByte(1 << bitOffset));
            } else {
                // ~ promotes the mask to int, but AND with a byte keeps the result within 0–255,
                // so Convert.ToByte does not overflow.
                outputsByte = Convert.ToByte(outputsByte & ~Convert.ToByte(1 << bitOffset));
            }

            outputs[(int)outputByte + byteOffset] = outputsByte;
        }

        public override string ToString() {
            // Output looks like "Inputs = 00 1A FF", with each byte as two uppercase hex digits.
            string inputsText = string.Join(" ", inputs.Select(x => x.ToString("X2")));
            string inputsLine = "Inputs = " + inputsText;
            string outputsText = string.Join(" ", outputs.Select(x => x.ToString("X2")));
            string outputsLine = "Outputs = " + outputsText;
            return inputsLine + Environment.NewLine + outputsLine;
        }

        /// <summary>
        /// The constructor first builds zeroed lists sized from ShapesBytesCount. The initializer
        /// then replaces them with element copies, so the clone shares no list with the original.
        /// </summary>
        public ProfinetOverSerialData Clone() => new ProfinetOverSerialData(ShapesBytesCount) {
            inputs = inputs.Select(x => x).ToList(),
            outputs = outputs.Select(x => x).ToList()
        };
    }
}

/*
 * Keeps the input and output byte images of a Profinet exchange. They are sized from the
 * ProfiNetInputBytes and ProfiNetOutputBytes enums, and the output image gets extra room for shape
 * bytes. Getters and setters index the images by each enum member's integer value, so they rely on
 * those values running from 0 up to the member count. Outputs can be set one byte at a time, or as
 * single bits at an offset from an output byte. Clone gives an independent copy, and ToString
 * prints both images as hex.
 */
using BELNEREN.Core.Windows.Communication.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class ProfinetOverSerialData
    {
        public int ShapesBytesCount { get; }
        public IReadOnlyList<byte> Inputs => inputs;
        public IReadOnlyList<byte> Outputs => outputs;

        private List<byte> inputs;
        private List<byte> outputs;

        /// <summary>
        /// Creates both images filled with zeros, one byte per enum member.
        /// </summary>
        internal ProfinetOverSerialData(int shapesBytesCount)
        {
            int maxInputsCount = Enum.GetValues(typeof(ProfiNetInputBytes)).Cast<int>().Count();
            int maxOutputsCount = Enum.GetValues(typeof(ProfiNetOutputBytes)).Cast<int>().Count();

            ShapesBytesCount = shapesBytesCount;
            inputs = new List<byte>();
            for (int i = 0; i < maxInputsCount; i++)
            {
                inputs.Add(0);
            }
            outputs = new List<byte>();
            for (int i = 0; i < maxOutputsCount; i++)
            {
                outputs.Add(0);
            }
            // Appends ShapesBytesCount minus one extra output bytes. With 16 shape bytes the
            // output image is the enum count plus 15 bytes. A count of 0 or 1 adds nothing.
            for (int i = 1; i < ShapesBytesCount; i++)
            {
                outputs.Add(0);
            }
        }

        public byte GetValue(ProfiNetInputBytes inputByte)
        {
            // ElementAt throws if the enum value falls outside the list.
            return inputs.ElementAt((int)inputByte);
        }
        public byte GetValue(ProfiNetOutputBytes outputByte)
        {
            return outputs.ElementAt((int)outputByte);
        }
        public void SetValue(ProfiNetInputBytes inputByte, byte value)
        {
            inputs[((int)inputByte)] = value;
        }
        public void SetValue(ProfiNetOutputBytes outputByte, byte value)
        {
            outputs[((int)outputByte)] = value;
        }
        /// <summary>
        /// Sets or clears one bit counted from outputByte across the following bytes. For example,
        /// totalBitOffset 11 gives byteNumber 1 and bitNumber 3, so bit 3 of the byte at outputByte
        /// + 1 changes. The offset is expected to be non-negative and to stay within the output
        /// image.
        /// </summary>
        public void SetValue(ProfiNetOutputBytes outputByte, int totalBitOffset, bool value)
        {
            int byteNumber = totalBitOffset / 8;
            int bitNumber = totalBitOffset % 8;

            byte outputByteValue = outputs[(int)outputByte + byteNumber];
            if (value)
            {
                outputByteValue = Convert.ToByte(outputByteValue | Convert.ToByte(1 << bitNumber));
            }
            else
            {
                // ~ promotes the mask to int, but the & with a byte keeps the result in the range
                // 0 to 255, so Convert.ToByte does not overflow.
                outputByteValue = Convert.ToByte(outputByteValue & ~Convert.ToByte(1 << bitNumber));
            }
            outputs[(int)outputByte + byteNumber] = outputByteValue;
        }
        public override string ToString()
        {
            string inputsString = string.Join(" ", inputs.Select(x => x.ToString("X2")));
            string inputText = "Inputs = " + inputsString;

            // Each byte is written as two uppercase hex digits separated by spaces, with inputs on
            // one line and outputs on the next.
            string outputsString = string.Join(" ", outputs.Select(x => x.ToString("X2")));
            string outputText = "Outputs = " + outputsString;

            return inputText + Environment.NewLine + outputText;
        }

        public ProfinetOverSerialData Clone()
        {
            // The constructor builds zero-filled lists of the right size, and the initializer then
            // replaces them with copies. The clone therefore shares no list with the original.
            return new ProfinetOverSerialData(this.ShapesBytesCount)
            {
                inputs = this.inputs.Select(x => x).ToList(),
                outputs = this.outputs.Select(x => x).ToList()
            };
        }
    }
}

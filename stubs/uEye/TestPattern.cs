// Stand-in for the IDS uEye .NET interface (uEyeDotNet.dll): the simulated camera's picture.
// A colour gradient (red grows to the right, green downwards, blue to the left) with a white
// 64×64 square that moves 8 pixels to the right per frame, encoded in the camera's pixel format.
using System;
using System.Runtime.InteropServices;
using uEye.Defines;

namespace uEye
{
    internal static class TestPattern
    {
        public static void Write(IntPtr target, int width, int height, int pitch, ColorMode mode, RopEffectMode rop, int frameNumber)
        {
            int bytesPerPixel = Camera.BitsPerPixel(mode) / 8;
            byte[] line = new byte[pitch];
            int squareX = width > 64 ? (frameNumber * 8) % (width - 64) : 0;
            int squareY = Math.Max(0, height / 2 - 32);

            for (int y = 0; y < height; y++)
            {
                int sy = (rop & RopEffectMode.UpDown) == RopEffectMode.UpDown ? height - 1 - y : y;
                for (int x = 0; x < width; x++)
                {
                    int sx = (rop & RopEffectMode.LeftRight) == RopEffectMode.LeftRight ? width - 1 - x : x;
                    double r, g, b;
                    if (sx >= squareX && sx < squareX + 64 && sy >= squareY && sy < squareY + 64)
                    {
                        r = g = b = 1.0;
                    }
                    else
                    {
                        r = width > 1 ? (double)sx / (width - 1) : 0;
                        g = height > 1 ? (double)sy / (height - 1) : 0;
                        b = 1.0 - r;
                    }
                    Encode(line, x * bytesPerPixel, mode, r, g, b);
                }
                Marshal.Copy(line, 0, target + y * pitch, pitch);
            }
        }

        private static void Encode(byte[] line, int offset, ColorMode mode, double r, double g, double b)
        {
            double gray = (r + g + b) / 3.0;
            switch (mode)
            {
                case ColorMode.Mono8:
                case ColorMode.SensorRaw8:
                    line[offset] = (byte)Math.Round(gray * 255);
                    break;
                case ColorMode.Mono10:
                case ColorMode.SensorRaw10:
                    PutWord(line, offset, (int)Math.Round(gray * 0x3FF));
                    break;
                case ColorMode.Mono12:
                case ColorMode.SensorRaw12:
                    PutWord(line, offset, (int)Math.Round(gray * 0xFFF));
                    break;
                case ColorMode.Mono16:
                case ColorMode.SensorRaw16:
                    PutWord(line, offset, (int)Math.Round(gray * 0xFFFF));
                    break;
                case ColorMode.BGR5Packed:
                    PutWord(line, offset, Scale(b, 0x1F) | (Scale(g, 0x1F) << 5) | (Scale(r, 0x1F) << 10));
                    break;
                case ColorMode.BGR565Packed:
                    PutWord(line, offset, Scale(b, 0x1F) | (Scale(g, 0x3F) << 5) | (Scale(r, 0x1F) << 11));
                    break;
                case ColorMode.BGR8Packed:
                case ColorMode.BGRA8Packed:
                    line[offset] = (byte)Scale(b, 255);
                    line[offset + 1] = (byte)Scale(g, 255);
                    line[offset + 2] = (byte)Scale(r, 255);
                    if (mode == ColorMode.BGRA8Packed) line[offset + 3] = 255;
                    break;
                case ColorMode.RGB8Packed:
                case ColorMode.RGBA8Packed:
                    line[offset] = (byte)Scale(r, 255);
                    line[offset + 1] = (byte)Scale(g, 255);
                    line[offset + 2] = (byte)Scale(b, 255);
                    if (mode == ColorMode.RGBA8Packed) line[offset + 3] = 255;
                    break;
                case ColorMode.BGR10Packed:
                    PutDWord(line, offset, (uint)(Scale(b, 0x3FF) | (Scale(g, 0x3FF) << 10) | (Scale(r, 0x3FF) << 20)));
                    break;
                case ColorMode.RGB10Packed:
                    PutDWord(line, offset, (uint)(Scale(r, 0x3FF) | (Scale(g, 0x3FF) << 10) | (Scale(b, 0x3FF) << 20)));
                    break;
                default:
                    // Unpacked: one 16-bit word per colour (10 or 12 bits used), with alpha last.
                    bool twelve = mode == ColorMode.BGR12Unpacked || mode == ColorMode.RGB12Unpacked || mode == ColorMode.BGRA12Unpacked || mode == ColorMode.RGBA12Unpacked;
                    bool bgr = mode == ColorMode.BGR10Unpacked || mode == ColorMode.BGR12Unpacked || mode == ColorMode.BGRA12Unpacked;
                    int max = twelve ? 0xFFF : 0x3FF;
                    PutWord(line, offset, Scale(bgr ? b : r, max));
                    PutWord(line, offset + 2, Scale(g, max));
                    PutWord(line, offset + 4, Scale(bgr ? r : b, max));
                    if (mode == ColorMode.BGRA12Unpacked || mode == ColorMode.RGBA12Unpacked) PutWord(line, offset + 6, max);
                    break;
            }
        }

        private static int Scale(double value, int max)
        {
            return (int)Math.Round(value * max);
        }

        private static void PutWord(byte[] line, int offset, int value)
        {
            line[offset] = (byte)(value & 0xFF);
            line[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        private static void PutDWord(byte[] line, int offset, uint value)
        {
            line[offset] = (byte)(value & 0xFF);
            line[offset + 1] = (byte)((value >> 8) & 0xFF);
            line[offset + 2] = (byte)((value >> 16) & 0xFF);
            line[offset + 3] = (byte)((value >> 24) & 0xFF);
        }
    }
}

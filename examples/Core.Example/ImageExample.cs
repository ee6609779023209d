using BELNEREN.Core.Models.Image;
using System;
using System.IO;

namespace Core.Example
{
    /// <summary>
    /// Loads the image file given as argument into a CImage and prints its size and brightness.
    /// </summary>
    static class ImageExample
    {
        public static int Run(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Console.WriteLine($"No such image file: {filePath}");
                return 1;
            }

            using (var image = new CImage(filePath, 255))
            {
                Console.WriteLine($"Image {Path.GetFileName(filePath)}: {image.Width} x {image.Height}, {image.Channels} channels, brightness {image.ImageBrightness():0.00}");
            }
            return 0;
        }
    }
}

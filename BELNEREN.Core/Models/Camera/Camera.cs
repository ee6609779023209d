/*
 * Holds one camera's identity, capture settings and scene list as settable properties. It also
 * gives a "number-name" text label and a copy method that gives each copy its own scene list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BELNEREN.Core.Enums;

namespace BELNEREN.Core.Models.Camera
{
    public class Camera
    {
        public int Number { get; set; }
        public int Index { get; set; }
        public string SourceFilePath { get; set; }
        public string SerialNumber { get; set; }
        public string Model { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public Size Resolution { get; set; }
        public decimal FrameRate { get; set; }
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int Sharpness { get; set; }
        public bool FlipVertical { get; set; }
        public bool FlipHorizontal { get; set; }
        /// <summary>
        /// Starts as an empty list so that Clone can enumerate it without a null check. Clone
        /// throws if this is set to null, because Select does not accept a null source.
        /// </summary>
        public List<CameraScene> Scenes { get; set; } = new List<CameraScene>();
        public CameraType CameraType { get; set; }

        public override string ToString()
        {
            // For example, Number 3 and Name "Front" give "3-Front".
            return $"{Number}-{Name}";
        }
        public void Dispose()
        {

        }
        public Camera Clone()
        {
            // The copy gets a new list built from each scene's own Clone, so adding or removing
            // scenes on the copy leaves this camera's list unchanged. Resolution is a Size struct,
            // so its value is copied.
            return new Camera()
            {
                Brightness = Brightness,
                CameraType = CameraType,
                Contrast = Contrast,
                FlipHorizontal = FlipHorizontal,
                FlipVertical = FlipVertical,
                ID = ID,
                Index = Index,
                Model = Model,
                Name = Name,
                Number = Number,
                Resolution = Resolution,
                Scenes = Scenes.Select(x => x.Clone()).ToList(),
                SerialNumber = SerialNumber,
                Sharpness = Sharpness
            };
        }
    }
}

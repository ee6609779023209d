/*
 * Pairs a shape's source image and mask with its scores and a training flag, and releases both
 * images on Dispose.
 */
using BELNEREN.Core.Interfaces;
using System;

namespace BELNEREN.Core.Windows.Models
{
    public class ShapeTrainingImage : IDisposable
    {
        public string Text { get; set; }//Error Reason Text

        public IImage SourceImage { get; set; }//train shape image or label image

        public IImage TrainImage { get; set; }//train mask

        public float Result { get; set; }

        public string ImageDataId { get; }                

        /// <summary>
        /// New instances are included in training until this is set to false.
        /// </summary>
        public bool IncludeInTraining { get; set; } = true;


        /// <summary>
        /// 0: NG, 1:OK
        /// </summary>
        public float GeneralResult { get; }       

        public ShapeTrainingImage(float generalResult, string imageDataId)
        {
            GeneralResult = generalResult;
            ImageDataId = imageDataId;
        }

        public void Dispose()
        {
            // Each image is set to null after disposal, so a second Dispose call finds null and
            // disposes nothing twice.
            this.SourceImage?.Dispose();
            this.SourceImage = null;

            this.TrainImage?.Dispose();
            this.TrainImage = null;
        }
    }
}

/*
 * Send-data payload for a comparison outcome. It carries the role, an error flag, the camera
 * scenes paired with their cameras, and the shape results listed as errors.
 */
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Windows.Communication.Interfaces;
using BELNEREN.Core.Windows.Models;
using System.Collections.Generic;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class ComparisonSendData : ICommunicationSendData
    {
        public BELNERENRole Role { get; set; }
        public bool IsError { get; set; }
        public List<KeyValuePair<Camera, CameraScene>> CameraScenes { get; set; }
        public List<ShapeBELNERENResult> ErrorShapes { get; set; }
    }
}

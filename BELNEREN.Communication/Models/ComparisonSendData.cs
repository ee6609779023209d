/*
 * A comparison result handed to Send: IsError picks the ok or error reply, Role supplies its
 * number or text, and ErrorShapes names the failed shapes or clears their bits.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using System.Collections.Generic;

namespace BELNEREN.Communication.Models
{
	public class ComparisonSendData : ICommunicationSendData
	{
		public BELNERENRole Role { get; set; }
		public bool IsError { get; set; }

		public List<KeyValuePair<Camera, CameraScene>> CameraScenes { get; set; }
		public List<ShapeBELNERENResult> ErrorShapes { get; set; }
	}
}

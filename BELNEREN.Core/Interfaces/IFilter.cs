/*
 * A disposable filter that takes an image and two threshold values and returns an IImage.
 */
using System;

namespace BELNEREN.Core.Interfaces
{
	public interface IFilter : IDisposable
	{
		IImage Applay(IImage image, double threshold, double threshold3);
	}
}

/*
 * Asynchronous comparison of a source image against a captured one for a single shape and its
 * bounds. The caller also passes the shape's child shapes, a results collection and the settings,
 * and gets back one BELNERENResult.
 */
using BELNEREN.Core.Models.Comparison;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace BELNEREN.Core.Interfaces
{
	public interface IComparer : IDisposable
	{
		Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting);
	}
}

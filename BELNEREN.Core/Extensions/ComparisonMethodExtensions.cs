/*
 * Sorts ComparisonMethod values into groups that callers branch on. Seven point-based methods
 * count as applied to cells and as drawing error points, and four of those also need sensitivity
 * cleared.
 */
using BELNEREN.Core.Enums;

namespace BELNEREN.Core.Extensions
{
	public static class ComparisonMethodExtensions
	{
		public static bool IsApplyToCells(this ComparisonMethod method)
		{
			return (method == ComparisonMethod.ColorPoints
					|| method == ComparisonMethod.BlackWhitePoints
					|| method == ComparisonMethod.EdgePoints
					|| method == ComparisonMethod.GrayPoints
					|| method == ComparisonMethod.SobleEdgePoints
					|| method == ComparisonMethod.BlackWhiteInvertedPoints
					|| method == ComparisonMethod.RangedGrayPoints);
		}

		public static bool IsDrawErrorPoints(this ComparisonMethod method)
		{
			return IsApplyToCells(method);
		}

		/// <summary>
		/// This is a subset of IsApplyToCells: ColorPoints, GrayPoints and SobleEdgePoints return
		/// false here.
		/// </summary>
		public static bool IsNeedToClearSensitivity(this ComparisonMethod method)
		{
			return (method == ComparisonMethod.BlackWhitePoints
					|| method == ComparisonMethod.EdgePoints
					|| method == ComparisonMethod.BlackWhiteInvertedPoints
					|| method == ComparisonMethod.RangedGrayPoints);
		}
	}
}

/*
 * Tests a C1DragHelperMode flags value for single flags, so a combined mode, such as TranslateX
 * with Inertia, answers true to each of its parts.
 */
namespace C1.WPF.Core
{
	internal static class C1DragHelperModeExtensions
	{
		public static bool TranslateX(this C1DragHelperMode mode)
		{
			// Comparing against the flag instead of zero means a flag made of several bits counts
			// only when all of its bits are set.
			return (mode & C1DragHelperMode.TranslateX) == C1DragHelperMode.TranslateX;
		}

		public static bool TranslateY(this C1DragHelperMode mode)
		{
			return (mode & C1DragHelperMode.TranslateY) == C1DragHelperMode.TranslateY;
		}

		public static bool IsInertial(this C1DragHelperMode mode)
		{
			return (mode & C1DragHelperMode.Inertia) == C1DragHelperMode.Inertia;
		}

		public static bool TranslateRailX(this C1DragHelperMode mode)
		{
			return (mode & C1DragHelperMode.TranslateRailX) == C1DragHelperMode.TranslateRailX;
		}

		public static bool TranslateRailY(this C1DragHelperMode mode)
		{
			return (mode & C1DragHelperMode.TranslateRailY) == C1DragHelperMode.TranslateRailY;
		}
	}
}

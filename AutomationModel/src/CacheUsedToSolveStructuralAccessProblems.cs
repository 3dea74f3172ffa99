/*
 * Keeps one static string that any code in the process can read or overwrite.
 */
namespace AutomationModel
{
	public static class CacheUsedToSolveStructuralAccessProblems
	{
		/// <summary>
		/// Null until some code assigns it.
		/// </summary>
		public static string BarcodeUsedToStartAutomation { get; set; }
	}
}

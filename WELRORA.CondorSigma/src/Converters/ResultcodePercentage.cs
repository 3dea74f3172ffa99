/*
 * Pairs an optional byte percentage with a flag marking it as failed.
 */
namespace WELRORA.CondorSigma.Converters
{
    public struct ResultcodePercentage
    {
        public byte? Percentage { get; set; }
        public bool PercentageFailed { get; set; }
    }
}

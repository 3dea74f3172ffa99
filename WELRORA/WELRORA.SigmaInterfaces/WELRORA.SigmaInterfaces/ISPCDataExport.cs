namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An export of SPC data to another system.
    /// </summary>
    public interface ISPCDataExport
    {
        void Init();

        void InjectEvaluator(IEvaluator evaluator);
    }
}

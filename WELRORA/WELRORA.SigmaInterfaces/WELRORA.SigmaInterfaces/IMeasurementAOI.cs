namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A measurement from an area-of-interest (image) method, evaluated afterwards.
    /// </summary>
    public interface IMeasurementAOI : IMeasurement
    {
        void Evaluate(IEvaluator evaluator);
    }
}

namespace WELRORA.MeasurementResultStatistics
{
    /// <summary>
    /// What a measurement graph is drawn for.
    /// </summary>
    public enum MeasurementGraphOutput
    {
        Screen,
        RawGraph
    }
}

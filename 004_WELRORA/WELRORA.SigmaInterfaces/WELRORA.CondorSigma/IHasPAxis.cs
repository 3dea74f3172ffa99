namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor that turns on its own rotational (P) axis.
    /// </summary>
    public interface IHasPAxis
    {
        IPAxis Axis { get; }
    }
}

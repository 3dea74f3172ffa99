using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A tool that tries the focus algorithms on the tester.
    /// </summary>
    public interface IFocusAlgoritmTester
    {
        void InjectDependencies(ITester tester);
    }
}

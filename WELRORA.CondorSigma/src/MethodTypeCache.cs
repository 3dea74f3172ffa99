namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method type as cached by the program.
    /// </summary>
    public class MethodTypeCache
    {
        /// <summary>
        /// The name of the class that implements the method type.
        /// </summary>
        public string MethodTypeClass { get; set; }
    }
}

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Makes objects of the types in the program's composed modules by type name, e.g. for a
    /// stored configuration that names its types.
    /// </summary>
    public interface IObjectFactory
    {
        /// <summary>
        /// An object of the named type (its full name).
        /// </summary>
        object CreateObject(string typeName);
    }
}

// Stands in for the SPC model library's (WELRORA.SPCModel) services that it offers the query library.
namespace WELRORA.SPCModel
{
    /// <summary>
    /// What the SPC model offers the query screen; one for the program.
    /// </summary>
    public sealed class SPCServicesForQuery
    {
        public static SPCServicesForQuery Instance { get; } = new SPCServicesForQuery();

        private SPCServicesForQuery()
        {
        }
    }
}

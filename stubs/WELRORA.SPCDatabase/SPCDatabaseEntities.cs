// Stands in for the Entity Framework context of the SQL Server database (EF6 database-first); the rows live in DataRepository.
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The connection to the SPC database; its connection string names the model's metadata and
    /// the SQL Server connection.
    /// </summary>
    public class SPCDatabaseEntities : DbContext
    {
        /// <summary>
        /// Where the model's metadata is found.
        /// </summary>
        public const string Metadata = "res://*/SPCDatabase.csdl|res://*/SPCDatabase.ssdl|res://*/SPCDatabase.msl";

        /// <summary>
        /// The connection of the "SPCDatabaseEntities" connection string of the program's configuration.
        /// </summary>
        public SPCDatabaseEntities()
            : base("name=SPCDatabaseEntities")
        {
        }

        public SPCDatabaseEntities(EntityConnection connection)
            : base(connection, true)
        {
        }
    }
}

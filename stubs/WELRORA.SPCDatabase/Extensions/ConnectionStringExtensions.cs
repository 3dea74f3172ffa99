// Stands in for the data layer's connection string helpers.
using System;
using System.Data.Entity.Core.EntityClient;

namespace WELRORA.SPCDatabase.Extensions
{
    public static class ConnectionStringExtensions
    {
        /// <summary>
        /// True for a SQL Server LocalDB data source, e.g. "(localdb)\MSSQLLocalDB".
        /// </summary>
        public static bool IsLocalDb(this string dataSource)
        {
            return dataSource != null && dataSource.TrimStart().StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The SQL Server connection string wrapped as the Entity Framework connection string of the
        /// SPC database model.
        /// </summary>
        public static string ToEntityConnectionString(this string sqlConnectionString)
        {
            var builder = new EntityConnectionStringBuilder
            {
                Metadata = SPCDatabaseEntities.Metadata,
                Provider = "System.Data.SqlClient",
                ProviderConnectionString = sqlConnectionString
            };
            return builder.ToString();
        }
    }
}

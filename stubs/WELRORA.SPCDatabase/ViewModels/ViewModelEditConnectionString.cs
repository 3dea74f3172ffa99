// Stands in for the data layer's view model that edits the database connection in the program's configuration file.
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase.ViewModels
{
    /// <summary>
    /// The SQL Server connection of the SPCDatabaseEntities connection string in the program's
    /// configuration file: shown, edited and written back. The metadata and provider parts of the
    /// entity connection string are kept.
    /// </summary>
    public class ViewModelEditConnectionString : SimpleINotifyPropertyChangedImplementation
    {
        public const string ConnectionStringName = "SPCDatabaseEntities";

        private readonly string _configFile;
        private string _providerConnectionString;

        /// <param name="errorMessage">Why the connection is edited (e.g. the database was not reached); may be null.</param>
        public ViewModelEditConnectionString(string errorMessage)
            : this(errorMessage, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
        {
        }

        public ViewModelEditConnectionString(string errorMessage, string configFile)
        {
            ErrorMessage = errorMessage;
            _configFile = configFile;
            _providerConnectionString = new EntityConnectionStringBuilder(GetEntry().Attribute("connectionString").Value).ProviderConnectionString;
        }

        public string ErrorMessage { get; }

        /// <summary>
        /// The SQL Server part, e.g. "data source=.\SQLEXPRESS;initial catalog=SPCDatabase;integrated security=True".
        /// </summary>
        public string ProviderConnectionString
        {
            get { return _providerConnectionString; }
            set
            {
                _providerConnectionString = value;
                OnPropertyChanged(nameof(ProviderConnectionString));
            }
        }

        /// <summary>
        /// Writes the connection string to the configuration file; a string that is not a valid
        /// SQL Server connection string throws and nothing is written.
        /// </summary>
        public void Save()
        {
            // Throws ArgumentException for a malformed string.
            var sqlBuilder = new SqlConnectionStringBuilder(ProviderConnectionString);

            XDocument document = XDocument.Load(_configFile);
            XElement entry = GetEntry(document);
            var entityBuilder = new EntityConnectionStringBuilder(entry.Attribute("connectionString").Value)
            {
                ProviderConnectionString = sqlBuilder.ConnectionString
            };
            entry.SetAttributeValue("connectionString", entityBuilder.ConnectionString);
            document.Save(_configFile);
        }

        private XElement GetEntry()
        {
            return GetEntry(XDocument.Load(_configFile));
        }

        private static XElement GetEntry(XDocument document)
        {
            XElement entry = document.Root?.Element("connectionStrings")?.Elements("add")
                .FirstOrDefault(e => (string)e.Attribute("name") == ConnectionStringName);
            if (entry == null)
                throw new InvalidOperationException($"The configuration file has no connection string '{ConnectionStringName}'.");
            return entry;
        }
    }
}

// Stands in for the administration of the SQL Server database (create, update, populate, delete, backup, restore); the database is the tables in memory, kept in one XML file (the backup format) named after the connection's initial catalog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase.Extensions;

namespace WELRORA.SPCDatabase
{
    public partial class DataRepository
    {
        /// <summary>
        /// The version of the database this program works with.
        /// </summary>
        public const int CurrentDatabaseVersion = 1;

        /// <summary>
        /// The file, in the backup folder, that holds the backup of all tables.
        /// </summary>
        public const string BackupFileName = "SPCDatabase.xml";

        private static string _s_databaseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private readonly object _storeLock = new object();
        private string _databaseFile;
        private int _storedVersion = CurrentDatabaseVersion;
        private SPCDatabaseEntities _dataContext;

        /// <summary>
        /// The folder that holds the database files, as a database server keeps them: the current
        /// user's local application data until another is set. Setting it opens the database there.
        /// </summary>
        public static string DatabaseDirectory
        {
            get { return _s_databaseDirectory; }
            set
            {
                _s_databaseDirectory = value;
                _s_instance.Open();
            }
        }

        /// <summary>
        /// The connection to the database; the one of the program's configuration until another is
        /// set. Setting it opens the database of the new connection.
        /// </summary>
        public SPCDatabaseEntities DataContext
        {
            get { return _dataContext ?? (_dataContext = new SPCDatabaseEntities()); }
            set
            {
                _dataContext = value;
                Open();
            }
        }

        public bool IsLocalDb { get; set; }

        /// <summary>
        /// The version read by the last GetDatabaseVersionNumber.
        /// </summary>
        public int DatabaseVersion { get; private set; }

        public bool CheckIfAvailable()
        {
            return File.Exists(_databaseFile);
        }

        /// <summary>
        /// Reads the version of the database; throws EntityException when there is no database.
        /// </summary>
        public int GetDatabaseVersionNumber()
        {
            RequireDatabase();
            DatabaseVersion = _storedVersion;
            return DatabaseVersion;
        }

        /// <summary>
        /// True when the database has the version of this program.
        /// </summary>
        public bool CheckVersion()
        {
            return GetDatabaseVersionNumber() == CurrentDatabaseVersion;
        }

        public string GetDatabaseManagerVersion()
        {
            return "In-memory database stand-in " + typeof(DataRepository).Assembly.GetName().Version;
        }

        /// <summary>
        /// The SQL Server connection string of the current connection: the one set in DataContext, else
        /// the "SPCDatabaseEntities" connection string of the program's configuration file; null when
        /// there is none.
        /// </summary>
        public string GetQueryCommandConnectionString()
        {
            if (_dataContext != null)
            {
                DbConnection connection = _dataContext.Database.Connection;
                return (connection as EntityConnection)?.StoreConnection?.ConnectionString ?? connection.ConnectionString;
            }
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (string.IsNullOrEmpty(configFile) || !File.Exists(configFile))
            {
                return null;
            }
            string entityConnectionString = XDocument.Load(configFile).Descendants("connectionStrings").Elements("add")
                .Where(e => (string)e.Attribute("name") == "SPCDatabaseEntities").Select(e => (string)e.Attribute("connectionString")).FirstOrDefault();
            return entityConnectionString == null ? null : new EntityConnectionStringBuilder(entityConnectionString).ProviderConnectionString;
        }

        /// <summary>
        /// Makes a new, empty database of this program's version at the data source (databaseDirectory
        /// must exist; the stand-in's file is in DatabaseDirectory); false when cancelled before it was made.
        /// </summary>
        public bool CreateDatabase(string databaseDirectory, string dataSource, CancellationToken cancellationToken)
        {
            if (CheckIfAvailable())
            {
                throw new DatabaseCreationException("The database already exists");
            }
            if (!Directory.Exists(databaseDirectory))
            {
                throw new DatabaseCreationException(string.Format(CultureInfo.InvariantCulture, "The directory '{0}' does not exist", databaseDirectory));
            }
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            ClearTables();
            IsLocalDb = dataSource.IsLocalDb();
            _storedVersion = CurrentDatabaseVersion;
            WriteTables(_databaseFile);
            return true;
        }

        /// <summary>
        /// Brings the database to this program's version, keeping its data.
        /// </summary>
        public void UpdateDatabase(bool withoutConfirmation)
        {
            RequireDatabase();
            _storedVersion = CurrentDatabaseVersion;
            Store();
        }

        /// <summary>
        /// True when the database holds data (forms, methods or user groups).
        /// </summary>
        public bool HasBeenPopulated()
        {
            RequireDatabase();
            return FORM_Forms.Any() || METH_Methods.Any() || UGRP_UserGroups.Any();
        }

        /// <summary>
        /// Fills the database with the starting data: the "no form" row, a user group per operator
        /// level (without authorisations: a member's first login gives the group the program's
        /// default rights), the maker's user "welrora" (no password, no group), a result code group
        /// with a pass and a fail code, the given example methods and the tester. The result code
        /// images folder is made when missing.
        /// </summary>
        public void PopulateDatabase(ITester tester, List<IMethod> methods, string resultcodeImagesDir)
        {
            if (!CheckVersion())
            {
                throw new DatabaseShouldBeUpgradedException("The database must be updated before it can be populated");
            }
            if (GetNoneForm() == null)
            {
                FORM_Forms.Add(new FORM_Forms { FORM_FormNr = 0, FORM_FormName = "None" });
            }
            foreach (User.OperatorLevels level in Enum.GetValues(typeof(User.OperatorLevels)).Cast<User.OperatorLevels>().Where(l => l != User.OperatorLevels.None))
            {
                string name = level.ToString();
                if (!UGRP_UserGroups.Any(g => g.UGRP_UserGroupName == name))
                {
                    var group = new UGRP_UserGroups
                    {
                        UGRP_UserGroupNr = (byte)NextNumber(UGRP_UserGroups.Select(g => (int)g.UGRP_UserGroupNr)),
                        UGRP_UserGroupName = name
                    };
                    UGRP_UserGroups.Add(group);
                }
            }
            if (TryGetUserFromUserName("welrora") == null)
            {
                UserCopyFromSetting(new USER_Users(), new User { Name = "welrora" });
            }
            if (!RCGR_ResultcodeGroups.Any())
            {
                RCGR_ResultcodeGroups group = InsertResultcodeGroup("Default");
                InsertResultcode(group.RCGR_ResultcodeGroupNr).RCOD_ResultcodeDescription = "Pass";
                InsertResultcode(group.RCGR_ResultcodeGroupNr).RCOD_ResultcodeDescription = "Fail";
            }
            foreach (IMethod method in methods ?? new List<IMethod>())
            {
                InsertMethod(method);
            }
            if (tester != null)
            {
                TesterSave(tester);
            }
            if (!string.IsNullOrEmpty(resultcodeImagesDir))
            {
                Directory.CreateDirectory(resultcodeImagesDir);
            }
            Store();
        }

        /// <summary>
        /// Deletes the database with all its data.
        /// </summary>
        public void DeleteDatabase()
        {
            RequireDatabase();
            ClearTables();
            File.Delete(_databaseFile);
        }

        /// <summary>
        /// Writes all tables, with the database version, as one XML file (BackupFileName) in the folder.
        /// The sensor assemblies of the sensor settings are not written: they are the live devices.
        /// </summary>
        public void Backup(string destinationDirectory)
        {
            RequireDatabase();
            WriteTables(Path.Combine(destinationDirectory, BackupFileName));
        }

        /// <summary>
        /// Replaces all tables by those of the backup file in the source folder; the database gets
        /// the backup's version (an older one must be updated). The current data is first backed up
        /// into a new folder in automaticBackupsDirectory (when given and the database exists).
        /// </summary>
        public void Restore(string sourceDirectory, string automaticBackupsDirectory)
        {
            DatabaseBackup backup = ReadBackup(Path.Combine(sourceDirectory, BackupFileName));
            if (CheckIfAvailable() && !string.IsNullOrEmpty(automaticBackupsDirectory))
            {
                Backup(Path.Combine(automaticBackupsDirectory, "BeforeRestore_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture)));
            }
            ReadTables(backup);
            WriteTables(_databaseFile);
        }

        /// <summary>
        /// Opens the database of the current connection in DatabaseDirectory: the tables of its file
        /// (named after the connection's initial catalog), none when there is no such file.
        /// </summary>
        private void Open()
        {
            string connectionString = GetQueryCommandConnectionString();
            string catalog = string.IsNullOrEmpty(connectionString) ? null : new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            _databaseFile = Path.Combine(DatabaseDirectory, (string.IsNullOrEmpty(catalog) ? Path.GetFileNameWithoutExtension(BackupFileName) : catalog) + ".xml");
            if (!CheckIfAvailable())
            {
                ClearTables();
                return;
            }
            ReadTables(ReadBackup(_databaseFile));
        }

        /// <summary>
        /// Writes the tables into the database file, when there is a database; called after each change.
        /// </summary>
        private void Store()
        {
            if (CheckIfAvailable())
            {
                WriteTables(_databaseFile);
            }
        }

        private static DatabaseBackup ReadBackup(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return (DatabaseBackup)new XmlSerializer(typeof(DatabaseBackup)).Deserialize(stream);
            }
        }

        private void ReadTables(DatabaseBackup backup)
        {
            ClearTables();
            foreach (KeyValuePair<IList, IList> pair in TablePairs(backup))
            {
                foreach (object row in pair.Value)
                {
                    pair.Key.Add(row);
                }
            }
            _storedVersion = backup.Version;
        }

        /// <summary>
        /// Writes all tables, with the database version, as one XML file.
        /// </summary>
        private void WriteTables(string filePath)
        {
            lock (_storeLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                var backup = new DatabaseBackup { Version = _storedVersion };
                foreach (KeyValuePair<IList, IList> pair in TablePairs(backup))
                {
                    foreach (object row in pair.Key)
                    {
                        pair.Value.Add(row);
                    }
                }
                using (var stream = File.Create(filePath))
                {
                    new XmlSerializer(typeof(DatabaseBackup)).Serialize(stream, backup);
                }
            }
        }

        /// <summary>
        /// The database's part of the overview (a TreeViewItem): the server, the version and the
        /// number of rows of each table. The owner (the window showing it) is taken as object, so the
        /// repository type loads where there is no WPF.
        /// </summary>
        public object GetOverView(object owner)
        {
            var item = new TreeViewItem { Header = "Database" };
            item.Items.Add(new TreeViewItem { Header = "Server: " + GetDatabaseManagerVersion() });
            if (!CheckIfAvailable())
            {
                item.Items.Add(new TreeViewItem { Header = "No database" });
                return item;
            }
            item.Items.Add(new TreeViewItem { Header = string.Format(CultureInfo.CurrentCulture, "Version: {0} (program: {1})", GetDatabaseVersionNumber(), CurrentDatabaseVersion) });
            foreach (KeyValuePair<IList, IList> pair in TablePairs(new DatabaseBackup()))
            {
                item.Items.Add(new TreeViewItem { Header = string.Format(CultureInfo.CurrentCulture, "{0}: {1}", pair.Key.GetType().GetGenericArguments()[0].Name, pair.Key.Count) });
            }
            return item;
        }

        private void RequireDatabase()
        {
            if (!CheckIfAvailable())
            {
                throw new EntityException("The database does not exist");
            }
        }

        private void ClearTables()
        {
            foreach (IList table in TablePairs(new DatabaseBackup()).Select(p => p.Key))
            {
                table.Clear();
            }
        }

        /// <summary>
        /// Each table of the repository with the same table of the backup.
        /// </summary>
        private IEnumerable<KeyValuePair<IList, IList>> TablePairs(DatabaseBackup backup)
        {
            yield return new KeyValuePair<IList, IList>(MACR_Automations, backup.MACR_Automations);
            yield return new KeyValuePair<IList, IList>(MACR_SampleDefinitions, backup.MACR_SampleDefinitions);
            yield return new KeyValuePair<IList, IList>(MACR_AutomationEntries, backup.MACR_AutomationEntries);
            yield return new KeyValuePair<IList, IList>(MACR_PatternEntries, backup.MACR_PatternEntries);
            yield return new KeyValuePair<IList, IList>(MACR_FiducialEntries, backup.MACR_FiducialEntries);
            yield return new KeyValuePair<IList, IList>(MACR_Patterns, backup.MACR_Patterns);
            yield return new KeyValuePair<IList, IList>(MACR_Fiducial, backup.MACR_Fiducial);
            yield return new KeyValuePair<IList, IList>(MACR_ExcludedTesters, backup.MACR_ExcludedTesters);
            yield return new KeyValuePair<IList, IList>(METH_Methods, backup.METH_Methods);
            yield return new KeyValuePair<IList, IList>(METH_ExcludedTesters, backup.METH_ExcludedTesters);
            yield return new KeyValuePair<IList, IList>(FORM_ExcludedTesters, backup.FORM_ExcludedTesters);
            yield return new KeyValuePair<IList, IList>(RCGR_ResultcodeGroups, backup.RCGR_ResultcodeGroups);
            yield return new KeyValuePair<IList, IList>(RCOD_Resultcodes, backup.RCOD_Resultcodes);
            yield return new KeyValuePair<IList, IList>(SAMP_Samples, backup.SAMP_Samples);
            yield return new KeyValuePair<IList, IList>(MEAS_Measurements, backup.MEAS_Measurements);
            yield return new KeyValuePair<IList, IList>(MRES_MeasurementResults, backup.MRES_MeasurementResults);
            yield return new KeyValuePair<IList, IList>(FORM_Forms, backup.FORM_Forms);
            yield return new KeyValuePair<IList, IList>(FIELD_Fields, backup.FIELD_Fields);
            yield return new KeyValuePair<IList, IList>(UGRP_UserGroups, backup.UGRP_UserGroups);
            yield return new KeyValuePair<IList, IList>(USER_Users, backup.USER_Users);
            yield return new KeyValuePair<IList, IList>(TSET_TesterSettings, backup.TSET_TesterSettings);
            yield return new KeyValuePair<IList, IList>(SSET_SensorSetting, backup.SSET_SensorSetting);
            yield return new KeyValuePair<IList, IList>(SHIS_SensorSettingHistory, backup.SHIS_SensorSettingHistory);
        }
    }

    /// <summary>
    /// The contents of a backup file: the database version and every table.
    /// </summary>
    [XmlRoot("SPCDatabase")]
    public class DatabaseBackup
    {
        [XmlAttribute]
        public int Version { get; set; }

        public List<MACR_Automations> MACR_Automations { get; set; } = new List<MACR_Automations>();
        public List<MACR_SampleDefinitions> MACR_SampleDefinitions { get; set; } = new List<MACR_SampleDefinitions>();
        public List<MACR_AutomationEntries> MACR_AutomationEntries { get; set; } = new List<MACR_AutomationEntries>();
        public List<MACR_PatternEntries> MACR_PatternEntries { get; set; } = new List<MACR_PatternEntries>();
        public List<MACR_FiducialEntries> MACR_FiducialEntries { get; set; } = new List<MACR_FiducialEntries>();
        public List<MACR_Patterns> MACR_Patterns { get; set; } = new List<MACR_Patterns>();
        public List<MACR_Fiducial> MACR_Fiducial { get; set; } = new List<MACR_Fiducial>();
        public List<MACR_ExcludedTesters> MACR_ExcludedTesters { get; set; } = new List<MACR_ExcludedTesters>();
        public List<METH_Methods> METH_Methods { get; set; } = new List<METH_Methods>();
        public List<METH_ExcludedTesters> METH_ExcludedTesters { get; set; } = new List<METH_ExcludedTesters>();
        public List<FORM_ExcludedTesters> FORM_ExcludedTesters { get; set; } = new List<FORM_ExcludedTesters>();
        public List<RCGR_ResultcodeGroups> RCGR_ResultcodeGroups { get; set; } = new List<RCGR_ResultcodeGroups>();
        public List<RCOD_Resultcodes> RCOD_Resultcodes { get; set; } = new List<RCOD_Resultcodes>();
        public List<SAMP_Samples> SAMP_Samples { get; set; } = new List<SAMP_Samples>();
        public List<MEAS_Measurements> MEAS_Measurements { get; set; } = new List<MEAS_Measurements>();
        public List<MRES_MeasurementResults> MRES_MeasurementResults { get; set; } = new List<MRES_MeasurementResults>();
        public List<FORM_Forms> FORM_Forms { get; set; } = new List<FORM_Forms>();
        public List<FIELD_Fields> FIELD_Fields { get; set; } = new List<FIELD_Fields>();
        public List<UGRP_UserGroups> UGRP_UserGroups { get; set; } = new List<UGRP_UserGroups>();
        public List<USER_Users> USER_Users { get; set; } = new List<USER_Users>();
        public List<TSET_TesterSettings> TSET_TesterSettings { get; set; } = new List<TSET_TesterSettings>();
        public List<SSET_SensorSetting> SSET_SensorSetting { get; set; } = new List<SSET_SensorSetting>();
        public List<SHIS_SensorSettingHistory> SHIS_SensorSettingHistory { get; set; } = new List<SHIS_SensorSettingHistory>();
    }
}

// Stands in for the data layer's exceptions and error codes.
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The error codes of the database functions.
    /// </summary>
    public enum ApplicationErrorsDb
    {
        SeeInnerException,
        RepositoryNotInitialized,
        VersionMismatch,
        SqlServerNotInstalled,
        DatabaseCreation,
        ExportAutomation
    }

    /// <summary>
    /// An error of one of the database functions.
    /// </summary>
    [Serializable]
    public class CollectedDatabaseFunctionsException : WELRORAApplicationException
    {
        public CollectedDatabaseFunctionsException(string message, ApplicationErrorsDb error, Exception innerException = null)
            : base(message, error, innerException)
        {
        }
    }

    /// <summary>
    /// The database could not be created.
    /// </summary>
    [Serializable]
    public class DatabaseCreationException : CollectedDatabaseFunctionsException
    {
        public DatabaseCreationException(string message, Exception innerException = null)
            : base(message, ApplicationErrorsDb.DatabaseCreation, innerException)
        {
        }
    }

    /// <summary>
    /// The database has an older version than this program: it must be updated first.
    /// </summary>
    [Serializable]
    public class DatabaseShouldBeUpgradedException : CollectedDatabaseFunctionsException
    {
        public DatabaseShouldBeUpgradedException(string message)
            : base(message, ApplicationErrorsDb.VersionMismatch)
        {
        }
    }

    /// <summary>
    /// An automation could not be exported.
    /// </summary>
    [Serializable]
    public class ExportAutomationException : CollectedDatabaseFunctionsException
    {
        public ExportAutomationException(string message, Exception innerException = null)
            : base(message, ApplicationErrorsDb.ExportAutomation, innerException)
        {
        }
    }
}

/*
 * TemporaryDatabase points the repository at a fresh temporary folder, so tests never use the
 * user's database. DatabaseKeepsDataTests creates a database there in its constructor and deletes
 * the folder in Dispose. It checks that a saved automation program is read back after the
 * directory is set again.
 */
using System;
using System.IO;
using System.Threading;
using WELRORA.CondorSigma.Database;
using WELRORA.SPCDatabase;
using Xunit;

namespace CondorSigma.Tests.Database
{
    /// <summary>
    /// Points the repository at a new temporary folder, so no test touches the user's database.
    /// </summary>
    internal static class TemporaryDatabase
    {
        public static DataRepository Open()
        {
            // The "N" format writes the GUID as 32 hex digits without hyphens, so each call names
            // a new folder.
            DataRepository.DatabaseDirectory = Path.Combine(Path.GetTempPath(), "SPCDatabaseTest" + Guid.NewGuid().ToString("N"));
            return DataRepository.GetInstance();
        }
    }

    /// <summary>
    /// The database keeps the program's data in its file between starts.
    /// </summary>
    [Collection("Database")]
    public class DatabaseKeepsDataTests : IDisposable
    {
        private readonly DataRepository _repository = TemporaryDatabase.Open();

        public DatabaseKeepsDataTests()
        {
            // xunit builds a new instance for every test, so each test gets its own folder and
            // database.
            _repository.CreateDatabase(Path.GetTempPath(), "(localdb)\\test", CancellationToken.None);
        }

        public void Dispose()
        {
            Directory.Delete(DataRepository.DatabaseDirectory, true);
        }

        [Fact]
        public void TheSavedAutomationProgramIsReadBackAfterReopening()
        {
            MACR_Automations automation = _repository.InsertAutomation();
            var services = new AutomationModelServicesForDatabase();
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);
            byte[] program = { 4, 5, 6 };
            // A program not yet stored must need storage.
            Assert.True(services.CheckIfStorerageIsRequired(program));
            services.SaveAutomation(program);

            // Assigning the same directory again stands for reopening the database. The saved
            // bytes must still be there afterwards.
            DataRepository.DatabaseDirectory = DataRepository.DatabaseDirectory;

            Assert.True(_repository.CheckIfAvailable());
            Assert.Equal(program, _repository.TryGetAutomation(automation.MACR_AutomationNr).MACR_Automation);
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);
            // After selecting the automation again, the same bytes need no storage.
            Assert.False(services.CheckIfStorerageIsRequired(program));
        }
    }
}

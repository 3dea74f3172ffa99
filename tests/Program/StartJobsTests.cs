using System;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Properties;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The start's jobs: the first login after populating the database and the configuration report.
    /// </summary>
    [Collection("Database")]
    public class StartJobsTests
    {
        [Fact]
        public void PopulatedDatabaseLetsTheMakersUserLogInAsEngineerAndGivesGroupsTheDefaultRights()
        {
            DataRepository repository = Database.TemporaryDatabase.Open();
            Assert.True(repository.CreateDatabase(Path.GetTempPath(), "(localdb)\\test", CancellationToken.None));
            repository.PopulateDatabase(null, null, null);

            // The start with "start as the maker's user" finds that user in the database.
            bool startupAsWelroraUser = Settings.Default.StartupAsWelroraUser;
            Settings.Default.StartupAsWelroraUser = true;
            var machineParameters = new MachineParameters();
            try
            {
                machineParameters.SetUser();
            }
            finally
            {
                Settings.Default.StartupAsWelroraUser = startupAsWelroraUser;
            }
            Assert.Equal("welrora", machineParameters.CurrentUser?.Name);
            Assert.True(machineParameters.CurrentUser.IsWELRORAUser);
            Assert.True(machineParameters.CurrentUser.IsDeveloper);
            // It logs in without a password (File › Login compares with the decrypted one).
            Assert.Equal(string.Empty, UtilsPasswordEncryption.ToInsecureString(UtilsPasswordEncryption.DecryptString(repository.TryGetUserFromUserName("welrora").USER_Password)));

            // A member of a populated group: the group has no authorisations yet, so the main
            // window gives it the software's default rights (SetUserAuthorisations) at the default level.
            UGRP_UserGroups group = repository.GetAllUserGroups().First();
            repository.UserCopyFromSetting(new USER_Users { USER_UserGroupNr = group.UGRP_UserGroupNr }, new User { Name = "member" });
            Assert.Null(repository.GetUserGroupAuthorisations(repository.TryGetUserGroupFromGroupNr(repository.TryGetUserFromUserName("member").USER_UserGroupNr.Value)));
            Assert.Equal(User.OperatorLevels.Operator, repository.GetUserSetting(repository.TryGetUserFromUserName("member")).OperatorLevel);
        }

        [Fact]
        public void ConfigurationReportTurnsTheReportIntoAnHtmlPage()
        {
            // GenerateReportFile's files in the program's resources.
            string reports = Path.Combine(new MachineParameters().ResourceDir, "Reports");
            Assert.True(File.Exists(Path.Combine(reports, "ConfigurationReport.css")));
            string folder = Path.Combine(Path.GetTempPath(), "ConfigurationReportTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string xml = Path.Combine(folder, "report.xml");
            string html = Path.Combine(folder, "report.html");
            try
            {
                File.WriteAllText(xml, "<Configuration><PC><ConfigFile>PCConfig.xml</ConfigFile><SPCDatabase><SoftwareVersion>1</SoftwareVersion></SPCDatabase></PC></Configuration>");
                XsltTransform.ApplyTransform(Path.Combine(reports, "ConfigurationReport2Html.xslt"), xml, html);

                string page = File.ReadAllText(html);
                Assert.Contains("ConfigurationReport.css", page);
                Assert.Contains("<h2>SPCDatabase</h2>", page);
                Assert.Contains("<th>ConfigFile</th>", page);
                Assert.Contains("<td>PCConfig.xml</td>", page);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

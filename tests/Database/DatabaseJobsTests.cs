/*
 * Tests the database jobs of DataRepository and AutomationModelServicesForDatabase.
 * DatabaseCollection puts every class marked Collection("Database") into one xunit collection with
 * parallelization disabled. Those classes share the repository and its DatabaseDirectory.
 * SetAutomation selects an automation by name and number before its sample definitions are read.
 */
using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Database;
using WELRORA.CoreCondorSigma;
using WELRORA.SPCDatabase;
using Xunit;

namespace CondorSigma.Tests.Database
{
    /// <summary>
    /// The repository is one instance, so tests that use it share this collection and run one
    /// after the other, apart from all other tests.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// The program's database jobs on the repository, in a temporary folder.
    /// </summary>
    [Collection("Database")]
    public class DatabaseJobsTests
    {
        /// <summary>
        /// Static, so it is opened once for the class. TemporaryDatabase.Open points
        /// DatabaseDirectory at a new temporary folder before GetInstance.
        /// </summary>
        private static readonly DataRepository Repository = TemporaryDatabase.Open();

        private static MACR_Automations InsertAutomation(string name)
        {
            var automation = new MACR_Automations { MACR_AutomationName = name };
            Repository.MACR_Automations.Add(automation);
            // The automation is saved here, before Select passes its MACR_AutomationNr to
            // SetAutomation.
            Repository.SavePendingChanges();
            return automation;
        }

        private static AutomationModelServicesForDatabase Select(MACR_Automations automation)
        {
            var services = new AutomationModelServicesForDatabase();
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);
            return services;
        }

        [Fact]
        public void SetAutomationRefusesAnAutomationWithoutNumber()
        {
            // An automation without a number (null) is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new AutomationModelServicesForDatabase().SetAutomation("none", null, null));
        }

        [Fact]
        public void GetSampleDefinitionReadsTheDefinitionWithItsDeletedMethodAndItsSettings()
        {
            var automation = InsertAutomation("samples");
            var setting = new SimulatedBondTestMethod { Name = "shear 0.2", SampleSize = 8, FixedSampleSize = true, UpperLimit = 0.2 };
            // The method row is changed after insertion: force range 50, resultcode index 7, and
            // marked deleted. The test still expects it to be read.
            var method = (METH_Methods)Repository.InsertMethod(setting);
            method.METH_SensorMaxForceRange = 50;
            method.METH_ResultcodeIndex = 7;
            method.METH_Deleted = true;
            Repository.MACR_SampleDefinitions.Add(new MACR_SampleDefinitions { MACR_AutomationNr = automation.MACR_AutomationNr, MACR_DefinitionNr = 2, MACR_DefinitionDescription = "wire", MACR_MethodNr = method.METH_MethodNr, MACR_FormNr = 4 });
            var services = Select(automation);

            // Index 0 is the automation's only sample definition, which has definition number 2.
            // The resultcode and force range are expected to come from the method row.
            services.GetSampleDefinition(0, out int definitionNr, out string name, out IMethod stored, out int? formNr, out long? resultcode, out double? forceRange);

            Assert.Equal(2, definitionNr);
            Assert.Equal("wire", name);
            Assert.Equal(4, formNr);
            Assert.Equal(7, resultcode);
            Assert.Equal(50, forceRange);
            var read = Assert.IsType<SimulatedBondTestMethod>(stored);
            // The four settings are compared as one array, so a failure shows all of them
            // together.
            Assert.Equal(new object[] { "shear 0.2", 8, true, 0.2 }, new object[] { read.Name, read.SampleSize, read.FixedSampleSize, read.UpperLimit });
        }

        [Fact]
        public void ByResultcodeGroupNrFindsTheRowsOfTheGroup()
        {
            var groups = new List<RCGR_ResultcodeGroups>
            {
                new RCGR_ResultcodeGroups { RCGR_ResultcodeGroupNr = 1 },
                new RCGR_ResultcodeGroups { RCGR_ResultcodeGroupNr = 2 },
                new RCGR_ResultcodeGroups { RCGR_ResultcodeGroupNr = 1 }
            };

            // Two of the three groups have number 1, so the predicate keeps exactly those two.
            Assert.Equal(2, groups.FindAll(Predicates.ByResultcodeGroupNr(1)).Count);
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Tool wear counters of the active sensor (kept per sensor serial number in the machine
    /// parameters): checks before a run whether the planned tests fit in the allowed number of
    /// tests, and books the tests that were done when a sample is closed.
    /// </summary>
    public static class ToolCounterHelpers
    {
        /// <summary>
        /// Number of measurements of the current run that were already added to the counter.
        /// </summary>
        private static int _bookedMeasurements;

        /// <summary>
        /// Returns (error, warning) texts, or null when the counter is off or cannot be read. The
        /// planned number of tests is every enabled test entry once, times its repeats. Error: the
        /// tool must be changed already, or the planned tests go past the allowed number. Warning:
        /// the count reaches the warning margin below the allowed number.
        /// </summary>
        public static Tuple<string, string> VerifyToolCountersBeforeRun(ITester tester, IndexedAutomation indexedAutomation, RunSettings runSettings)
        {
            _bookedMeasurements = 0;
            var automation = indexedAutomation?.Item as Automation;
            var counter = GetToolCounter(tester, automation);
            if (counter == null || !counter.EnableWarningAfterNrOfTests)
            {
                return null;
            }

            int plannedTests = automation.GetEntriesOfType<TestEntry>().Where(t => !t.IsDisabled).Sum(t => Math.Max(t.Repeat, 0));
            int expected = counter.NrOfTests + plannedTests;
            string state = string.Format(CultureInfo.CurrentCulture, "Tests done with the tool: {0}, tests planned: {1}, tests allowed: {2}.", counter.NrOfTests, plannedTests, counter.AllowedNrOfTests);
            if (counter.NrOfTests >= counter.AllowedNrOfTests || expected > counter.AllowedNrOfTests)
            {
                return Tuple.Create("The tool counter will exceed the allowed number of tests. Change the tool. " + state, (string)null);
            }
            if (expected >= counter.AllowedNrOfTests - counter.WarningMargin)
            {
                return Tuple.Create((string)null, "The tool counter is close to the allowed number of tests. " + state);
            }
            return null;
        }

        /// <summary>
        /// When the counter is on, adds the measurements done since the last call in this run to
        /// the sensor's counter and saves it.
        /// </summary>
        public static void StoreToolCountersIfUsed(ITester tester, Automation automation, RunSettings runSettings)
        {
            var counter = GetToolCounter(tester, automation);
            var runStorage = runSettings?.RunAutomationStorage;
            if (counter == null || !counter.EnableWarningAfterNrOfTests || runStorage == null)
            {
                return;
            }

            // A smaller total than booked means a new run has reset the total.
            int done = runStorage.TotalNrMeasurements - _bookedMeasurements;
            if (done < 0)
            {
                done = runStorage.TotalNrMeasurements;
            }
            _bookedMeasurements = runStorage.TotalNrMeasurements;
            if (done > 0)
            {
                counter.NrOfTests += done;
                automation.AutomationModelServices.GetMachineParameters()?.SaveSensorSpecificInfo();
            }
        }

        private static ISensorSpecificInfo GetToolCounter(ITester tester, Automation automation)
        {
            string serialNumber = tester?.CurrentlyActiveSensorAssembly?.Sensor?.SerialNumber;
            var machineParameters = automation?.AutomationModelServices?.GetMachineParameters();
            return string.IsNullOrEmpty(serialNumber) ? null : machineParameters?.GetSensorSpecificInfo(serialNumber);
        }
    }
}

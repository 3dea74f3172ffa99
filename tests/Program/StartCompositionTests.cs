using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The start's composition of the MEF catalog from the PC configuration (MainWindow.InitializeMEF).
    /// </summary>
    public class StartCompositionTests
    {
        [Fact]
        public void ComposeTheMEFCatalogFromThePCConfiguration()
        {
            // The shipped PCConfig.xml beside the program, read as the main window reads it.
            Database.TemporaryDatabase.Open();
            PCConfig config = new MachineParameters().Config;
            // A module named in the configuration that is not on disk.
            config.MEFAssembliesFixed.Add(new MEFAssemblyNameAndPath { AssemblyName = "MissingModule", RelativePath = "MissingModule.dll" });

            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            var catalog = new AggregateCatalog();
            try
            {
                // The call sequence of InitializeMEF; the program's assembly stands for
                // Assembly.GetExecutingAssembly() there.
                catalog.Catalogs.Add(new AssemblyCatalog(typeof(PCConfig).Assembly));
                Utils.AddAssemblies(catalog.Catalogs, MEFAssemblyNameAndPath.GetAllRelativePaths(config.MEFAssembliesFixed));
                Utils.AddAssemblies(catalog.Catalogs, SelectableMEFAssemblyNameAndPath.GetSelectedRelativePaths(config.MEFAssembliesOptional));
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            List<string> names = catalog.Catalogs.OfType<AssemblyCatalog>().Select(c => c.Assembly.GetName().Name).OrderBy(n => n, System.StringComparer.Ordinal).ToList();
            Assert.Equal(new[] { "Devices", "WELRORA.CondorSigma" }, names);
            Assert.Contains("MissingModule.dll", trace.ToString());
        }
    }
}

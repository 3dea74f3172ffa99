using System;
using System.Collections.Generic;
using System.IO;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The program's configuration, user and system jobs, and the predicates it finds rows with.
    /// </summary>
    [CollectionDefinition("CurrentDirectory", DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    [Collection("CurrentDirectory")]
    public class ProgramJobsTests
    {
        [Fact]
        public void PCConfigStoredThenLoadedHoldsTheLastStore()
        {
            var folder = Path.Combine(Path.GetTempPath(), "PCConfigTest" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(folder, "sub", "PCConfig.xml");
            try
            {
                Assert.Empty(PCConfig.Load(file).SensorSpecificStorages);

                var config = new PCConfig(file)
                {
                    MEFAssembliesOptionalDeveloperMachine = new List<SelectableMEFAssemblyNameAndPath>
                    {
                        new SelectableMEFAssemblyNameAndPath { AssemblyName = "Devices", RelativePath = "Devices.dll", GroupName = "Tester", IsSelected = true },
                    },
                    AdditionalPathInformation = new byte[] { 0, 7, 255 },
                };
                config.SensorSpecificStorages["S1"] = new SensorSpecificStorage { NrOfTests = 1 };
                config.Store();
                // The second store replaces the existing file.
                config.SensorSpecificStorages["S1"].NrOfTests = 2;
                config.SensorSpecificStorages["S2"] = new SensorSpecificStorage { AllowedNrOfTests = 5 };
                config.SensorSpecificStorages["S2"].UnloadPosition.Vector.x = 1.25;
                config.Store();

                var loaded = PCConfig.Load(file);

                var module = Assert.Single(loaded.MEFAssembliesOptionalDeveloperMachine);
                Assert.Equal(new object[] { "Devices", "Devices.dll", "Tester", true }, new object[] { module.AssemblyName, module.RelativePath, module.GroupName, module.IsSelected });
                Assert.Equal(config.AdditionalPathInformation, loaded.AdditionalPathInformation);
                Assert.Equal(config.SensorSpecificStorages, loaded.SensorSpecificStorages);
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MachineParametersRaisesUserChangedWhenTheUserChanges()
        {
            Database.TemporaryDatabase.Open();
            var parameters = new MachineParameters();
            var seen = new List<User>();
            parameters.UserChanged += (sender, e) => seen.Add(e.User);
            var user = new User { Name = "operator" };

            parameters.CurrentUser = user;
            parameters.CurrentUser = user;
            parameters.CurrentUser = null;

            Assert.Equal(new[] { user, null }, seen);
        }

        [Fact]
        public void SystemChecksFindsTheProgramLargeAddressAware()
        {
            Assert.True(SystemChecks.CheckLargeAddressAware());
        }

        [Fact]
        public void SystemChecksFindsTheProgramLargeAddressAwareWhenStartedFromAnotherFolder()
        {
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                Assert.True(SystemChecks.CheckLargeAddressAware());
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }

        [Fact]
        public void PredicatesFindMethodTypesByNameAndClassName()
        {
            var methods = new List<IMethod> { new Method(typeof(string)), new Method(typeof(Uri)) };
            Assert.Same(methods[1], methods.Find(Predicates.ByMethodTypeName("Uri")));

            var caches = new List<MethodTypeCache> { new MethodTypeCache { MethodTypeClass = "A.Pull" }, new MethodTypeCache { MethodTypeClass = "A.Shear" } };
            Assert.Same(caches[1], caches.Find(Predicates.ByMethodTypeClassName("A.Shear")));
        }

        /// <summary>A method row; only its type is read.</summary>
        private class Method : IMethod
        {
            public Method(Type type) { MethodType = type; }
            public Type MethodType { get; }
            public string Name => throw new NotSupportedException();
            public bool FixedSampleSize => throw new NotSupportedException();
            public int SampleSize => throw new NotSupportedException();
            public SPCWarnings SPCWarnings => throw new NotSupportedException();
            public List<TestResultDefinition> TestResultDefinitions => throw new NotSupportedException();
            public bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly) => throw new NotSupportedException();
            public IMeasurement GetEmptyMethodMeasurement(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset timestamp) => throw new NotSupportedException();
            public Position GetPositionForMakingPicture(IMeasurement measurement, bool headMovesWithXAxis) => throw new NotSupportedException();
            public bool OCAPConditionOkay() => throw new NotSupportedException();
            public void NewSampleStarted() => throw new NotSupportedException();
            public void ResetParameters() => throw new NotSupportedException();
            public IMethod GetSampleMethod() => throw new NotSupportedException();
        }
    }
}

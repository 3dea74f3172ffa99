using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Makes objects of the types in the composed modules by type name (the tester among them).
    /// The modules are loaded from their files, so the runtime does not find them when a stored
    /// object names their types; this factory resolves such assemblies from the composed modules,
    /// so deserialisation works.
    /// </summary>
    public class CondorSigmaObjectFactory4MEFWithDeserializationSupport : IObjectFactory
    {
        private readonly CompositionContainer _container;

        public CondorSigmaObjectFactory4MEFWithDeserializationSupport(CompositionContainer container)
        {
            _container = container;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Makes the tester of the named type.
        /// </summary>
        /// <exception cref="CondorSigmaException">No composed module has the type, or it is no tester.</exception>
        public ITester CreateTester(string typeName)
        {
            if (!(CreateObject(typeName) is ITester tester))
                throw new CondorSigmaException("'" + typeName + "' is no tester", ApplicationErrors.TesterNotConnected);
            return tester;
        }

        /// <summary>
        /// Makes an object of the named type (its full name) with its parameterless constructor.
        /// </summary>
        /// <exception cref="CondorSigmaException">No composed module has the type.</exception>
        public object CreateObject(string typeName)
        {
            Type type = ComposedAssemblies()
                .Select(a => a.GetType(typeName, false))
                .FirstOrDefault(t => t != null);
            if (type == null)
                throw new CondorSigmaException("No module holds the type '" + typeName + "'", ApplicationErrors.GeneralProblem);
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The assemblies of the container's catalogs.
        /// </summary>
        private Assembly[] ComposedAssemblies()
        {
            if (!(_container?.Catalog is AggregateCatalog catalog))
                return new Assembly[0];
            return catalog.Catalogs.OfType<AssemblyCatalog>().Select(c => c.Assembly).Distinct().ToArray();
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            return ComposedAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName()));
        }
    }
}

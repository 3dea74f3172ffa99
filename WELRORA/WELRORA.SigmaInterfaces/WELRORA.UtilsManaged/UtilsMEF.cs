using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Adds a catalog of each assembly (its path relative to <see cref="BaseDir"/>) that the
        /// catalogs do not hold yet; an assembly that is missing or cannot be loaded is reported and
        /// left out.
        /// </summary>
        public static void AddAssemblies(ICollection<ComposablePartCatalog> catalogs, IEnumerable<string> relativePaths)
        {
            foreach (string relativePath in relativePaths)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(BaseDir, relativePath));
                    if (!catalogs.OfType<AssemblyCatalog>().Any(c => c.Assembly == assembly))
                    {
                        catalogs.Add(new AssemblyCatalog(assembly));
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is BadImageFormatException)
                {
                    HandleException(new FileLoadException("The module '" + relativePath + "' cannot be loaded", relativePath, ex), false);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Locates the modules (assemblies with MEF parts) the program composes.
    /// </summary>
    public static class LocalMEFUtils
    {
        /// <summary>
        /// The folder below the program folder with the optional modules, a subfolder per group.
        /// </summary>
        public const string ExtensionsFolder = "Extensions";

        /// <summary>
        /// Locates the modules anew: every assembly in the program folder that holds MEF parts is a
        /// fixed module (the program itself is always composed and not listed); every one below
        /// <see cref="ExtensionsFolder"/> is an optional module of the group its subfolder names.
        /// Optional modules keep their selection from the previous list; new ones are selected at
        /// once in the development environment and left for the operator to select otherwise.
        /// </summary>
        public static void ComposeMEFGraph(bool runningFromDevelopmentEnvironment,
            out List<MEFAssemblyNameAndPath> mefAssembliesFixed,
            ref List<SelectableMEFAssemblyNameAndPath> mefAssembliesOptional,
            CancellationToken cancellationToken)
        {
            string baseDir = WELRORA.UtilsManaged.Utils.BaseDir;
            string program = Path.GetFullPath(Assembly.GetExecutingAssembly().Location);

            mefAssembliesFixed = new List<MEFAssemblyNameAndPath>();
            foreach (string file in FindAssemblies(baseDir, SearchOption.TopDirectoryOnly))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!string.Equals(Path.GetFullPath(file), program, StringComparison.OrdinalIgnoreCase) && HoldsMEFParts(file))
                {
                    mefAssembliesFixed.Add(new MEFAssemblyNameAndPath
                    {
                        AssemblyName = Path.GetFileNameWithoutExtension(file),
                        RelativePath = Path.GetFileName(file)
                    });
                }
            }

            var previous = mefAssembliesOptional ?? new List<SelectableMEFAssemblyNameAndPath>();
            var optional = new List<SelectableMEFAssemblyNameAndPath>();
            string extensionsDir = Path.Combine(baseDir, ExtensionsFolder);
            if (Directory.Exists(extensionsDir))
            {
                foreach (string file in FindAssemblies(extensionsDir, SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!HoldsMEFParts(file))
                        continue;

                    string relativePath = file.Substring(baseDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    var known = previous.FirstOrDefault(a => string.Equals(a.RelativePath, relativePath, StringComparison.OrdinalIgnoreCase));
                    string group = Path.GetFileName(Path.GetDirectoryName(file));
                    optional.Add(new SelectableMEFAssemblyNameAndPath
                    {
                        AssemblyName = Path.GetFileNameWithoutExtension(file),
                        RelativePath = relativePath,
                        GroupName = string.Equals(group, ExtensionsFolder, StringComparison.OrdinalIgnoreCase) ? string.Empty : group,
                        IsSelected = known?.IsSelected ?? runningFromDevelopmentEnvironment
                    });
                }
            }
            mefAssembliesOptional = optional;

            Trace.WriteLine($"MEF modules: {mefAssembliesFixed.Count} fixed, {optional.Count} optional ({optional.Count(a => a.IsSelected)} selected)");
        }

        private static IEnumerable<string> FindAssemblies(string dir, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(dir, "*.dll", searchOption)
                .Concat(Directory.EnumerateFiles(dir, "*.exe", searchOption))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the file is a .NET assembly with MEF parts; files that cannot be loaded
        /// (native libraries, missing dependencies) hold none.
        /// </summary>
        private static bool HoldsMEFParts(string file)
        {
            try
            {
                using (var catalog = new AssemblyCatalog(file))
                {
                    return catalog.Parts.Any();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"'{file}' holds no MEF parts that can be loaded: {ex.Message}");
                return false;
            }
        }
    }
}

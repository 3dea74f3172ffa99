using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An optional module: composed only when it is selected on this PC.
    /// </summary>
    public class SelectableMEFAssemblyNameAndPath : MEFAssemblyNameAndPath
    {
        public bool IsSelected { get; set; }

        /// <summary>
        /// The relative paths of the selected modules; none for no list.
        /// </summary>
        public static List<string> GetSelectedRelativePaths(IEnumerable<SelectableMEFAssemblyNameAndPath> assemblies)
        {
            return GetAllRelativePaths(assemblies?.Where(a => a.IsSelected));
        }

        /// <summary>
        /// Selects the modules that the names call for (a module answers to its assembly name or
        /// its group name, in any case) and that were not selected yet; returns those modules, so
        /// an empty list means nothing changed.
        /// </summary>
        public static List<SelectableMEFAssemblyNameAndPath> GetCorrespondingMEFAssembliesNameAndPathNotYetSelected(
            IEnumerable<SelectableMEFAssemblyNameAndPath> assemblies, IEnumerable<string> names)
        {
            var result = new List<SelectableMEFAssemblyNameAndPath>();
            if (assemblies == null || names == null)
                return result;

            var wanted = new HashSet<string>(names.Where(n => !string.IsNullOrEmpty(n)), StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in assemblies)
            {
                if (!assembly.IsSelected
                    && ((assembly.AssemblyName != null && wanted.Contains(assembly.AssemblyName))
                        || (assembly.GroupName != null && wanted.Contains(assembly.GroupName))))
                {
                    assembly.IsSelected = true;
                    result.Add(assembly);
                }
            }
            return result;
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteElementString("IsSelected", XmlConvert.ToString(IsSelected));
        }

        protected override void ReadElement(XmlReader reader)
        {
            if (reader.Name == "IsSelected")
            {
                IsSelected = XmlConvert.ToBoolean(reader.ReadElementContentAsString().Trim().ToLowerInvariant());
            }
            else
            {
                base.ReadElement(reader);
            }
        }

        public override string ToString()
        {
            return (IsSelected ? "[x] " : "[ ] ") + base.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The method types the program has known, kept in a file beside the program, so that methods
    /// of a type whose module is missing now are still recognised.
    /// </summary>
    public static class MethodTypesCache
    {
        /// <summary>
        /// The file of the cache.
        /// </summary>
        public static string CacheFile => Path.Combine(Utils.BaseDir, "MethodTypesCache.xml");

        /// <summary>
        /// The cached method types plus all the given ones (by the assembly-qualified name of their
        /// class, as the database stores it); the cache is stored again when a type was added.
        /// </summary>
        public static List<MethodTypeCache> GetCachedMethodTypesPlusAll(IEnumerable<IMethod> methodTypes)
        {
            var classes = new List<string>();
            if (File.Exists(CacheFile))
            {
                try
                {
                    classes.AddRange(XDocument.Load(CacheFile).Root.Elements("MethodType")
                        .Select(e => (string)e.Attribute("Class"))
                        .Where(c => !string.IsNullOrEmpty(c)));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }

            bool added = false;
            foreach (IMethod method in methodTypes ?? Enumerable.Empty<IMethod>())
            {
                string methodTypeClass = (method.MethodType ?? method.GetType()).AssemblyQualifiedName;
                if (!classes.Contains(methodTypeClass))
                {
                    classes.Add(methodTypeClass);
                    added = true;
                }
            }

            if (added)
            {
                new XDocument(new XElement("MethodTypes", classes.Select(c => new XElement("MethodType", new XAttribute("Class", c)))))
                    .Save(CacheFile);
            }
            return classes.Select(c => new MethodTypeCache { MethodTypeClass = c }).ToList();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The error codes of the program, found as the enumerations marked with
    /// <see cref="ErrorCategoryAttribute"/>.
    /// </summary>
    public static class ApplicationErrorByCategory
    {
        /// <summary>
        /// A text listing, per category and enumeration, every error code with its number.
        /// </summary>
        public static string GetListWithAllPossibleErrorCodes(IEnumerable<Assembly> assemblies)
        {
            var text = new StringBuilder();
            var enums = assemblies.SelectMany(GetTypes)
                .Where(t => t.IsEnum)
                .Select(t => new { Type = t, Attribute = t.GetCustomAttribute<ErrorCategoryAttribute>() })
                .Where(e => e.Attribute != null)
                .OrderBy(e => e.Attribute.Category.ToString()).ThenBy(e => e.Type.FullName);
            foreach (var e in enums)
            {
                text.AppendLine(e.Attribute.Category + " " + e.Type.FullName + ":");
                foreach (object value in Enum.GetValues(e.Type))
                {
                    text.AppendLine(string.Format("  {0,6} {1}", Convert.ToInt64(value), value));
                }
            }
            return text.ToString();
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}

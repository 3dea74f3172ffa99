using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Marks an enumeration of error codes with the category all its codes belong to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class ErrorCategoryAttribute : Attribute
    {
        public ErrorCategoryAttribute(ErrorCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// The category of every code of the marked enumeration.
        /// </summary>
        public ErrorCategory Category { get; }
    }
}

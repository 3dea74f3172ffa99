using System;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Marks a property that the view binds to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class BindingAttribute : Attribute
    {
    }
}

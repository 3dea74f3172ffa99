using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The program's copy of the JetBrains code annotation: the marked member is used without a
    /// visible caller (by reflection, XAML or a handler wired elsewhere), so the code analysis does
    /// not report it as unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}

using System;
using System.Reflection;
using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Shows the product, version, copyright, company and description of an assembly, as its
    /// assembly attributes give them.
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox(Assembly assembly)
        {
            InitializeComponent();
            Title = CondorSigma.Resources.About;

            // A null assembly (e.g. started from unmanaged code) shows this program's own details.
            assembly = assembly ?? typeof(AboutBox).Assembly;
            AssemblyName name = assembly.GetName();

            textProduct.Text = Attribute<AssemblyProductAttribute>(assembly)?.Product ?? name.Name;
            textVersion.Text = "Version " + (Attribute<AssemblyInformationalVersionAttribute>(assembly)?.InformationalVersion ?? name.Version?.ToString());
            textCopyright.Text = Attribute<AssemblyCopyrightAttribute>(assembly)?.Copyright;
            textCompany.Text = Attribute<AssemblyCompanyAttribute>(assembly)?.Company;
            textDescription.Text = Attribute<AssemblyDescriptionAttribute>(assembly)?.Description;
        }

        private static T Attribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)System.Attribute.GetCustomAttribute(assembly, typeof(T));
        }
    }
}

/*
 * Registers the automation module with a launcher under the name "Automation". Each read of
 * UserControl builds a new settings panel, and Initialize does nothing.
 */
using System.Threading;
using System.Windows;
using AutomationModel;
using WELRORA.SigmaInterfaces;

namespace AutomationModel
{
    public class LaunchableAssemblyImplAutomationModel : ILaunchableAssembly
    {
        public UIElement UserControl { get { return new UserControlSettings(); } }

        public string Name { get { return "Automation"; } }

        public void Initialize(CancellationToken cancellationToken)
        {

        }
    }
}

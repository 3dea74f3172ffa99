using WELRORA.UtilsManaged45;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Base of view models: property change notification and the creation of their commands.
    /// </summary>
    public abstract class ViewModelBase : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Creates the commands of the view model.
        /// </summary>
        public abstract void InitCommands();
    }
}

/*
 * Holds one bindable integer that starts at 1; no range check is applied, and each change raises a
 * property notification.
 */
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelViewWindowChooseNumberRandomise : SimpleINotifyPropertyChangedImplementation
    {
        private int _number = 1;
        public ViewModelViewWindowChooseNumberRandomise()
        {

        }

        public int Number
        {
            get { return _number; }
            set { _number = value; OnPropertyChanged("Number"); }
        }

    }
}

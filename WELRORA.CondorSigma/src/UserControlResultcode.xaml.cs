/*
 * Edits one result-code record that is also the control's data context. The action combo box
 * writes the chosen action back to the record. Image buttons replace or delete the code's stored
 * picture, keyed by group number and code number. Two more buttons pass the record's autograde
 * script, stage position and camera parameters to an ICanAutoGrade control and store what comes
 * back. Only the three-argument constructor fills the record, machine parameters and repository;
 * the parameterless one only builds the XAML. EditMode, ImageProcessingAvailable and
 * AutoGradeControl raise PropertyChanged for bindings.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SPCDatabase;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlResultcode.xaml
    /// </summary>
    public partial class UserControlResultcode: UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The record being edited and the DataContext; every handler reads and writes it directly.
        /// </summary>
        private RCOD_Resultcodes _rcod;
        private MachineParameters machineParameters; 
        private IDataRepository repository;
        
        /// <summary>
        /// Geeft aan of de gegevens kunnen wijzigen. Als false, dan is Edit niet mogelijk
        /// </summary>
        private bool _editMode;
        /// <summary>
        /// PropertyChanged is raised only on a real change, so setting the same value twice
        /// notifies once.
        /// </summary>
        public bool EditMode
        {
            get 
            { 
                return _editMode; 
            }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    this.OnPropertyChanged("EditMode");
                }
            }
        }
        
        private bool _imageProcessingAvailable;
        public bool ImageProcessingAvailable
        {
            get 
            { 
                return _imageProcessingAvailable; 
            }
            set
            {
                if (_imageProcessingAvailable != value)
                {
                    _imageProcessingAvailable = value;

                    this.OnPropertyChanged("ImageProcessingAvailable");
                }
            }
        }


        private ICanAutoGrade _autoGradeControl;
        public ICanAutoGrade AutoGradeControl
        {
            get
            {
                return _autoGradeControl;
            }
            set
            {
                // Only a switch between null and non-null is stored: replacing one non-null
                // control with another non-null control is ignored and the first stays.
                if (_autoGradeControl == null && value != null || _autoGradeControl != null && value == null)
                {
                    _autoGradeControl = value;
                    this.OnPropertyChanged("AutoGradeControl");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public UserControlResultcode()
        {
            InitializeComponent();
        }

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public UserControlResultcode(RCOD_Resultcodes rcod, ICanAutoGrade autoGradeControl, bool edit_mode): this()
        {
            // Image processing is offered only when machine parameters exist and have a WireDetect
            // setting; otherwise ImageProcessingAvailable stays false, the passed autograde
            // control is dropped and AutoGradeControl stays null.
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();
            if (machineParameters != null && machineParameters.WireDetect != null)
            {
                ImageProcessingAvailable = true;
                AutoGradeControl = autoGradeControl;
            }

            _rcod = rcod;
            this.DataContext = _rcod;

            EditMode = edit_mode;
            // Loaded here because the handler below is attached after DataContext was set, so that
            // assignment does not fire it; later data-context changes reload from the stored
            // _rcod, not from the new context.
            LoadResultcode(edit_mode);
            this.DataContextChanged += (s, e) => this.LoadResultcode(edit_mode);
        }

        private void LoadResultcode(bool edit_mode)
        {
            if (_rcod != null)
            {
                // The stored action value is widened to int and cast to ENResultCodeActions so the
                // combo selection is an enum value.
                int action = Convert.ToInt32(_rcod.RCOD_ResultcodeAction);
                rcod_Action.SelectedItem = (ENResultCodeActions)action;

                try
                {
                    // A failed image load is reported, and the action selection already made
                    // stays.
                    rcod_Image.Source = WELRORA.ResultCodesCore.ResultCode.GetResultcodeImage(_rcod.RCOD_ResultcodeGroupNr, (int)_rcod.RCOD_ResultcodeNr);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        private void rcod_Action_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made before the combo is loaded, such as the one LoadResultcode
            // makes from the constructor, are neither logged nor written back.
            if (rcod_Action.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    int action = (int)rcod_Action.SelectedItem;
                    // Convert.ToByte throws OverflowException outside 0 to 255; that, or a null
                    // selection, is caught and reported with the record unchanged.
                    _rcod.RCOD_ResultcodeAction = Convert.ToByte(action);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        private void btnReplaceResultcodeImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A null or empty name means no file was chosen, and nothing is copied.
                string image_filename = UtilsImageConversion.GetImageDialog(machineParameters.ResultcodeImagesDir, "*.wmf");

                if (!string.IsNullOrEmpty(image_filename))
                {
                    // The picked file is copied into the store under this code's group and number,
                    // then read back from the store so the display shows the stored copy.
                    WELRORA.ResultCodesCore.ResultCode.CopyImageToResultcodeImage(image_filename, _rcod.RCOD_ResultcodeGroupNr, (int)_rcod.RCOD_ResultcodeNr);

                    //refresh image
                    rcod_Image.Source = WELRORA.ResultCodesCore.ResultCode.GetResultcodeImage(_rcod.RCOD_ResultcodeGroupNr, (int)_rcod.RCOD_ResultcodeNr);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void btnDeleteResultCodeImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The display is cleared before the delete, so it stays empty even if the deletion
                // throws.
                rcod_Image.Source = null;
                WELRORA.ResultCodesCore.ResultCode.DeleteResultcodeImage(_rcod.RCOD_ResultcodeGroupNr, (int)_rcod.RCOD_ResultcodeNr);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void button_Processs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // With no autograde control the operator gets a message; with one but no image
                // processing, the click does nothing.
                if (AutoGradeControl == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), "Processing a grading can only be performed in the regrade or the grading run.", false);
                }
                else if (this.ImageProcessingAvailable)
                {
                    byte[] imageProcessParams;
                    StagePosition pos;
                    byte[] cp = null;

                    // The current script goes in for editing; results come back through the out
                    // parameters.
                    AutoGradeControl.CreateOrEditImageProcessForGrading(_rcod.RCOD_AutogradeScript, out imageProcessParams, out pos, out cp);

                    // A null or zero-length result keeps the existing script untouched.
                    if (imageProcessParams != null && imageProcessParams.Length > 0)
                    {
                        _rcod.RCOD_AutogradeScript = imageProcessParams;
                    }

                    // Stage position and camera parameters are stored together, and only when
                    // camera parameters come back; otherwise pos is ignored.
                    if (cp != null)
                    {
                        _rcod.RCOD_StagePosition = (int)pos;

                        _rcod.RCOD_CameraParameters = cp;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void button_AutoGrade_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (ImageProcessingAvailable)
                {
                    // The stored position is a nullable int: null stays null, any other value is
                    // cast, e.g. a stored 2 becomes (StagePosition)2.
                    StagePosition? pos = _rcod.RCOD_StagePosition != null ? (StagePosition)_rcod.RCOD_StagePosition : null as StagePosition?; 
                    AutoGradeControl.GetAutoGradingPercentage(_rcod.RCOD_AutogradeScript, pos, _rcod.RCOD_CameraParameters);                                        
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}

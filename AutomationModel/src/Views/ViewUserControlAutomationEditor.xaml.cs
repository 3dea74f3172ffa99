/*
 * Code-behind for a WPF user control that edits an automation, sending every user action to the
 * view model it is given. Most handlers first log the operator action with
 * Utils45.OperatorLogSend, then call the view model, and pass any exception to
 * Utils.HandleException. Loaded registers the host window with the shared
 * ViewModelAutomationCommands singleton and makes it GenericRunSettings.ParentWindow. Unloaded
 * clears that registration and sets ParentWindow back to MainWindow, so the two events work as a
 * pair. Buttons inside entry rows read their IndexedAutomationEntry from the button's DataContext.
 * Held Ctrl or Shift keys turn on MultiSelect or ShiftSelect on the view model, and any key
 * release turns both off.
 */
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
/// <summary>
/// Interaction logic for ViewUserControlAutomationEditor.xaml
/// </summary>
public partial class ViewUserControlAutomationEditor : UserControl
{
    /// <summary>
    /// Set once in the constructor and also used as the DataContext, so XAML bindings and these
    /// handlers work on the same view model instance.
    /// </summary>
    private readonly ViewModelAutomationEditor _viewmodel;

    /// <summary>
    /// The caller supplies the view model. InitializeComponent runs before the DataContext is set,
    /// so the XAML-built elements already exist when the bindings first resolve.
    /// </summary>
    public ViewUserControlAutomationEditor(ViewModelAutomationEditor viewmodel)
    {
        InitializeComponent();
        _viewmodel = viewmodel;
        DataContext = _viewmodel;
    }

    /// <summary>
    /// Window.GetWindow(this) is called here rather than in the constructor because the control has
    /// a host window only once it is in the visual tree. The window is registered with the command
    /// singleton before the view model's Loaded runs.
    /// </summary>
    private void ViewUserControlAutomationEditor_Loaded(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            ViewModelAutomationCommands.Instance.SetEditorWindow(Window.GetWindow(this));
            _viewmodel.Loaded();

            // Override the original automation owner so short dialogs display at an apprpopriate height
            GenericRunSettings.ParentWindow = Window.GetWindow(this);
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Undoes what Loaded set up: the command singleton no longer holds this window, and dialogs
    /// are owned by the main window again.
    /// </summary>
    private void ViewUserControlAutomationEditor_Unloaded(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            ViewModelAutomationCommands.Instance.SetEditorWindow(null);
            GenericRunSettings.ParentWindow = GenericRunSettings.MainWindow;
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// This is async void because WPF event handlers return void. The try/catch must enclose the
    /// await, because an exception that escapes an async void handler never reaches the code that
    /// raised the event.
    /// </summary>
    private async void ButtonAddBefore_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            // Get the type of entry to add before this point
            var newEntry = _viewmodel.ChooseItem(false);
            // A null result from ChooseItem means no entry type was chosen, so nothing is added.
            if (newEntry != null)
            {
                // false inserts before the current point. ButtonAddAfter_Click makes the same two
                // calls with true.
                await _viewmodel.AddChosenItem(newEntry, false);
            }
        }
        catch(Exception error)
        {
            Utils.HandleException(error);
        }
        
    }

    private async void ButtonAddAfter_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            // Get the type of entry to add after this point
            var newEntry = _viewmodel.ChooseItem(true);
            if (newEntry != null)
            {
                await _viewmodel.AddChosenItem(newEntry, true);
            }
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
        
    }

    private void ButtonDelete_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.Delete();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Keyboard.IsKeyDown reads the live key state, so any key pressed while Ctrl or Shift is held
    /// sets the matching flag. Both flags are set when both modifiers are held.
    /// </summary>
    private void TreeView_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                _viewmodel.MultiSelect = true;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) ||
                Keyboard.IsKeyDown(Key.RightShift))
            {
                _viewmodel.ShiftSelect = true;
            }
        }
        catch (Exception error)
        {
            System.Diagnostics.Trace.WriteLine("Error while performing ViewUserControlAutomationEditor.TreeView_KeyDown");
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Any key release clears both flags, including a release of a key other than Ctrl or Shift. A
    /// flag comes back only with the next KeyDown.
    /// </summary>
    private void TreeView_KeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            _viewmodel.MultiSelect = false;
            _viewmodel.ShiftSelect = false;
        }
        catch (Exception error)
        {
            System.Diagnostics.Trace.WriteLine("Error while performing ViewUserControlAutomationEditor.TreeView_KeyUp");
            Utils.HandleException(error);
        }
    }

    private void ButtonSelectAll_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.SelectAll();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// The clicked button's DataContext is the row's entry. The as cast passes null to Action if
    /// that context is some other type.
    /// </summary>
    private async void ButtonAction_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        var button = sender as Button;
        if (button != null)
        {//for decoded images it will not be a button
            try
            {
                await _viewmodel.Action(button.DataContext as IndexedAutomationEntry);
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }

    /// <summary>
    /// Same sender check as ButtonAction_Click, but placed inside the try block.
    /// </summary>
    private async void ButtonRefresh_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            var button = sender as Button;
            if (button != null)
            {//for decoded images it will not be a button
                await _viewmodel.Refresh(button.DataContext as IndexedAutomationEntry);
            }
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Takes EventArgs instead of RoutedEventArgs, and gives Teach the host window along with the
    /// entry.
    /// </summary>
    private async void ButtonTeach_Click(object sender, EventArgs e)
    {
        Utils45.OperatorLogSend(this);
        var button = sender as Button;
        if (button != null)
        {//for decoded images it will not be a button
            try
            {//for decoded images it will not be a button
                var indexedAutomationEntry = button.DataContext as IndexedAutomationEntry;
                await _viewmodel.Teach(indexedAutomationEntry, Window.GetWindow(this));
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }

    /// <summary>
    /// Starts the run at the clicked entry's Index. ButtonRun_Click passes null instead.
    /// RunAutomation is not awaited here, so this handler is not async.
    /// </summary>
    private void ButtonRunFromHere_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        var button = sender as Button;
        if (button != null)
        {//for decoded images it will not be a button
            try
            {
                var indexedAutomationEntry = button.DataContext as IndexedAutomationEntry;
                _viewmodel.RunAutomation(Window.GetWindow(this), indexedAutomationEntry.Index);
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }

    /// <summary>
    /// Saves with true, where ButtonSave_Click passes false. It then runs the automation with a
    /// null start instead of an entry index.
    /// </summary>
    private void ButtonRun_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.NoTaskPerformingSaveAutomation(true);
            _viewmodel.RunAutomation(Window.GetWindow(this), null);
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private async void ButtonStop_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            // Stop receives a fixed text describing why the run stopped.
            await _viewmodel.Stop("Stop button clicked.");
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private void ButtonResume_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.Resume();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Sets ParentWindow to this window again before verifying, so dialogs raised by Verify are
    /// owned by this editor even if ParentWindow changed after Loaded.
    /// </summary>
    private async void ButtonVerify_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            // Override the automation owner so short dialogs display at an apprpopriate height
            GenericRunSettings.ParentWindow = Window.GetWindow(this);

            await _viewmodel.Verify();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Camera settings for the whole editor. ButtonCamera_Click calls the overload that also takes
    /// the clicked entry.
    /// </summary>
    private void ButtonCameraSettings_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.CameraSettings(Window.GetWindow(this));
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private async void ButtonCamera_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        var button = sender as Button;
        if (button != null)
        {//for decoded images it will not be a button
            try
            {
                await _viewmodel.CameraSettings(button.DataContext as IndexedAutomationEntry, Window.GetWindow(this));
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }

    private async void ButtonMoveTo_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        var button = sender as Button;
        if (button != null)
        {//for decoded images it will not be a button
            try
            {
                await _viewmodel?.MoveTo(button.DataContext as IndexedAutomationEntry, Window.GetWindow(this));
            }
            catch (Exception error)
            {
                Utils.HandleException(error);
            }
        }
    }

    /// <summary>
    /// The camera is verified before the camera control is shown. If VerifyCamera throws,
    /// ShowCameraControl is skipped and the error goes to HandleException.
    /// </summary>
    private async void CheckLiveImage_Checked(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            await _viewmodel.VerifyCamera();
            _viewmodel.ShowCameraControl();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private void CheckLiveImage_Unchecked(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.LiveImageUnchecked();

        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private void ButtonConfigureEasyAutomation_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.ConfigureEasyAutomation();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    private void ButtonSetVisualisationBounds_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.SetVisualisationBounds();
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Saves with false, the flag that ButtonRun_Click sets to true before it runs.
    /// </summary>
    private void ButtonSave_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.NoTaskPerformingSaveAutomation(false);
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Reorders entries through the shared singleton's MoveUp and MoveDown commands, called with a
    /// null parameter. It acts on key release, and the Ctrl check reads Key.LeftCtrl.
    /// </summary>
    private void UserControl_KeyUp(object sender, KeyEventArgs e)
    {
        // Move automation entries up and down with Ctrl + Up/Down arrows
        if (e.Key == Key.Up && Keyboard.IsKeyDown(Key.LeftCtrl))
        {
            ViewModelAutomationCommands.Instance.MoveUpCommand.Execute(null);
        }
        else if (e.Key == Key.Down && Keyboard.IsKeyDown(Key.LeftCtrl))
        {
            ViewModelAutomationCommands.Instance.MoveDownCommand.Execute(null);
        }
    }

    /// <summary>
    /// Opens the advanced automation settings with the host window.
    /// </summary>
    private void ButtonAdvancedAutomationSettings_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.AdjustAdvancedAutomationSettingsForTester(Window.GetWindow(this));
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }

    /// <summary>
    /// Opens shape model management with the host window.
    /// </summary>
    private void ButtonShapeModelSettings_Click(object sender, RoutedEventArgs e)
    {
        Utils45.OperatorLogSend(this);
        try
        {
            _viewmodel.ShapeModelModelManagement(Window.GetWindow(this));
        }
        catch (Exception error)
        {
            Utils.HandleException(error);
        }
    }
}
}

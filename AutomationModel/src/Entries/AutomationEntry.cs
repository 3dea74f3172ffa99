/*
 * AutomationEntry is the base node of a tree of automation steps, where each entry hangs under an
 * AutomationEntryContainer held in Parent. Most lookups (run settings, tester, fiducials,
 * patterns, names, messages, pause state) are answered by forwarding up the Parent chain to an
 * ancestor. Property changes bubble upward through ChildHasChanged, so containers learn when any
 * descendant or nested observable value changes. SafeExecute wraps the overridable Execute in a
 * retry loop driven by an error dialog. SetParent must run before the members that use Parent
 * without a null check, and Dispose drops the parent link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using AutomationModel.ViewModels;
using AutomationModel.Services;
using AutomationModel.Helpers;
using WELRORA.UtilsManaged45;
using System.IO;
using System.Windows.Media;
using AutomationModel.Views;
using System.ComponentModel;

namespace AutomationModel.Entries
{
    /// <summary>
    /// base class for all possible entries in the automation list
    /// </summary>
    [Serializable]
    public abstract class AutomationEntry : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        /// <summary>
        /// Container this entry is nested in. SetParent sets it and Dispose clears it. It is null
        /// for an entry that is not attached to a container.
        /// </summary>
        protected AutomationEntryContainer Parent = null;
        /// <summary>
        /// Indexed entry last given to SafeExecute or SetIndexedAutomationEntry.
        /// EasyAutomationPosition computes its position from it and returns null while it is unset.
        /// </summary>
        private IndexedAutomationEntry _indexedAutomationEntry = null;

        private bool _IsExpanded = false;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // Raises the notification only on a real change, which avoids a needless
                // ChildHasChanged call on the parent.
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    base.OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool _isDisabled = false;
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (_isDisabled != value)
                {
                    _isDisabled = value;
                    base.OnPropertyChanged("IsDisabled");
                }
            }
        }

        #region Generic Items for all entries
        [XmlIgnore]
        public byte CommandType { get; set; }

        /// <summary>
        /// The setter never replaces this instance; it copies coordinates into it, so the getter
        /// never returns null.
        /// </summary>
        private WELRORA.CondorSigma.Position _MovePosition = new WELRORA.CondorSigma.Position();
        public WELRORA.CondorSigma.Position MovePosition
        {
            get { return _MovePosition; }
            set
            {
                // Null resets the stored position to zeros in x, y, z and p. It notifies only if
                // the position did not already equal a freshly constructed Position by Equals.
                if (value == null)
                {
                    if (!_MovePosition.Equals(new WELRORA.CondorSigma.Position()))
                    {
                        _MovePosition.x = 0;
                        _MovePosition.y = 0;
                        _MovePosition.z = 0;
                        _MovePosition.p = 0;
                        base.OnPropertyChanged("MovePosition");
                    }
                }
                else if (!value.Equals(_MovePosition))
                {
                    // Copies the four components one by one into the existing object instead of
                    // storing the caller's reference.
                    _MovePosition.x = value.x;
                    _MovePosition.y = value.y;
                    _MovePosition.z = value.z;
                    _MovePosition.p = value.p;
                    base.OnPropertyChanged("MovePosition");
                }
            }
        }


        /// <summary>
        /// Capability flags default to false. Derived entries override them to enable the matching
        /// edit actions.
        /// </summary>
        [XmlIgnore]
        public virtual bool SupportEditAction { get { return false; } }
        [XmlIgnore]
        public virtual bool SupportEditRefresh { get { return false; } }
        [XmlIgnore]
        public virtual bool SupportEditTeach { get { return false; } }
        [XmlIgnore]
        public virtual bool SupportEditMove { get { return false; } }
        [XmlIgnore]
        public virtual bool SupportEditCamera { get { return false; } }
        #endregion



        [XmlIgnore]
        public int IndexNr { get; set; }




        /// <summary>
        /// Display name of the entry kind, taken from resources. Derived entries override it.
        /// </summary>
        [XmlIgnore]
        public virtual string TypeName { get { return Resources.Automation_Entry; } }

        [XmlIgnore]
        public virtual Brush ContainerBackGround 
        {
            // Resolves recursively up the chain, so an entry shows the brush of its nearest
            // ancestor. An entry with no parent is transparent.
            get
            {
                if (Parent == null)
                { return Brushes.Transparent; }
                else
                {
                    return Parent.ContainerBackGround;
                }
            }
        }

        /// <summary>
        /// Follows the same copy-in and zero-on-null rules as MovePosition. It is excluded from
        /// XML, so unlike MovePosition it is not serialized.
        /// </summary>
        [XmlIgnore]
        public WELRORA.CondorSigma.Position MovePositionForCalculations
        {
            get { return _MovePositionForCalculations; }
            set
            {
                if (value == null)
                {
                    if (!_MovePositionForCalculations.Equals(new WELRORA.CondorSigma.Position()))
                    {
                        _MovePositionForCalculations.x = 0;
                        _MovePositionForCalculations.y = 0;
                        _MovePositionForCalculations.z = 0;
                        _MovePositionForCalculations.p = 0;
                        base.OnPropertyChanged("MovePositionForCalculations");
                    }
                }
                else if (!value.Equals(_MovePositionForCalculations))
                {
                    _MovePositionForCalculations.x = value.x;
                    _MovePositionForCalculations.y = value.y;
                    _MovePositionForCalculations.z = value.z;
                    _MovePositionForCalculations.p = value.p;
                    base.OnPropertyChanged("MovePositionForCalculations");
                }
            }
        }

        /// <summary>
        /// Initialised here so the property above can dereference it without a null check.
        /// </summary>
        WELRORA.CondorSigma.Position _MovePositionForCalculations = new WELRORA.CondorSigma.Position();


        public AutomationEntry()
        {
            // Subscribes to its own event so that every change, including its own properties,
            // reaches the handler below and the parent.
            PropertyChanged += AutomationEntry_PropertyChanged;
        }

        private void AutomationEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change seen here, whether on this entry or on a nested object it subscribed
            // to, tells the parent, so the change bubbles up the whole tree.
            Parent?.ChildHasChanged();

            if (sender == this) // If this is the entry that has changed and not one of its children. A child that is a automation entry will handle this them self.
            {
                // Try find any property that are entries and make sure that we listen on it.
                var changedPropName = e.PropertyName;
                // Uses reflection to find the property named in the event. For a change on a
                // property holding a plain observable object, it also subscribes to that object so
                // its inner changes bubble up too.
                foreach (var property in GetType().GetProperties().Where(p => p.Name == changedPropName))
                {
                    object value = property.GetValue(this);
                    // Values that are entries are skipped because their own constructor already
                    // hooked their notifications.
                    if (!(value is AutomationEntry))
                    {
                        if (value is INotifyPropertyChanged childWithChangeAssurance)
                        {
                            childWithChangeAssurance.PropertyChanged += AutomationEntry_PropertyChanged;
                        }
                    }
                    
                }
            }
        }

        public virtual int GetNrOfExecutions() { return 1; }

        /// <summary>
        /// Requires a parent; the call is forwarded without a null check.
        /// </summary>
        public virtual void ExecuteFiducialsAndCloseMonitorWindow() => Parent.ExecuteFiducialsAndCloseMonitorWindow();

        public virtual void SetParent(AutomationEntryContainer parent)
        {
            Parent = parent;
            if (parent != null)
            {
                // Re-raises ContainerBackGround on this entry when the parent's brush changes, so
                // bindings refresh the inherited colour. This happens only in AutomationEditor
                // edit mode, and the run settings are read when the event fires.
                parent.PropertyChanged += (s, e) => 
                {
                    RunSettings runSettings = GetActiveRunSettings();
                    if (runSettings != null
                        && runSettings.EditMode == JoystickEditMode.AutomationEditor
                        && e.PropertyName == "ContainerBackGround")
                    {
                        base.OnPropertyChanged("ContainerBackGround");
                    }
                };
            }
        }

        /// <summary>
        /// The default leaves the position unchanged. Entries that move the stage override it.
        /// </summary>
        public virtual PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
            => CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);

        public virtual void SaveAutomation()
        {
            // Saving is handled by an ancestor, and nothing happens without a parent.
            Parent?.SaveAutomation();
        }

        public virtual void OnEntryExecutionFinished(AutomationEntry entry)
        {
            Parent?.OnEntryExecutionFinished(entry);
        }

        /// <summary>
        /// Refresh and MoveTo do nothing by default. Entries that support those edit actions
        /// override them.
        /// </summary>
        public virtual void Refresh(IndexedAutomationEntry indexedentry)
        {
        }

        public virtual void MoveTo(IndexedAutomationEntry indexedentry)
        {
        }

        public virtual FiducialPosition GetFiducialPosition(string name)
        {
            // Fiducial and test-image lookups and additions forward without a null check, so they
            // require a parent.
            return Parent.GetFiducialPosition(name);
        }

        public virtual TestImageProcessingPosition GetTestImageProcessingPosition(string index)
        {
            return Parent.GetTestImageProcessingPosition(index);
        }

        public virtual ITester GetTester()
        {
            // Null when there is no parent or no active run settings. Callers such as
            // PauseIfRequested and MakeHalconPicture dereference the result.
            return GetActiveRunSettings()?.Tester;
        }

        public virtual void GetAutomationData(out int automationNr, out string automationName)
        {
            // The out values are set before delegating, so an entry without a parent still reports
            // 0 and null.
            automationNr = 0;
            automationName = null;
            Parent?.GetAutomationData(out automationNr, out automationName);
        }

        public virtual void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
        {
            Parent.AddFiducialPosition(fiducialName, fidpos);
        }

        public virtual void AddTestImageProcessingPosition(string index, TestImageProcessingPosition tip)
        {
            Parent.AddTestImageProcessingPosition(index, tip);
        }

        public virtual List<T> GetEntriesOfType<T>() where T : class
        {
            var entries = new List<T>();
            // The base returns an empty list, or a one-item list holding this entry when it is of
            // type T.
            if (this is T)
                entries.Add(this as T);
            return entries;
        }

        public void SetIndexedAutomationEntry(IndexedAutomationEntry indexedentry)
        {
            _indexedAutomationEntry = indexedentry;
        }

        public IndexedAutomationEntry GetIndexedAutomationEntry()
        {
            return _indexedAutomationEntry; 
        }

        public void ClearIndexedAutomationEntry()
        {
            _indexedAutomationEntry = null;
        }

        public void SafeExecute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true)
        {
            // Stored before the disabled check, so even a skipped entry keeps its indexed entry.
            _indexedAutomationEntry = indexedentry;

            // A disabled entry only logs. Neither Execute nor OnEntryExecutionFinished runs.
            if (IsDisabled)
            {
                SetLogAutomationMessage("Disabled");
                return;
            }

            bool retry = true;
            bool error = false;
            // Each pass resets retry. After a resolvable failure, error is true for later
            // attempts. For example, if the first Execute throws ResolvableRunAutomationException
            // and the user picks Retry, Execute runs again with error true; if it then succeeds,
            // OnEntryExecutionFinished fires and the loop ends. Skip ends the loop without that
            // notification.
            while (retry)
            {
                try
                {
                    retry = false; // Make false and ask for retry if error handler response retry
                    Execute(indexedentry, useSafeZHeight, error);
                    // Runs only after Execute returns normally. A resolvable exception thrown here
                    // is caught by the same handlers.
                    OnEntryExecutionFinished(this);
                }
                // If we have a custom error dialog. That handles retry etc
                // resolvable exception. Yes or no choice
                catch (ResolvableRunAutomationException ex)
                {
                    retry = HandleResolvableExecutionError(ex, true);
                    error = true;
                }
                catch (ResolvableNotSkippableRunAutomationException ex)
                {
                    retry = HandleResolvableExecutionError(ex, false);
                    error = true;
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation becomes a RunAutomationException with OperatorCancelRequested.
                    // Other exception types propagate unchanged.
                    throw new RunAutomationException("The operation has been canceled manually", AutomationApplicationErrors.OperatorCancelRequested, ex);
                }
            }
            return;
        }

        /// <summary>
        /// Shows the error dialog modally on the UI thread, then maps the dialog's static choice
        /// into retry true, skip false, or an exception that stops the run.
        /// </summary>
        internal bool HandleResolvableExecutionError(BaseResolvableAutomationException ex, bool skippable)
        {
            var runsettings = GetActiveRunSettings();
            if (runsettings == null)
            {
                // Without run settings no dialog can be shown, so the run is stopped at once.
                throw new RunAutomationException("No runsettings", AutomationApplicationErrors.StopRequestedFromErrorDialog, ex);
            }
            var tester = GetTester();
            runsettings.WrapAroundFiducialMonitorNotShown(tester, () =>
            {
                WpfControlExtensions.Invoke(() =>
                {
                    try
                    {
                        // The skippable flag is false when called from the
                        // ResolvableNotSkippableRunAutomationException handler and true from the
                        // resolvable one.
                        var w = new WindowAutomationErrorDialog(tester, GenericRunSettings.ParentWindow, runsettings.CurrentUser, "0", this, ex, skippable);
                        w.ShowDialog();
                    }
                    catch (Exception exception)
                    {
                        // Errors while building or showing the dialog are handed to
                        // Utils.HandleException and not rethrown. The switch below still runs.
                        Utils.HandleException(exception, false);
                    }
                });
            });

            switch (WindowAutomationErrorDialog.ErrorDialogChoice)
            {
                case ENAutomationErrorResult.Retry:
                    return true;
                case ENAutomationErrorResult.Skip:
                    return false;
                case ENAutomationErrorResult.Stop:
                    // Stop also turns off continuous running before the exception ends the
                    // automation.
                    runsettings.IsContinuous = false;
                    throw new RunAutomationException("Stop requested from error dialog", AutomationApplicationErrors.StopRequestedFromErrorDialog, ex);
                default:
                    // Any other choice value is reported as unhandled rather than treated as skip
                    // or retry.
                    throw new RunAutomationException(string.Format("Choice {0} is not handled", WindowAutomationErrorDialog.ErrorDialogChoice), AutomationApplicationErrors.DialogChoiceNotHandled, ex);
            }
        }

        /// <summary>
        /// Does nothing by default. Derived entries do their work here, and SafeExecute supplies
        /// error as true on attempts after a resolvable failure.
        /// </summary>
        public virtual void Execute(IndexedAutomationEntry entry, bool useSafeZHeight = true, bool error = false)
        {
        }

        public virtual AutomationEntryContainer GetPattern(string name)
        {
            // Pattern and matrix lookups return null without a parent, but GetFiducial requires
            // one.
            return Parent?.GetPattern(name);
        }

        public virtual MatrixEntry GetMatrix(string name)
        {
            return Parent?.GetMatrix(name);
        }

        public virtual SetFiducialEntry GetFiducial(string name)
        {
            return Parent.GetFiducial(name);
        }

        /// <summary>
        /// Runs Execute once inside the tester's spread wrapper, bypassing SafeExecute's disabled
        /// check and retry dialog.
        /// </summary>
        public virtual void Action(IndexedAutomationEntry indexedentry)
        {
            var tester = GetTester();
            var runSettings = GetActiveRunSettings();
            TesterServices.WrapAroundSpread(tester, runSettings, () =>
            {
                Execute(indexedentry);
            });
        }

        /// <summary>
        /// A leaf counts as one entry.
        /// </summary>
        public virtual int CountEntries() { return 1; }

        /// <summary>
        /// Status text is shown by an ancestor. Without a parent it only goes to Trace output.
        /// </summary>
        internal virtual void SetRunAutomationMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetRunAutomationMessage(message);
            }
            else
            {
                Trace.WriteLine("SetRunAutomationMessage: No parent to display '" + message + "'");
            }
        }

        internal virtual void SetLogAutomationMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetLogAutomationMessage(message);
            }
            else
            {
                Trace.WriteLine("SetLogAutomationMessage: No parent to display '" + message + "'");
            }
        }

        internal virtual void SetUserActionRequiredMessage(string message)
        {
            if (Parent != null)
            {
                Parent.SetUserActionRequiredMessage(message);
            }
            else
            {
                Trace.WriteLine("SetUserActionRequiredMessage: No parent to display '" + message + "'");
            }
        }

        /// <summary>
        /// Run settings, run storage and name bookkeeping all belong to an ancestor. Each returns
        /// null or does nothing when there is no parent.
        /// </summary>
        internal virtual RunSettings GetActiveRunSettings()
        {
            return Parent?.GetActiveRunSettings();
        }

        internal virtual RunStorage GetRunStorage()
        {
            return Parent?.GetRunStorage();
        }

        internal virtual string GetNextAvailableName(string prefix)
        {
            return Parent?.GetNextAvailableName(prefix);
        }

        internal virtual IEnumerable<string> GetUnavailableNames()
        {
            return Parent?.GetUnavailableNames();
        }

        internal virtual void RemoveNameFromKnownNames(string name)
        {
            Parent?.RemoveNameFromKnownNames(name);
        }

        internal virtual void AddNameToKnownNames(string name)
        {
            Parent?.AddNameToKnownNames(name);
        }

        public WELRORA.CondorSigma.Position GetToolPosition()
        {
            var tester = GetTester();
            if (tester == null)
            {
                return null;
            }
            // The entry is passed as IToolToCameraProvider, which is null when this entry does not
            // implement it.
            return TesterServices.GetToolPosition(tester, tester.CurrentStagePosition, this as IToolToCameraProvider);
        }

        public AutomationEntryContainer GetParent()
        {
            return Parent;
        }

        /// <summary>
        /// Find the last proper element in list in case the current entry in the Container are located inside i.e. the MatrixEntry.
        /// </summary>
        /// <returns></returns>
        public Automation GetAutomation()
        {
            // Starts from this entry itself, so an Automation returns itself. It walks up Parent
            // links until an Automation is found, or returns null when the chain ends.
            var container = ((AutomationEntry)this);

            while (!(container is Automation) && container != null)
            {
                container = container.Parent;
            }

            return container as Automation;
        }

        public virtual FiducialPosition FindFiducial()
        {
            return Parent?.FindFiducial();
        }

        public virtual SetFiducialEntry FindFiducialEntry()
        {
            return Parent?.FindFiducialEntry();
        }

        public bool MakeHalconPicture(StagePosition cameraPosition, out string imagePath)
        {
            var tester = GetTester();
            var runSettings = GetActiveRunSettings();
            imagePath = null;

            // Requires a tester and run settings. It returns false when no camera matches the
            // stage position.
            var camera = tester.CameraFromStagePosition(cameraPosition);
            if (camera != null)
            {
                imagePath = Path.Combine(runSettings.HalconPath, "halcon.png");
                if (File.Exists(imagePath))
                {
                    // Any existing image is deleted first, so finding the file afterwards means
                    // this capture produced it, not an older one.
                    File.Delete(imagePath);
                }
                camera.TakePicture(imagePath);
                if (File.Exists(imagePath))
                {
                    return true;
                }
            }
            return false;
        }

        public Position EasyAutomationAlignmentHeightPosition(Position pos)
        {
            // Requires a parent. When EasyAutomation is enabled, a new Position built from pos
            // gets z replaced by the alignment height, leaving pos unchanged. For example, pos
            // (10, 20, 5, 0) with alignment height 2 gives (10, 20, 2, 0).
            if (pos != null && Parent.EasyAutomation.IsEnabled)
            {
                Position position = new Position(pos);
                position.z = Parent.EasyAutomation.AlignmentHeight;
                return position;
            }
            return pos;
        }

        public Position EasyAutomationPosition(bool isRelative = false)
        {
            if (_indexedAutomationEntry != null)
            {
                // Computes the move from the stored indexed entry, then applies the alignment
                // height rule above.
                var pos = CalculateMoveHelpersForIndexedItems.CalculateMove(_indexedAutomationEntry, false);
                return EasyAutomationAlignmentHeightPosition(pos);
            }
            return null;
        }

        public void PauseIfRequested()
        {
            // A default token is never cancelled, so without run settings only a cleared pause
            // request ends the wait.
            CancellationToken cancellationToken = default(CancellationToken);

            var runSettings = GetActiveRunSettings();
            if (runSettings != null)
            {
                cancellationToken = runSettings.CancellationToken;
            }

            // Needs a tester and an enclosing Automation. The system state switches to automation
            // pause and back to joystick when the wait ends.
            if (IsPauseRequested())
            {
                var tester = GetTester();
                tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.spsProductiveAutomationPause);
                SetLogAutomationMessage("Pausing automation.");
                GetAutomation().IsPaused = true;
                // Polls every 100 ms, blocking the calling thread until the pause request clears
                // or the run is cancelled.
                while (IsPauseRequested() && !cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(100);
                }
                GetAutomation().IsPaused = false;
                SetLogAutomationMessage("Resuming automation.");
                tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.spsProductiveJoystick);
            }
        }

        protected virtual bool IsPauseRequested()
        {
            // The pause request is owned by an ancestor, so this requires a parent.
            return Parent.IsPauseRequested();
        }

        /// <summary>
        /// Remote-control hooks do nothing by default, and the base entry reports that the remote
        /// host defines no matrix elements.
        /// </summary>
        public virtual void ResetRemoteControlledLocations()
        {
        }

        public virtual void SetRemoteControlledLocation(string location)
        {
        }

        public virtual bool RemoteHostDefinesMatrixElementsToTest()
        {
            return false;
        }

        /// <summary>
        /// Guards Dispose(bool) so repeated calls do nothing.
        /// </summary>
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Managed cleanup only drops the parent link. Derived entries that override this
            // should call the base to set the flag.
            if (disposing)
            {
                Parent = null;
            }

            _disposed = true;
        }
    }
}

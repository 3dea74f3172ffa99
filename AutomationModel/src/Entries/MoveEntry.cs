using System;

namespace AutomationModel.Entries
{
    using System.Linq;
    using System.Xml.Serialization;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.Wpf.MVVM;
    using AutomationModel.Services;
    using AutomationModel.Helpers;

    /// <summary>
    /// An automation move entry
    /// </summary>
    [Serializable]
    public class MoveEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider
    {
        /// <summary>
        /// true, if the position is relative to the current stage position
        /// </summary>
        private bool _IsRelativeMove;

        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Move; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be edited
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be refreshed
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditRefresh
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// true, if the position is relative to the current stage position, false if the position is absolute
        /// </summary>
        public bool IsRelativeMove
        {
            get
            {
                return _IsRelativeMove;
            }
            set
            {
                if (_IsRelativeMove != value)
                {
                    _IsRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        /// <summary>
        /// Will the stage move at high speed
        /// </summary>
        private bool _HighSpeedMove = true;

        /// <summary>
        /// Will the stage move at high speed
        /// </summary>
        public bool HighSpeedMove
        {
            get
            {
                return _HighSpeedMove;
            }
            set
            {
                if (_HighSpeedMove != value)
                {
                    _HighSpeedMove = value;
                    OnPropertyChanged("HighSpeedMove");
                }
            }
        }

        /// <summary>
        /// Is the sensor intented to spread
        /// </summary>
        private bool _Spread;

        /// <summary>
        /// Is the sensor intented to spread
        /// </summary>
        public bool Spread
        {
            get
            {
                return _Spread;
            }
            set
            {
                if (_Spread != value)
                {
                    _Spread = value;
                    OnPropertyChanged("Spread");
                }
            }
        }

        /// <summary>
        /// Will the P axis move
        /// </summary>
        private bool _HomePAxis;

        /// <summary>
        /// Will the P axis move
        /// </summary>
        public bool HomePAxis
        {
            get
            {
                return _HomePAxis;
            }
            set
            {
                if (_HomePAxis != value)
                {
                    _HomePAxis = value;
                    OnPropertyChanged("HomePAxis");
                }
            }
        }

        /// <summary>
        /// The name of the entry
        /// </summary>
        private string _Name;

        /// <summary>
        /// Gets or sets the name of the entry
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the MoveEntry class
        /// </summary>
        public MoveEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Move;
        }

        /// <summary>
        /// Refreshes the entry
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        public override void Refresh(IndexedAutomationEntry indexedentry)
        {
            SetIndexedAutomationEntry(indexedentry);
            
            // Only a non-null tool position updates the stored position; otherwise MovePosition
            // and MovePositionForCalculations keep their previous values.
            var pos = GetToolPosition();
            if (pos != null)
            {
                // A relative move adds the refreshed delta to the existing MovePosition, so each
                // refresh accumulates onto it rather than replacing it; an absolute move takes the
                // tool position as is.
                if (this.IsRelativeMove == true)
                {
                    var relativeempty = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, pos);
                    if(relativeempty != null)
                        this.MovePosition = Position.Add(this.MovePosition, relativeempty);
                }
                else
                {
                    this.MovePosition = pos;
                }
                // MovePositionForCalculations is kept equal to MovePosition after every refresh,
                // as SetPosition also does, so later position calculations see the same value.
                this.MovePositionForCalculations = this.MovePosition;
            }
            // The indexed entry is cleared at the end so it does not stay attached after the
            // refresh; an exception in between skips this call.
            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// Calculates the position of this automation entry.
        /// </summary>
        /// <param name="poswithisrelative">The current calculation of the calculation.
        /// If isrelative is true, then the position is relative to the position the fiducial was performed, that is given in fidpos.</param>
        /// <param name="fiducialposition">The position where the first fiducial was performed.</param>
        /// <param name="calculatedstartpos">The position where the test is going to be performed.</param>
        /// <returns>The new current calculation.</returns>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // The entry's own position is passed on as relative or absolute per IsRelativeMove,
            // and the helper combines it with the running calculation, the fiducial position and
            // the start position.
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(MovePosition, IsRelativeMove, false), fiducialposition, calculatedstartpos);
        }

        /// <summary>
        /// Execute entry, move stage to position
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Whether the safe Z height is used for the move</param>
        /// <param name="error">Not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error = false)
        {
            SetIndexedAutomationEntry(indexedentry);
            
            var tester = GetTester();
            var activeRunSettings = GetActiveRunSettings();            

            SetLogAutomationMessage($"Moving from stage position {tester.CurrentStagePosition} to tool position");

            // The stage is switched to tool position before the target is calculated, so the move
            // is measured from the tool and not from the camera.
            Parent.ToolPosition(false);

            var XYZPos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            // When no target can be calculated, the stage does not move and the entry finishes
            // without error.
            if (XYZPos != null)
            {
                // The target is adjusted for the easy automation alignment height before the move
                // is sent.
                XYZPos = EasyAutomationAlignmentHeightPosition(XYZPos);
                
                // HighSpeedMove picks between the run settings' MaxSpeed and LowSpeed for this
                // move.
                TesterServices.GotoPosition(tester, activeRunSettings, Parent.EasyAutomation, this, XYZPos, 
                    HighSpeedMove ? activeRunSettings.MaxSpeed : activeRunSettings.LowSpeed,
                    useSafeZHeight, Spread, HomePAxis, true);
            }
            ClearIndexedAutomationEntry();
        }

        /// <summary>
        /// Gets position and if the position is related to the current stage position
        /// </summary>
        /// <param name="position">The position</param>
        /// <param name="isrelative">Is the position relative to the current stage position</param>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = MovePosition;
            isrelative = IsRelativeMove;
        }

        /// <summary>
        /// Sets if the position is related to the current stage position
        /// </summary>
        /// <param name="isrelative">Is the position relative to the current stage position</param>
        public void SetIsRelative(bool isrelative)
        {
            IsRelativeMove = isrelative;
        }

        /// <summary>
        /// Checks if the entry calculates his position
        /// </summary>
        /// <returns>true, if the entry calculates his position</returns>
        public bool CanCalculatePosition()
        {
            return true;
        }

        /// <summary>
        /// Sets position and if the position is related to the current stage position
        /// </summary>
        /// <param name="position">The position</param>
        /// <param name="isrelative">Is the position relative to the current stage position</param>
        public void SetPosition(Position position, bool isrelative)
        {
            MovePosition = position;
            IsRelativeMove = isrelative;
            MovePositionForCalculations = position;
        }

        /// <summary>
        /// Check if an automation entry is a container
        /// </summary>
        /// <returns>true if it is a container</returns>
        public bool IsContainer()
        {
            return false;
        }
        
        /// <summary>
        /// Returns the offset from the tool to the camera in stage position.
        /// </summary>
        /// <returns>The offset, or null when the stage is at tool position</returns>
        public BaseXYZVector GetToolToCameraOffset(Position calcpos)
        {
            ITester tester = GetTester();
            // At tool position there is no tool-to-camera offset, so null is returned.
            if (tester.IsAtToolPosition)
                return null;
            SetFiducialEntry fiducialEntry = FindFiducialEntry();
            // When the stage is exactly at the camera position of the fiducial, the fiducial
            // entry's own offset is used so both give the same result; otherwise the tester
            // computes a sensor-specific offset from the current stage position.
            if (fiducialEntry != null && tester.CurrentStagePosition == fiducialEntry.FiducialCameraPosition)
            {
                return fiducialEntry.GetToolToCameraOffset(calcpos);
            }
            else
            {
                return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
            }
        }

        /// <summary>
        /// Returns the parameters of this entry as a string.
        /// </summary>
        /// <returns>Parameters based on whether entry is absolute or relative to stage.</returns>
        public string Parameters()
        {
            // The position text follows IsRelativeMove, so the same stored position reads
            // differently for relative and absolute moves.
            return $"Relative: {this.IsRelativeMove}, High speed: {this.HighSpeedMove}, Pos: {this.EasyAutomationPosition(IsRelativeMove)}, Spread: {this.Spread}, Home p-axis {this.HomePAxis}";            
        }

        public override string ToString()
        {
            return $"Move entry, {Parameters()}";
        }
    }
}

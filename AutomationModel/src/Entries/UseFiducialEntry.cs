using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using System.Windows.Controls;
using AutomationModel.Entries;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Logic that can be executed for a Fiducial automation container
    /// </summary>
    public class UseFiducialEntry : AutomationEntryContainer, IAmContainerReference
    {
        string _Name;
        /// <summary>
        /// Initializes a new instance of the UseFiducialEntry class.
        /// </summary>
        public UseFiducialEntry()
            : base()
        {
            CommandType = (byte)ENAutomationCommandTypes.UseFiducialReference;
        }

        /// <summary>
        /// Specific type name for entry type, is shown in editor [Parent.Type] element for each entry and is used for specific item editors. This is initialized with the entrytype name of UseFiducialEntry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Use_fiducial; }
        }
        /// <summary>
        /// Background of the container, light green when the fiducial was found
        /// </summary>
        [XmlIgnore]
        public override Brush ContainerBackGround
        {
            get
            {
                // Green only after the named fiducial was found in this run; with no parent it
                // stays transparent.
                FiducialPosition fiducialpos = Parent != null ? Parent.GetFiducialPosition(Name) : null;
                if (fiducialpos != null && fiducialpos.FiducialOk)
                {
                    return Brushes.LightGreen;
                }
                return Brushes.Transparent;
            }
        }
        /// <summary>
        /// Gets the number of repeats the container needs to execute from start to end. 
        /// </summary>
        /// <returns>The number of repeats for the container</returns>
        public override int GetNrOfRepeats()
        {
            return base.GetNrOfRepeats();
        }
        /// <summary>
        /// Resets the repeat counter
        /// </summary>
        public void ResetRepeatNr()
        {

        }

        /// <summary>
        /// Sets the current repeat counter
        /// </summary>
        /// <param name="repeatNr">The number of the current repeat</param>
        /// <returns>string including any events found</returns>
        public string SetCurrentRepeatNr(int repeatNr)
        {
            return null;
        }

        /// <summary>
        /// Flag indicating if the container is a fiducial container
        /// </summary>
        /// <returns>True, if this container is created for a fiducial, false, otherwise</returns>
        public bool IsFiducial()
        {
            return true;
        }
        /// <summary>
        /// Flag indicating if the container supports add for containered entries
        /// </summary>
        /// <returns>True, if this container supports add for containered entries</returns>
        public bool SupportsAdd()
        {
            return true;
        }
        /// <summary>
        /// Gets this container if the container supports add
        /// </summary>
        /// <returns>Automation entry container that supports add</returns>
        public AutomationEntryContainer GetContainer()
        {
            return this;
        }
        /// <summary>
        /// prepares the container when it is created and added to the automation program
        /// </summary>
        /// <param name="pos">The position of the tool when the entry is added</param>
        public void PrepareContainer(Position pos)
        {
            this.SetStartPosition(pos);
        }
        /// <summary>
        /// Gets the name of the fiducial entry. This name is a reference name for the fiducial entry (common for container entry and setfiducialentries) and must be unique for the automation progam
        /// </summary>
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Flag indicating if this container is allowed to swallow the exception for further execution when searching
        /// </summary>
        /// <param name="a">The exception to evaluate</param>
        /// <returns>True if this container may swallow the exception</returns>
        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException a)
        {
            // Any exception inside a fiducial container stops execution instead of going on with
            // the next leadframe.
            return false;
        }
        /// <summary>
        /// Calculates the position for the pull test taking into account if IsRelative is true or false and taking into account fiducial position corrections
        /// </summary>
        /// <param name="poswithisrelative">The position of this entry combined with if the position is relative</param>
        /// <param name="fiducialposition">The position the fiducial was found on</param>
        /// <param name="calculatedstartpos">The position of the last calculated position</param>
        /// <returns>The calculate position and setting to use for calculation with correct frame</returns>
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            SetFiducialEntry setfiducial = FindFiducialEntry();
            // With no programmed fiducial start the position passes through unchanged, so child
            // positions stay in their own frame.
            if(setfiducial == null || setfiducial.ProgrammedFiducialStartPosition == null)
            {
                return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
            }
            // Child positions are measured from the fiducial's programmed start, using the
            // fiducial's own relative flag.
            return AutomationModel.Helpers.CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(setfiducial.ProgrammedFiducialStartPosition, setfiducial.IsRelativeMove, false), fiducialposition, calculatedstartpos);
        }
        /// <summary>
        /// Performs a fiducial move for the entry
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be executed now</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            SetFiducialEntry fiducial = (Parent != null) ? Parent.GetFiducial(Name) : null;
            // Nothing happens when the fiducial name does not resolve; execution simply continues.
            if (fiducial == null) return;
            fiducial.SelectSensor();
        }
        /// <summary>
        /// Finds the parent fiducial position from this entry
        /// </summary>
        /// <returns>The fiducial position for this entry</returns>
        public override FiducialPosition FindFiducial()
        {
            // Assumes a parent is set and throws otherwise, unlike ContainerBackGround, which
            // checks for one.
            return this.Parent.GetFiducialPosition(Name); 
        }
        /// <summary>
        /// Finds the parent fiducial entry from this entry
        /// </summary>
        /// <returns>The fiducial entry for this entry</returns>
        public override SetFiducialEntry FindFiducialEntry()
        {
            return this.Parent.GetFiducial(Name);
        }

        /// <summary>
        /// Overrides the ToString method.
        /// </summary>
        /// <returns>Returns the name.</returns>
        public override string ToString()
        {
            return "Use fiducial entry, Name: " + Name;
        }
    }
}

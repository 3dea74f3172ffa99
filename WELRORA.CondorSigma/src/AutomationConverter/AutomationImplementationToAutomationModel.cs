using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AutomationModel;
using AutomationModel.Entries;
using WELRORA.SharedClasses;

namespace AutomationConverter
{
    /// <summary>
    /// Builds an automation of the automation model from the lines of an automation stored in the
    /// database (command type, command parameters, sample definition, pattern or fiducial name).
    /// Lines are added to the selected container; SelectPattern, SelectMatrix and UseFiducial go one
    /// level down, SelectPrevious one level up. Problems are collected, not thrown.
    /// </summary>
    public class AutomationImplementationToAutomationModel
    {
        /// <summary>
        /// The entry class for each command type; types without one cannot be converted.
        /// </summary>
        private static readonly Dictionary<int, Type> _s_entryTypes = new Dictionary<int, Type>
        {
            { (int)ENAutomationCommandTypes.Move, typeof(MoveEntry) },
            { (int)ENAutomationCommandTypes.Test, typeof(TestEntry) },
            { (int)ENAutomationCommandTypes.TestAtPosition, typeof(TestAtPositionEntry) },
            { (int)ENAutomationCommandTypes.DetectSurface, typeof(DetectSurfaceEntry) },
            { (int)ENAutomationCommandTypes.LowerLimit, typeof(LowerLimitEntry) },
            { (int)ENAutomationCommandTypes.ClearLowerLimit, typeof(ClearLowerLimitEntry) },
            { (int)ENAutomationCommandTypes.NewSample, typeof(NewSampleEntry) },
            { (int)ENAutomationCommandTypes.CloseSample, typeof(CloseSampleEntry) },
            { (int)ENAutomationCommandTypes.UseFiducialReference, typeof(UseFiducialEntry) },
            { (int)ENAutomationCommandTypes.Sensor, typeof(SensorEntry) },
            { (int)ENAutomationCommandTypes.Vacuum, typeof(VacuumEntry) },
            { (int)ENAutomationCommandTypes.Output, typeof(OutputEntry) },
            { (int)ENAutomationCommandTypes.Null, typeof(NullEntry) },
            { (int)ENAutomationCommandTypes.OpenTweezer, typeof(OpenTweezerEntry) },
            { (int)ENAutomationCommandTypes.CloseTweezer, typeof(CloseTweezerEntry) },
            { (int)ENAutomationCommandTypes.Wait, typeof(WaitEntry) },
            { (int)ENAutomationCommandTypes.SetSampleDefinition, typeof(SetSampleDefinitionEntry) },
            { (int)ENAutomationCommandTypes.ControlLightSources, typeof(ControlLightSourcesEntry) },
            { (int)ENAutomationCommandTypes.CameraSettings, typeof(CameraSettingsEntry) },
            { (int)ENAutomationCommandTypes.Comment, typeof(CommentEntry) },
            { (int)ENAutomationCommandTypes.AutoHook, typeof(AutoHookEntry) },
            { (int)ENAutomationCommandTypes.ResetMethod, typeof(ResetMethodEntry) },
            { (int)ENAutomationCommandTypes.TestImageProcessing, typeof(TestImageProcessingEntry) },
            { (int)ENAutomationCommandTypes.Offset, typeof(OffsetEntry) },
            { (int)ENAutomationCommandTypes.MoveWithOffset, typeof(MoveWithOffsetEntry) },
            { (int)ENAutomationCommandTypes.RepeatPattern, typeof(RepeatPatternEntry) },
            { (int)ENAutomationCommandTypes.DefineMatrix, typeof(MatrixEntry) },
            { (int)ENAutomationCommandTypes.MatrixElement, typeof(MatrixElementEntry) },
            { (int)ENAutomationCommandTypes.RotationTable, typeof(RotationTableEntry) },
            { (int)ENAutomationCommandTypes.LoadLeadframe, typeof(LeadframeLoadEntry) },
            { (int)ENAutomationCommandTypes.LoadMultipleLeadframe, typeof(LeadframeLoadMultipleEntry) },
            { (int)ENAutomationCommandTypes.LoadLeadframeRemote, typeof(LeadframeLoadRemoteEntry) },
            { (int)ENAutomationCommandTypes.UnloadLeadframe, typeof(LeadframeUnloadEntry) },
            { (int)ENAutomationCommandTypes.SetLeadframe, typeof(SetLeadframeEntry) },
            { (int)ENAutomationCommandTypes.UseLeadframe, typeof(UseLeadframeEntry) },
            { (int)ENAutomationCommandTypes.HeatedCleaner, typeof(HeatedCleanerEntry) },
            { (int)ENAutomationCommandTypes.SetDigitalOutput, typeof(SetDigitalIOEntry) },
            { (int)ENAutomationCommandTypes.AskMatrixLocations, typeof(AskMatrixLocationsEntry) }
        };

        private Automation _automation;
        private readonly Stack<AutomationEntryContainer> _selection = new Stack<AutomationEntryContainer>();
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Starts a new, empty automation. Run parameters, speeds and safe Z height stay on the
        /// automation's database row, which the automation model services read when it runs.
        /// </summary>
        public void CreateAutomation(string runAutomationParameters, string lowSpeed, string maxSpeed, double safeZHeight, IAutomationModelServices automationModelServices)
        {
            _automation = new Automation();
            _selection.Clear();
            _selection.Push(_automation);
            _errors.Clear();
        }

        public bool IsPattern(int commandType)
        {
            return commandType == (int)ENAutomationCommandTypes.Pattern || commandType == (int)ENAutomationCommandTypes.DefineMatrix;
        }

        public bool IsFiducialReference(int commandType)
        {
            return commandType == (int)ENAutomationCommandTypes.FiducialReference;
        }

        /// <summary>
        /// A matrix element line holds the pattern number of its matrix as parameter; matrixnr is
        /// null when that is no number.
        /// </summary>
        public bool IsUseMatrix(int commandType, string commandParameters, out int? matrixnr)
        {
            matrixnr = int.TryParse(commandParameters, out int nr) ? nr : (int?)null;
            return commandType == (int)ENAutomationCommandTypes.MatrixElement;
        }

        public bool IsUseFiducial(int commandType)
        {
            return commandType == (int)ENAutomationCommandTypes.UseFiducialReference;
        }

        /// <summary>
        /// Adds the line to the selected container. Parameters in XML are the entry's settings.
        /// A pattern line adds the pattern (once per container) and a reference to it.
        /// </summary>
        public void AddAutomationEntry(int commandType, string commandParameters, int? definitionNr, string name, string description)
        {
            AutomationEntryContainer container = _selection.Peek();
            if (commandType == (int)ENAutomationCommandTypes.Pattern)
            {
                if (!container.PatternEntries.Any(p => p.Name == name))
                {
                    var pattern = new PatternEntry { Name = name, Description = description };
                    pattern.SetParent(container);
                    container.PatternEntries.Add(pattern);
                }
                container.AddAutomationEntry(new PatternReference { Name = name });
                return;
            }
            if (!_s_entryTypes.TryGetValue(commandType, out Type type))
            {
                _errors.Add(String.Format("Command type {0} cannot be converted", commandType));
                return;
            }
            AutomationEntry entry;
            try
            {
                entry = commandParameters != null && commandParameters.TrimStart().StartsWith("<")
                    ? (AutomationEntry)new XmlSerializer(type).Deserialize(new StringReader(commandParameters))
                    : (AutomationEntry)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                _errors.Add(String.Format("{0} '{1}': {2}", type.Name, commandParameters, ex.Message));
                return;
            }
            switch (entry)
            {
                case AutomationContainerWithNameAndDescription named:
                    named.Name = name;
                    named.Description = description;
                    break;
                case UseFiducialEntry useFiducial:
                    useFiducial.Name = name;
                    break;
                case MatrixElementEntry matrixElement:
                    matrixElement.Name = name;
                    break;
                case AutomationEntryWithSampleDefinition withSampleDefinition:
                    withSampleDefinition.DefinitionNr = definitionNr;
                    break;
            }
            container.AddAutomationEntry(entry);
        }

        public void AddFiducial(byte[] fiducialParameters, string name)
        {
            var entry = new SetFiducialEntry { Name = name };
            entry.BaseFiducials.Add(new Fiducial(name, 0) { TheFiducialParameters = fiducialParameters });
            _selection.Peek().AddAutomationEntry(entry);
        }

        /// <summary>
        /// Selects the named pattern of the selected container; false when it is not there or was
        /// already filled by an earlier reference.
        /// </summary>
        public bool SelectPattern(string name)
        {
            PatternEntry pattern = _selection.Peek().GetPattern(name) as PatternEntry;
            if (pattern == null || pattern.AutomationEntries.Count > 0)
            {
                return false;
            }
            _selection.Push(pattern);
            return true;
        }

        public void SelectMatrix(string name)
        {
            SelectContainer(_selection.Peek().GetMatrix(name), "Matrix '" + name + "'");
        }

        /// <summary>
        /// Selects the last use of a fiducial in the selected container.
        /// </summary>
        public void UseFiducial()
        {
            SelectContainer(_selection.Peek().AutomationEntries.OfType<UseFiducialEntry>().LastOrDefault(), "Use of fiducial");
        }

        public void SelectPrevious()
        {
            if (_selection.Count > 1)
            {
                _selection.Pop();
            }
        }

        public byte[] GetAutomation()
        {
            return _automation.GetByteArray();
        }

        public List<string> FinishedAutomationConversion()
        {
            return _errors;
        }

        /// <summary>
        /// A container that is not found is reported, and the selected one stays selected (also
        /// for the next SelectPrevious).
        /// </summary>
        private void SelectContainer(AutomationEntryContainer container, string what)
        {
            if (container == null)
            {
                _errors.Add(what + " not found");
                container = _selection.Peek();
            }
            _selection.Push(container);
        }
    }
}

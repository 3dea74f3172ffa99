/*
 * Serves one database automation at a time. SetAutomation selects the automation by number, keeps
 * its name and tester, and loads its sample definitions; after that, the getters read the
 * automation's settings, speeds, sample definitions and matrix locations from the repository for
 * that number. CheckIfStorerageIsRequired and SaveAutomation compare the serialized automation
 * bytes with those on the repository entity and write them there. The class also holds the
 * wire-detection settings, a container control that SetBaseControl rebuilds, and remote host
 * parameters kept in a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SPCDatabase;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Database
{
    public class AutomationModelServicesForDatabase : IAutomationModelServices
    {
        private ITester _tester;
        /// <summary>
        /// Null until SetAutomation runs. Most readers then return defaults, but
        /// CheckIfStorerageIsRequired needs it to be set.
        /// </summary>
        private int? _automationNr;
        private string _automationName;
        /// <summary>
        /// Loaded by SetAutomation; CountSampleDefinitions counts it and GetSampleDefinition
        /// indexes into it.
        /// </summary>
        private List<MACR_SampleDefinitions> _sampledefinitions;
        private string _halconPath;
        private string _picturePath;

        private IWireDetect _wireDetect;
        /// <summary>
        /// This user control is base for the control in which the tester screen is shown
        /// </summary>
        private IAutomationContainerControl _control;

        private readonly IMachineParameters _machineParameters;
        private readonly IDataRepository _repository;
        /// <summary>
        /// Static, so a value set through any instance is seen by all instances of this class.
        /// </summary>
        private  static RemoteHostParameters _s_remoteHostParameters;

        public AutomationModelServicesForDatabase()
        {
            // The explicit cast throws InvalidCastException if the context supplies another
            // IMachineParameters type; null passes through.
            _machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            _repository = DataRepository.GetInstance();
        }

        public RemoteHostParameters RemoteHostParameters 
        {
            get { return _s_remoteHostParameters; }
            set { _s_remoteHostParameters = value; }
        }

        /// <summary>
        /// Every out value first gets a default: not continuous, zero safe height, null name and
        /// speeds, and the png extension. These are then overridden from the repository automation
        /// when a number is set and found. Without a number the method returns before the picture
        /// extension is read.
        /// </summary>
        public void GetAutomationSettings(ITester tester, out bool continuous, out double safezheight, out string name, out Velocity lowspeed, out Velocity maxspeed, out string measurementpictureextension)
        {
            continuous = false;
            safezheight = 0;
            name = null;
            lowspeed = null;
            maxspeed = null;
            measurementpictureextension = "png";

            if (!_automationNr.HasValue)
            {
                return;
            }
            MACR_Automations automation = _repository.TryGetAutomation(_automationNr.Value);
            if (automation != null)
            {
                continuous = automation.MACR_Continuous;
                safezheight = automation.MACR_SaveZHeight;
                name = automation.MACR_AutomationName;
                _repository.GetAutomationSpeeds(automation, out maxspeed, out lowspeed);
                // With no stored maximum speed, one is built from the tester's X, Y and A limits,
                // with A going into z and p fixed at 7200.0, and the tester then verifies it. A
                // stored maximum speed is used as returned.
                if (maxspeed == null)
                {
                    tester.GetMaxSpeeds(out double maxXspeed, out double maxYspeed, out double maxAspeed);
                    maxspeed = new Velocity
                    {
                        x = maxXspeed,
                        y = maxYspeed,
                        z = maxAspeed,
                        p = 7200.0
                    };
                    maxspeed = tester.GetVerifiedSpeed(maxspeed);
                }
                // A missing low speed becomes a field-by-field copy of the maximum speed; a stored
                // low speed is passed through the tester's verification instead.
                if (lowspeed == null)
                {
                    lowspeed = new Velocity
                    {
                        x = maxspeed.x, 
                        y = maxspeed.y, 
                        z = maxspeed.z, 
                        p = maxspeed.p
                    };
                }
                else
                {
                    lowspeed = tester.GetVerifiedSpeed(lowspeed);
                }
            }

            // Reached whenever a number is set, even if the automation was not found.
            if (_machineParameters != null)
            {
                measurementpictureextension = _machineParameters.GetPictureExtension();
            }
        }

        public string GetAutomationName()
        {
            return _automationName;
        }

        public int? GetAutomationNr()
        {
            return _automationNr;
        }

        /// <summary>
        /// Returns null, not an empty list, when no automation is selected.
        /// </summary>
        public List<string> GetMatrixLocationStringForAutomation()
        {
            if (_automationNr.HasValue)
            {
                return _repository.GetMatrixLocationStringForAutomation(_automationNr.Value);
            }
            return null;
        }

        public ITester GetTester()
        {
            return _tester;
        }

        /// <summary>
        ///  for database analysis and testers needs to define its own testScreen.
        /// </summary>       
        public void SetBaseControl(IUserRightsEvaluator userRightsEvaluator)
        {
            // Before the control is replaced, the old control's view model is disposed if it
            // implements IDisposable, and its DataContext is cleared so the old view drops that
            // reference.
            if (this._control != null)
            {
                UserControl uc = this._control as UserControl;
                if (uc != null)
                {
                    IDisposable vm = uc.DataContext as IDisposable;
                    if (vm != null)
                    {
                        vm.Dispose();
                    }
                    uc.DataContext = null;
                }
                this._control = null;
            }

            this._control = WELRORA.SPCModel.SPCModel.GetTestScreenInAutomationMode(this);
            
        }

        /// <summary>
        /// This user control is base for the control in which the tester screen is shown
        /// </summary>      
        public IAutomationContainerControl GetBaseControl()
        {
            return _control;
        }

        /// <summary>
        /// Only stores the three values; GetWireDetectSettings hands them back unchanged.
        /// </summary>
        public void SetWireDetect(IWireDetect wireDetect, string halconPath, string picturePath)
        {
            this._wireDetect = wireDetect;
            this._halconPath = halconPath;
            this._picturePath = picturePath;
        }

        public void GetWireDetectSettings(out IWireDetect wireDetect, out string halconPath, out string picturePath)
        {
            wireDetect = this._wireDetect;
            halconPath = this._halconPath;
            picturePath = this._picturePath;
        }

        public IMachineParameters GetMachineParameters()
        {
            return _machineParameters;
        }

        /// <summary>
        /// Returns 0 until SetAutomation has loaded the list.
        /// </summary>
        public int CountSampleDefinitions()
        {
            if (_sampledefinitions != null)
            {
               return _sampledefinitions.Count;
            }
            return 0;
        }

        /// <summary>
        /// counter is a zero-based index into the loaded definitions. An out-of-range index or a
        /// null entry leaves every output at its default, so with three definitions, counter 3
        /// gives 0 and nulls. Method, force range and default result code are filled only when the
        /// definition's method number resolves in the repository; formnr is copied either way.
        /// </summary>
        public void GetSampleDefinition(int counter, out int definitionNr, out string definitionName,  out IMethod method, out int? formnr, out long? defaultResultCode, out double? forcerange)
        {
            definitionNr = 0;
            method = null;
            formnr = null;
            definitionName = null;
            defaultResultCode = null;
            forcerange = null;

            if (_sampledefinitions != null && counter > -1 && counter < _sampledefinitions.Count)
            {
                MACR_SampleDefinitions sampledefinition = _sampledefinitions[counter];
                if (sampledefinition != null)
                {
                    definitionNr = sampledefinition.MACR_DefinitionNr;
                    definitionName = sampledefinition.MACR_DefinitionDescription;
                    if (sampledefinition.MACR_MethodNr.HasValue && _repository != null)
                    {
                        METH_Methods methodDetails = _repository.TryGetMethodByNumber(sampledefinition.MACR_MethodNr.Value, true);
                        if (methodDetails != null)
                        {
                            forcerange = methodDetails.METH_SensorMaxForceRange;
                            defaultResultCode = methodDetails.METH_ResultcodeIndex;
                            method = _repository.GetMethodSetting(methodDetails);
                        }
                    }
                    formnr = sampledefinition.MACR_FormNr;
                }
            }
        }

        public bool CheckIfStorerageIsRequired(byte[] automationtostore)
        {
            // Calls _automationNr.Value directly, so calling this before SetAutomation throws
            // InvalidOperationException.
            MACR_Automations storedautomation = _repository.TryGetAutomation(_automationNr.Value);
            // Returns true, meaning storage is needed, when no stored automation or stored bytes
            // exist, when the new bytes are null, or when Utils.ArraysEqual finds the arrays
            // different. Only matching non-null arrays give false.
            if (storedautomation == null || storedautomation.MACR_Automation == null
                || automationtostore == null || !Utils.ArraysEqual(automationtostore, storedautomation.MACR_Automation))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the bytes to the tracked entity and commits with SavePendingChanges. If no
        /// automation exists for the number, nothing is saved and no progress is reported.
        /// </summary>
        public void SaveAutomation(byte[] automationtostore)
        {
            if (!_automationNr.HasValue)
            {
                throw new ArgumentException("For database storage the automation number must be set!");
            }
            MACR_Automations automation = _repository.TryGetAutomation(_automationNr.Value);
            if (automation != null)
            {
                Utils.ReportProgress("Start saving");
                
                automation.MACR_Automation = automationtostore;

                _repository.SavePendingChanges();

                Utils.ReportProgress("Done saving");
            }
        }

        public void SetAutomation(string name, int? automationNr, ITester tester)
        {
            // A null number is rejected before any field changes, so a failed call keeps the
            // previous selection.
            if (!automationNr.HasValue)
            {
                throw new ArgumentException("For database storage the automation number must be set!");
            }
            _automationNr = automationNr.GetValueOrDefault();
            _automationName = name;
            _tester = tester;
            // The sample definitions are reloaded here, replacing those of any previously selected
            // automation.
            _sampledefinitions = _repository.GetSampleDefinitionsForAutomation(automationNr.Value);
        }
    }
}

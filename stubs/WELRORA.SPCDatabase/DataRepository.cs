// Stands in for the data layer's repository on SQL Server: the tables are lists in memory, kept in the database file (see DataRepository.Database.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The one repository of the program. Automations and methods added to a table are numbered
    /// by SavePendingChanges, as the database numbers new rows when changes are saved; the
    /// Insert/Add/Copy members number the rows they make at once, as their callers use the
    /// number right away. Each member that changes the tables writes them to the database file.
    /// </summary>
    public partial class DataRepository : IDataRepository
    {
        private static readonly DataRepository _s_instance = new DataRepository();

        /// <summary>
        /// The repository; its database is read at the first call.
        /// </summary>
        public static DataRepository GetInstance()
        {
            if (_s_instance._databaseFile == null)
            {
                _s_instance.Open();
            }
            return _s_instance;
        }

        #region tables
        public List<MACR_Automations> MACR_Automations { get; } = new List<MACR_Automations>();
        public List<MACR_SampleDefinitions> MACR_SampleDefinitions { get; } = new List<MACR_SampleDefinitions>();
        public List<MACR_AutomationEntries> MACR_AutomationEntries { get; } = new List<MACR_AutomationEntries>();
        public List<MACR_PatternEntries> MACR_PatternEntries { get; } = new List<MACR_PatternEntries>();
        public List<MACR_FiducialEntries> MACR_FiducialEntries { get; } = new List<MACR_FiducialEntries>();
        public List<MACR_Patterns> MACR_Patterns { get; } = new List<MACR_Patterns>();
        public List<MACR_Fiducial> MACR_Fiducial { get; } = new List<MACR_Fiducial>();
        public List<MACR_ExcludedTesters> MACR_ExcludedTesters { get; } = new List<MACR_ExcludedTesters>();
        public List<METH_Methods> METH_Methods { get; } = new List<METH_Methods>();
        public List<METH_ExcludedTesters> METH_ExcludedTesters { get; } = new List<METH_ExcludedTesters>();
        public List<FORM_ExcludedTesters> FORM_ExcludedTesters { get; } = new List<FORM_ExcludedTesters>();
        public List<RCGR_ResultcodeGroups> RCGR_ResultcodeGroups { get; } = new List<RCGR_ResultcodeGroups>();
        public List<RCOD_Resultcodes> RCOD_Resultcodes { get; } = new List<RCOD_Resultcodes>();
        public List<SAMP_Samples> SAMP_Samples { get; } = new List<SAMP_Samples>();
        public List<MEAS_Measurements> MEAS_Measurements { get; } = new List<MEAS_Measurements>();
        public List<MRES_MeasurementResults> MRES_MeasurementResults { get; } = new List<MRES_MeasurementResults>();
        public List<FORM_Forms> FORM_Forms { get; } = new List<FORM_Forms>();
        public List<FIELD_Fields> FIELD_Fields { get; } = new List<FIELD_Fields>();
        public List<UGRP_UserGroups> UGRP_UserGroups { get; } = new List<UGRP_UserGroups>();
        public List<USER_Users> USER_Users { get; } = new List<USER_Users>();
        public List<TSET_TesterSettings> TSET_TesterSettings { get; } = new List<TSET_TesterSettings>();
        public List<SSET_SensorSetting> SSET_SensorSetting { get; } = new List<SSET_SensorSetting>();
        public List<SHIS_SensorSettingHistory> SHIS_SensorSettingHistory { get; } = new List<SHIS_SensorSettingHistory>();

        /// <summary>
        /// The lengths of the text columns, as the database defines them ("table.column").
        /// </summary>
        private static readonly Dictionary<string, int> _s_maxLengths = new Dictionary<string, int>
        {
            { "FIELD_Fields.FIELD_InputMask", 50 },
            { "FIELD_Fields.FIELD_FieldName", 50 },
            { "FORM_Forms.FORM_FormName", 50 },
            { "RCGR_ResultcodeGroups.RCGR_ResultcodeGroupDescription", 50 },
            { "RCOD_Resultcodes.RCOD_ResultcodeDescription", 50 },
            { "METH_Methods.METH_MethodName", 50 },
            { "MACR_SampleDefinitions.MACR_DefinitionDescription", 50 },
            { "USER_Users.USER_UserName", 50 },
            { "UGRP_UserGroups.UGRP_UserGroupName", 50 },
        };
        #endregion

        #region automations
        public MACR_Automations TryGetAutomation(int automationNr)
        {
            return MACR_Automations.FirstOrDefault(a => a.MACR_AutomationNr == automationNr);
        }

        /// <summary>
        /// A speed that is not stored comes back as null.
        /// </summary>
        public void GetAutomationSpeeds(MACR_Automations automation, out Velocity maxspeed, out Velocity lowspeed)
        {
            maxspeed = FromXml<Velocity>(automation.MACR_MaxSpeed);
            lowspeed = FromXml<Velocity>(automation.MACR_LowSpeed);
        }

        /// <summary>
        /// The names of the automation's matrices, in pattern order.
        /// </summary>
        public List<string> GetMatrixLocationStringForAutomation(int automationNr)
        {
            return MACR_Patterns.Where(p => p.MACR_AutomationNr == automationNr && p.MACR_PatternType == (int)AutomationPatternTypes.Matrix)
                .OrderBy(p => p.MACR_PatternNr).Select(p => p.MACR_PatternName).ToList();
        }

        public List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr)
        {
            return MACR_SampleDefinitions.Where(d => d.MACR_AutomationNr == automationNr).OrderBy(d => d.MACR_DefinitionNr).ToList();
        }

        public List<MACR_AutomationEntries> AutomationProgramEntries(int automationNr)
        {
            return MACR_AutomationEntries.Where(e => e.MACR_AutomationNr == automationNr).OrderBy(e => e.MACR_EntryNr).ToList();
        }

        public List<MACR_PatternEntries> AutomationPatternEntries(int automationNr, int patternNr)
        {
            return MACR_PatternEntries.Where(e => e.MACR_AutomationNr == automationNr && e.MACR_PatternNr == patternNr).OrderBy(e => e.MACR_EntryNr).ToList();
        }

        public List<MACR_FiducialEntries> AutomationFiducialEntries(int automationNr, int fiducialNr)
        {
            return MACR_FiducialEntries.Where(e => e.MACR_AutomationNr == automationNr && e.MACR_FiducialNr == fiducialNr).OrderBy(e => e.MACR_EntryNr).ToList();
        }

        public MACR_Patterns TryGetAutomationPattern(int automationNr, int patternNr)
        {
            return MACR_Patterns.FirstOrDefault(p => p.MACR_AutomationNr == automationNr && p.MACR_PatternNr == patternNr);
        }

        public MACR_Fiducial TryGetAutomationFiducial(int automationNr, int fiducialNr)
        {
            return MACR_Fiducial.FirstOrDefault(f => f.MACR_AutomationNr == automationNr && f.MACR_FiducialNr == fiducialNr);
        }

        public bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr)
        {
            return MACR_ExcludedTesters.Any(x => x.MACR_AutomationNr == automationNr && x.MACR_TesterSettingNr == testerSettingNr);
        }

        public BarcodeStringParser GetBarcodeStringParser(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return (BarcodeStringParser)new XmlSerializer(typeof(BarcodeStringParser)).Deserialize(stream);
            }
        }

        public byte[] SetBarcodeStringParser(BarcodeStringParser parser)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(BarcodeStringParser)).Serialize(stream, parser);
                return stream.ToArray();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// A deleted method is found only with includeDeleted.
        /// </summary>
        public METH_Methods TryGetMethodByNumber(int methodNr, bool includeDeleted = false)
        {
            return METH_Methods.FirstOrDefault(m => m.METH_MethodNr == methodNr && (includeDeleted || !m.METH_Deleted));
        }

        /// <summary>
        /// The method object stored in the row; null when the row stores none.
        /// </summary>
        public IMethod GetMethodSetting(METH_Methods method)
        {
            if (method == null || string.IsNullOrEmpty(method.METH_MethodSetting))
            {
                return null;
            }
            Type type = Type.GetType(method.METH_MethodTypeClass, true);
            using (var reader = new StringReader(method.METH_MethodSetting))
            {
                return (IMethod)new XmlSerializer(type).Deserialize(reader);
            }
        }

        public bool IsMethodTesterExcluded(int methodNr, int testerSettingNr)
        {
            return METH_ExcludedTesters.Any(x => x.METH_MethodNr == methodNr && x.METH_TesterSettingNr == testerSettingNr);
        }

        /// <summary>
        /// Writes the method object's settings and name into its row.
        /// </summary>
        internal void StoreMethodSetting(METH_Methods row, IMethod method)
        {
            row.METH_MethodName = method.Name;
            row.METH_MethodTypeClass = method.GetType().AssemblyQualifiedName;
            row.METH_MethodSetting = ToXml(method, method.GetType());
        }

        /// <summary>
        /// The methods that are not deleted, by number; the methods made for automations only with
        /// includeAutomationMethods.
        /// </summary>
        public List<METH_Methods> GetAllMethods(bool includeAutomationMethods)
        {
            return METH_Methods.Where(m => !m.METH_Deleted && (includeAutomationMethods || !m.METH_AutomationMethods)).OrderBy(m => m.METH_MethodNr).ToList();
        }

        public ISPCMethods GetSPCMethodByNumber(int methodNr)
        {
            return TryGetMethodByNumber(methodNr);
        }

        /// <summary>
        /// Stores a method object as a new method row, numbered at once.
        /// </summary>
        public ISPCMethods InsertMethod(IMethod method)
        {
            if (method == null)
            {
                return null;
            }
            var row = new METH_Methods
            {
                METH_MethodNr = NextNumber(METH_Methods.Select(m => m.METH_MethodNr)),
            };
            StoreMethodSetting(row, method);
            METH_Methods.Add(row);
            Store();
            return row;
        }

        /// <summary>
        /// A new method row (numbered at once) with the settings of the given method; automationMethod
        /// marks the copy as one that belongs to an automation.
        /// </summary>
        public ISPCMethods CopyMethod(ISPCMethods spcmethod, bool automationMethod)
        {
            METH_Methods source = spcmethod == null ? null : TryGetMethodByNumber(spcmethod.MethodNr, true);
            if (source == null)
            {
                return null;
            }
            var copy = new METH_Methods
            {
                METH_MethodNr = NextNumber(METH_Methods.Select(m => m.METH_MethodNr)),
                METH_MethodName = source.METH_MethodName,
                METH_MethodTypeClass = source.METH_MethodTypeClass,
                METH_MethodSetting = source.METH_MethodSetting,
                METH_SensorMaxForceRange = source.METH_SensorMaxForceRange,
                METH_ResultcodeIndex = source.METH_ResultcodeIndex,
                METH_AutomationMethods = automationMethod
            };
            METH_Methods.Add(copy);
            Store();
            return copy;
        }

        /// <summary>
        /// The number of the first (lowest numbered) method, not deleted, whose settings accept the
        /// sensor assembly; automation methods only with includeAutomationMethods. Null when none does.
        /// </summary>
        public int? GetFirstValidMethodforAssembly(ISensorAssembly sensorAssembly, bool includeAutomationMethods)
        {
            foreach (METH_Methods method in GetAllMethods(includeAutomationMethods))
            {
                IMethod setting = GetMethodSetting(method);
                if (setting != null && setting.IsSensorAssemblySuitable(sensorAssembly))
                {
                    return method.METH_MethodNr;
                }
            }
            return null;
        }

        /// <summary>
        /// The method object as text: its class on the first line, its XML after it.
        /// </summary>
        public string MethodSettingtoString(IMethod method)
        {
            return method.GetType().AssemblyQualifiedName + Environment.NewLine + ToXml(method, method.GetType());
        }

        /// <summary>
        /// The method object back from the text MethodSettingtoString made.
        /// </summary>
        public IMethod GetMethodSettingFromString(string methodSetting)
        {
            if (string.IsNullOrEmpty(methodSetting))
            {
                return null;
            }
            int lineEnd = methodSetting.IndexOf(Environment.NewLine, StringComparison.Ordinal);
            Type type = Type.GetType(methodSetting.Substring(0, lineEnd), true);
            using (var reader = new StringReader(methodSetting.Substring(lineEnd + Environment.NewLine.Length)))
            {
                return (IMethod)new XmlSerializer(type).Deserialize(reader);
            }
        }
        #endregion

        #region result codes
        public List<RCGR_ResultcodeGroups> GetAllResultcodeGroups()
        {
            return RCGR_ResultcodeGroups.OrderBy(g => g.RCGR_ResultcodeGroupNr).ToList();
        }

        public List<RCOD_Resultcodes> GetAllResultcodes()
        {
            return RCOD_Resultcodes.OrderBy(c => c.RCOD_ResultcodeGroupNr).ThenBy(c => c.RCOD_ResultcodeNr).ToList();
        }

        /// <summary>
        /// A new group, numbered at once.
        /// </summary>
        public RCGR_ResultcodeGroups InsertResultcodeGroup(string description)
        {
            var group = new RCGR_ResultcodeGroups
            {
                RCGR_ResultcodeGroupNr = NextNumber(RCGR_ResultcodeGroups.Select(g => g.RCGR_ResultcodeGroupNr)),
                RCGR_ResultcodeGroupDescription = description
            };
            RCGR_ResultcodeGroups.Add(group);
            Store();
            return group;
        }

        /// <summary>
        /// A new group with the description of the given one; its codes are copied by CopyResultcodesFromTo.
        /// </summary>
        public RCGR_ResultcodeGroups CopyResultcodeGroup(RCGR_ResultcodeGroups group)
        {
            return InsertResultcodeGroup(group.RCGR_ResultcodeGroupDescription);
        }

        /// <summary>
        /// Deletes the group with all its result codes.
        /// </summary>
        public void DeleteResultcodeGroup(RCGR_ResultcodeGroups group)
        {
            RCOD_Resultcodes.RemoveAll(c => c.RCOD_ResultcodeGroupNr == group.RCGR_ResultcodeGroupNr);
            RCGR_ResultcodeGroups.Remove(group);
            Store();
        }

        /// <summary>
        /// Copies every code of one group into another, keeping their numbers; each copy gets its own index.
        /// </summary>
        public void CopyResultcodesFromTo(int fromGroupNr, int toGroupNr)
        {
            foreach (RCOD_Resultcodes code in RCOD_Resultcodes.Where(c => c.RCOD_ResultcodeGroupNr == fromGroupNr).ToList())
            {
                RCOD_Resultcodes.Add(new RCOD_Resultcodes
                {
                    RCOD_ResultcodeIndex = NextIndex(),
                    RCOD_ResultcodeGroupNr = toGroupNr,
                    RCOD_ResultcodeNr = code.RCOD_ResultcodeNr,
                    RCOD_ResultcodeDescription = code.RCOD_ResultcodeDescription,
                    RCOD_ResultcodeAction = code.RCOD_ResultcodeAction,
                    RCOD_ResultcodePercentage = code.RCOD_ResultcodePercentage,
                    RCOD_Autograde = code.RCOD_Autograde,
                    RCOD_AutogradeScript = code.RCOD_AutogradeScript == null ? null : (byte[])code.RCOD_AutogradeScript.Clone(),
                    RCOD_StagePosition = code.RCOD_StagePosition,
                    RCOD_CameraParameters = code.RCOD_CameraParameters == null ? null : (byte[])code.RCOD_CameraParameters.Clone()
                });
            }
            Store();
        }

        /// <summary>
        /// A new code in the group with the next free number; null when the group has no number left.
        /// </summary>
        public RCOD_Resultcodes InsertResultcode(int groupNr)
        {
            int number = NextNumber(RCOD_Resultcodes.Where(c => c.RCOD_ResultcodeGroupNr == groupNr).Select(c => (int)c.RCOD_ResultcodeNr));
            if (number > byte.MaxValue)
            {
                return null;
            }
            var code = new RCOD_Resultcodes
            {
                RCOD_ResultcodeIndex = NextIndex(),
                RCOD_ResultcodeGroupNr = groupNr,
                RCOD_ResultcodeNr = (byte)number,
                RCOD_ResultcodeDescription = string.Empty
            };
            RCOD_Resultcodes.Add(code);
            Store();
            return code;
        }

        public void DeleteResultcode(RCOD_Resultcodes code)
        {
            RCOD_Resultcodes.Remove(code);
            Store();
        }

        /// <summary>
        /// The position of the code with number keyNr among the group's codes in number order; -1
        /// when the group has no such code.
        /// </summary>
        public int GetIndexforGroupNrandKeyNr(int groupNr, byte keyNr)
        {
            return RCOD_Resultcodes.Where(c => c.RCOD_ResultcodeGroupNr == groupNr).OrderBy(c => c.RCOD_ResultcodeNr)
                .Select(c => c.RCOD_ResultcodeNr).ToList().IndexOf(keyNr);
        }

        public RCOD_Resultcodes GetResultcodeByIndex(long index)
        {
            return RCOD_Resultcodes.FirstOrDefault(c => c.RCOD_ResultcodeIndex == index);
        }
        #endregion

        #region samples and measurements
        public SAMP_Samples TryGetSampleFromNr(int sampleNr)
        {
            return SAMP_Samples.FirstOrDefault(s => s.SAMP_SampNr == sampleNr);
        }

        /// <summary>
        /// Closes the sample; an open sample gets the current date and time as its end.
        /// </summary>
        public void CloseSample(SAMP_Samples sample)
        {
            if (!sample.SAMP_Closed)
            {
                DateTime now = DateTime.Now;
                sample.SAMP_EndDate = int.Parse(now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                sample.SAMP_EndTime = int.Parse(now.ToString("HHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                sample.SAMP_Closed = true;
            }
            Store();
        }

        /// <summary>
        /// The stored start and end dates and times of a sample; false (all null) when there is no such sample.
        /// </summary>
        public bool TryGetDatesandTimesfromSampleNr(int sampleNr, out int? startDate, out int? startTime, out int? endDate, out int? endTime)
        {
            SAMP_Samples sample = TryGetSampleFromNr(sampleNr);
            startDate = sample?.SAMP_StartDate;
            startTime = sample?.SAMP_StartTime;
            endDate = sample?.SAMP_EndDate;
            endTime = sample?.SAMP_EndTime;
            return sample != null;
        }

        /// <summary>
        /// A new open sample, numbered at once, started now; its method is the stored method whose
        /// settings are those of the given method (none when no such method is stored).
        /// </summary>
        public SAMP_Samples InsertSample(IMethod method)
        {
            string setting = method == null ? null : ToXml(method, method.GetType());
            DateTime now = DateTime.Now;
            var sample = new SAMP_Samples
            {
                SAMP_SampNr = NextNumber(SAMP_Samples.Select(s => s.SAMP_SampNr)),
                SAMP_MethodNr = setting == null ? null : METH_Methods.FirstOrDefault(m => m.METH_MethodSetting == setting)?.METH_MethodNr,
                SAMP_StartDate = int.Parse(now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                SAMP_StartTime = int.Parse(now.ToString("HHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
            };
            SAMP_Samples.Add(sample);
            Store();
            return sample;
        }

        /// <summary>
        /// Adds a measurement to the sample: its row, numbered at once after the sample's last one; a
        /// result row per single value, with the correlation factor and the limits it is checked
        /// against (none without limits); and its details in the measurement file (MeasurementFileName)
        /// in the results folder, written by XmlUtils.XmlWriteWithTypeInfoFile.
        /// </summary>
        public MEAS_Measurements AddMeasurement(string resultsDir, int sampleNr, IMeasurement measurement, double correlationFactor, SPCWarnings limits)
        {
            var row = new MEAS_Measurements
            {
                MEAS_SampleNr = sampleNr,
                MEAS_MeasurementNr = NextNumber(MEAS_Measurements.Where(m => m.MEAS_SampleNr == sampleNr).Select(m => m.MEAS_MeasurementNr)),
                MEAS_ResultcodeIndex = measurement.ResultcodeIndex == 0 ? (long?)null : measurement.ResultcodeIndex,
                MEAS_Remark = measurement.Remark
            };
            Directory.CreateDirectory(resultsDir);
            XmlUtils.XmlWriteWithTypeInfoFile(Path.Combine(resultsDir, MeasurementFileName(sampleNr, row.MEAS_MeasurementNr)), "Measurement", (IXmlSerializable)measurement);
            foreach (TestResultSingleDouble result in measurement.TestResults.OfType<TestResultSingleDouble>())
            {
                double lower = 0, upper = 0;
                bool hasLower = limits != null && limits.LowerLimits.TryGetValue(result.TestResultType, out lower);
                bool hasUpper = limits != null && limits.UpperLimits.TryGetValue(result.TestResultType, out upper);
                MRES_MeasurementResults.Add(new MRES_MeasurementResults
                {
                    MRES_SampleNr = sampleNr,
                    MRES_MeasurementNr = row.MEAS_MeasurementNr,
                    MRES_TestResultType = (byte)result.TestResultType,
                    MRES_Result = result.Value,
                    MRES_Correlation = correlationFactor,
                    MRES_LFL = hasLower ? lower : (double?)null,
                    MRES_UFL = hasUpper ? upper : (double?)null
                });
            }
            MEAS_Measurements.Add(row);
            Store();
            return row;
        }

        public List<MEAS_Measurements> GetMeasurementsForSampleNr(int sampleNr)
        {
            return MEAS_Measurements.Where(m => m.MEAS_SampleNr == sampleNr).OrderBy(m => m.MEAS_MeasurementNr).ToList();
        }

        /// <summary>
        /// The name of the file, in the results folder, that holds the details of a measurement.
        /// </summary>
        private static string MeasurementFileName(int sampleNr, int measurementNr)
        {
            return BaseMeasurement.MeasurementName(sampleNr, measurementNr) + ".xml";
        }

        /// <summary>
        /// The details of a measurement from its file in the results folder; a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public IMeasurement MeasurementReadDetails(string resultsDir, MEAS_Measurements measurement)
        {
            return MeasurementReadDetailsFromFilePath(Path.Combine(resultsDir, MeasurementFileName(measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr)), true);
        }

        /// <summary>
        /// A measurement from a file written by XmlUtils.XmlWriteWithTypeInfoFile: the measurement
        /// class is in the "type" attribute of the root element, which the class reads itself
        /// (IXmlSerializable). A missing file throws FileNotFoundException with throwWhenMissing,
        /// else gives null.
        /// </summary>
        public IMeasurement MeasurementReadDetailsFromFilePath(string filePath, bool throwWhenMissing)
        {
            if (!File.Exists(filePath))
            {
                if (throwWhenMissing)
                {
                    throw new FileNotFoundException("Measurement file not found", filePath);
                }
                return null;
            }
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                reader.MoveToContent();
                Type type = Type.GetType(reader.GetAttribute("type"), true);
                var measurement = (IXmlSerializable)Activator.CreateInstance(type);
                measurement.ReadXml(reader);
                return (IMeasurement)measurement;
            }
        }

        public MRES_MeasurementResults GetMeasurementResult(int sampleNr, int measurementNr, byte testResultType)
        {
            return MRES_MeasurementResults.FirstOrDefault(r => r.MRES_SampleNr == sampleNr && r.MRES_MeasurementNr == measurementNr && r.MRES_TestResultType == testResultType);
        }
        #endregion

        #region users
        public List<UGRP_UserGroups> GetAllUserGroups()
        {
            return UGRP_UserGroups.OrderBy(g => g.UGRP_UserGroupNr).ToList();
        }

        /// <summary>
        /// The stored authorisations of the group; null when the group has none yet.
        /// </summary>
        public UserInterfaceAuthorisations GetUserGroupAuthorisations(UGRP_UserGroups group)
        {
            return FromXml<UserInterfaceAuthorisations>(group.UGRP_Authorisations);
        }

        /// <summary>
        /// Stores the authorisations in the group.
        /// </summary>
        public UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups group, UserInterfaceAuthorisations authorisations)
        {
            group.UGRP_Authorisations = authorisations == null ? null : ToXml(authorisations, typeof(UserInterfaceAuthorisations));
            Store();
            return group;
        }

        /// <summary>
        /// Copies the settings into the user's row (the password encrypted, null for none); a user
        /// not yet stored is added with the next number.
        /// </summary>
        public void UserCopyFromSetting(USER_Users user, User setting)
        {
            user.USER_UserName = setting.Name;
            user.USER_Password = setting.Password == null ? null : UtilsPasswordEncryption.EncryptString(setting.Password.ByteArrayToString());
            user.USER_Culture = setting.Culture?.Name;
            user.USER_UICulture = setting.UICulture?.Name;
            user.USER_UnitSettings = setting.UserUnitSettings == null ? null : ToXml(setting.UserUnitSettings, typeof(UnitSettings));
            if (!USER_Users.Contains(user))
            {
                user.USER_UserNr = NextNumber(USER_Users.Select(u => u.USER_UserNr));
                USER_Users.Add(user);
            }
            Store();
        }

        /// <summary>
        /// The user's settings as the program uses them: name, cultures (the current ones when none
        /// is stored), units and the operator level of the user's group. The password stays in the
        /// row (encrypted); the maker's own user "welrora" is marked as such and has the highest
        /// level, as it belongs to no group.
        /// </summary>
        public User GetUserSetting(USER_Users user)
        {
            UGRP_UserGroups group = UGRP_UserGroups.FirstOrDefault(g => g.UGRP_UserGroupNr == user.USER_UserGroupNr);
            UserInterfaceAuthorisations authorisations = group == null ? null : GetUserGroupAuthorisations(group);
            bool isWelroraUser = string.Equals(user.USER_UserName, "welrora", StringComparison.OrdinalIgnoreCase);
            return new User
            {
                Name = user.USER_UserName,
                IsWELRORAUser = isWelroraUser,
                Culture = string.IsNullOrEmpty(user.USER_Culture) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(user.USER_Culture),
                UICulture = string.IsNullOrEmpty(user.USER_UICulture) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(user.USER_UICulture),
                UserUnitSettings = FromXml<UnitSettings>(user.USER_UnitSettings) ?? new UnitSettings(),
                OperatorLevel = isWelroraUser ? User.OperatorLevels.Engineer
                    : authorisations == null ? User.OperatorLevels.Operator : authorisations.OperatorLevel
            };
        }

        /// <summary>
        /// The user with this name, compared without regard to case; null when there is none.
        /// </summary>
        public USER_Users TryGetUserFromUserName(string userName)
        {
            return USER_Users.FirstOrDefault(u => string.Equals(u.USER_UserName, userName, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region forms, fields and testers
        /// <summary>
        /// The names of all SPC fields, each once, in alphabetical order.
        /// </summary>
        public List<string> GetAllSPCFields()
        {
            return FIELD_Fields.Select(f => f.FIELD_FieldName).Where(n => !string.IsNullOrEmpty(n)).Distinct().OrderBy(n => n).ToList();
        }

        /// <summary>
        /// The length of a text column of a table; 0 when the column has no fixed length.
        /// </summary>
        public int GetMaxLength(Type entityType, string columnName)
        {
            int length;
            return _s_maxLengths.TryGetValue(entityType.Name + "." + columnName, out length) ? length : 0;
        }

        public TSET_TesterSettings TryGetTesterSettingFromSerialNr(string serialNr)
        {
            return TSET_TesterSettings.FirstOrDefault(t => t.TSET_SerialNr == serialNr);
        }

        public int? TryGetTesterSettingNrFromSerialNr(string serialNr)
        {
            return TryGetTesterSettingFromSerialNr(serialNr)?.TSET_TesterSettingNr;
        }
        #endregion

        #region sensor settings
        /// <summary>
        /// The latest setting stored for the assembly (by its name); null when there is none.
        /// </summary>
        public SSET_SensorSetting GetSensorSetting(ISensorAssembly sensorAssembly)
        {
            return SSET_SensorSetting.Where(s => s.SSET_SensorAssemblyName == sensorAssembly.Name)
                .OrderByDescending(s => s.SSET_SensorSettingNr).FirstOrDefault();
        }

        /// <summary>
        /// A new setting, numbered at once, for the assembly and its sensor's serial number.
        /// </summary>
        public SSET_SensorSetting AddSensorSetting(ISensorAssembly sensorAssembly, CalibrationMeasurements calibrationMeasurements)
        {
            var setting = new SSET_SensorSetting
            {
                SSET_SensorSettingNr = NextNumber(SSET_SensorSetting.Select(s => s.SSET_SensorSettingNr)),
                SSET_SensorAssemblyName = sensorAssembly.Name,
                SSET_SensorSerialNr = sensorAssembly.GetSensorSerialNumber() ?? string.Empty,
                SSET_DateTime = DateTimeOffset.Now,
                SSET_SensorAssembly = sensorAssembly,
                SSET_CalibrationMeasurements = calibrationMeasurements
            };
            SSET_SensorSetting.Add(setting);
            Store();
            return setting;
        }

        /// <summary>
        /// Stores the measurements (and the assembly) in the setting and writes the new state to the
        /// calibration history of the sensor.
        /// </summary>
        public SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting, ISensorAssembly sensorAssembly, CalibrationMeasurements calibrationMeasurements)
        {
            setting.SSET_SensorAssembly = sensorAssembly;
            setting.SSET_CalibrationMeasurements = calibrationMeasurements;
            setting.SSET_DateTime = DateTimeOffset.Now;
            SHIS_SensorSettingHistory.Add(new SHIS_SensorSettingHistory
            {
                SHIS_HistoryNr = NextNumber(SHIS_SensorSettingHistory.Select(h => h.SHIS_HistoryNr)),
                SHIS_SensorSettingNr = setting.SSET_SensorSettingNr,
                SHIS_SensorSerialNr = setting.SSET_SensorSerialNr,
                SHIS_DateTime = setting.SSET_DateTime,
                SHIS_MethodNr = setting.SSET_MethodNr,
                SHIS_CalibrationChange = setting.SSET_CalibrationChange,
                SHIS_CalibrationMeasurements = calibrationMeasurements == null ? null : FromXml<CalibrationMeasurements>(ToXml(calibrationMeasurements, typeof(CalibrationMeasurements)))
            });
            Store();
            return setting;
        }

        public CalibrationMeasurements GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting)
        {
            return setting.SSET_CalibrationMeasurements;
        }

        public ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting setting)
        {
            return setting.SSET_SensorAssembly;
        }

        /// <summary>
        /// The history of the assembly's sensor (by serial number), oldest first.
        /// </summary>
        public List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly)
        {
            string serialNr = sensorAssembly.GetSensorSerialNumber();
            return SHIS_SensorSettingHistory.Where(h => h.SHIS_SensorSerialNr == serialNr).OrderBy(h => h.SHIS_HistoryNr).ToList();
        }
        #endregion

        /// <summary>
        /// Removes a row from the table that holds it.
        /// </summary>
        public void DeleteObject(object entity)
        {
            foreach (System.Collections.IList table in new System.Collections.IList[] { METH_Methods, MACR_Automations, MACR_SampleDefinitions, RCGR_ResultcodeGroups, RCOD_Resultcodes, SAMP_Samples, MEAS_Measurements, MRES_MeasurementResults, FORM_Forms, FIELD_Fields, UGRP_UserGroups, USER_Users, SSET_SensorSetting })
            {
                if (table.Contains(entity))
                {
                    table.Remove(entity);
                    Store();
                    return;
                }
            }
        }

        /// <summary>
        /// Numbers the new automations and methods (number 0) after the highest one in use and writes
        /// the changes (also those made to rows) to the database file.
        /// </summary>
        public void SavePendingChanges()
        {
            foreach (MACR_Automations automation in MACR_Automations.Where(a => a.MACR_AutomationNr == 0).ToList())
            {
                automation.MACR_AutomationNr = MACR_Automations.Max(a => a.MACR_AutomationNr) + 1;
            }
            foreach (METH_Methods method in METH_Methods.Where(m => m.METH_MethodNr == 0).ToList())
            {
                method.METH_MethodNr = METH_Methods.Max(m => m.METH_MethodNr) + 1;
            }
            Store();
        }

        private static int NextNumber(IEnumerable<int> numbers)
        {
            return numbers.DefaultIfEmpty(0).Max() + 1;
        }

        private long NextIndex()
        {
            return RCOD_Resultcodes.Select(c => c.RCOD_ResultcodeIndex).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// The XML of the value; null for null.
        /// </summary>
        internal static string ToXml(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(type).Serialize(writer, value);
                return writer.ToString();
            }
        }

        internal static T FromXml<T>(string xml) where T : class
        {
            return (T)FromXml(xml, typeof(T));
        }

        /// <summary>
        /// The value of the type from its XML; null for none.
        /// </summary>
        internal static object FromXml(string xml, Type type)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}

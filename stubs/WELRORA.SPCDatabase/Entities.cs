// Stands in for the entity classes of the SQL Server database (SPCDatabaseEntities, EF6 database-first): plain rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Calibration;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// An automation. MACR_Automation holds the automation model as bytes; it is null for an
    /// automation still stored as legacy entries (MACR_AutomationEntries and its patterns).
    /// Speeds are stored as Velocity XML.
    /// </summary>
    public class MACR_Automations
    {
        public int MACR_AutomationNr { get; set; }
        public string MACR_AutomationName { get; set; }
        public string MACR_BarCode { get; set; }
        public bool MACR_Continuous { get; set; }
        public double MACR_SaveZHeight { get; set; }
        public string MACR_LowSpeed { get; set; }
        public string MACR_MaxSpeed { get; set; }
        public string MACR_RunAutomationParameters { get; set; }
        public byte[] MACR_Automation { get; set; }

        /// <summary>
        /// The automation's sample definitions, by number (read from the repository, as the
        /// database's navigation property loads them).
        /// </summary>
        [XmlIgnore]
        public ICollection<MACR_SampleDefinitions> MACR_SampleDefinitions
        {
            get { return DataRepository.GetInstance().GetSampleDefinitionsForAutomation(MACR_AutomationNr); }
        }
    }

    public class MACR_SampleDefinitions
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_DefinitionNr { get; set; }
        public string MACR_DefinitionDescription { get; set; }
        public int? MACR_MethodNr { get; set; }
        public int? MACR_FormNr { get; set; }
    }

    /// <summary>
    /// A legacy program line of an automation; MACR_EntryNr gives the order.
    /// </summary>
    public class MACR_AutomationEntries
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_EntryNr { get; set; }
        public int MACR_CommandType { get; set; }
        public string MACR_CommandParameters { get; set; }
        public int? MACR_DefinitionNr { get; set; }
        public int? MACR_ToPatternNr { get; set; }
        public int? MACR_ToFiducialNr { get; set; }
    }

    /// <summary>
    /// A legacy line inside a pattern (or matrix) of an automation.
    /// </summary>
    public class MACR_PatternEntries
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_PatternNr { get; set; }
        public int MACR_EntryNr { get; set; }
        public int MACR_CommandType { get; set; }
        public string MACR_CommandParameters { get; set; }
        public int? MACR_DefinitionNr { get; set; }
        public int? MACR_ToPatternNr { get; set; }
        public int? MACR_ToFiducialNr { get; set; }
    }

    /// <summary>
    /// A legacy line inside a fiducial of an automation.
    /// </summary>
    public class MACR_FiducialEntries
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_FiducialNr { get; set; }
        public int MACR_EntryNr { get; set; }
        public int MACR_CommandType { get; set; }
        public string MACR_CommandParameters { get; set; }
        public int? MACR_DefinitionNr { get; set; }
        public int? MACR_ToPatternNr { get; set; }
        public int? MACR_ToFiducialNr { get; set; }
    }

    /// <summary>
    /// A pattern or matrix of an automation; MACR_PatternType is an AutomationPatternTypes value.
    /// </summary>
    public class MACR_Patterns
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_PatternNr { get; set; }
        public int MACR_PatternType { get; set; }
        public string MACR_PatternName { get; set; }
        public string MACR_PatternDescription { get; set; }
    }

    public class MACR_Fiducial
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_FiducialNr { get; set; }
        public string MACR_FiducialName { get; set; }
        public byte[] MACR_FiducialParameters { get; set; }
    }

    /// <summary>
    /// A tester setting on which the automation is not offered.
    /// </summary>
    public class MACR_ExcludedTesters
    {
        public int MACR_AutomationNr { get; set; }
        public int MACR_TesterSettingNr { get; set; }
    }

    /// <summary>
    /// A test method. METH_MethodSetting is the XML of the method object, whose class is
    /// METH_MethodTypeClass (assembly-qualified). A deleted method stays for the samples that used it.
    /// </summary>
    public class METH_Methods : ISPCMethods
    {
        public int METH_MethodNr { get; set; }
        public string METH_MethodName { get; set; }
        public string METH_MethodTypeClass { get; set; }
        public string METH_MethodSetting { get; set; }
        public double? METH_SensorMaxForceRange { get; set; }
        public long? METH_ResultcodeIndex { get; set; }
        public bool METH_Deleted { get; set; }

        /// <summary>
        /// True for a method made for (and only used by) an automation's sample definition.
        /// </summary>
        public bool METH_AutomationMethods { get; set; }

        int ISPCMethods.MethodNr
        {
            get { return METH_MethodNr; }
        }

        string ISPCMethods.MethodName
        {
            get { return METH_MethodName; }
        }

        bool ISPCMethods.AutomationMethod
        {
            get { return METH_AutomationMethods; }
            set { METH_AutomationMethods = value; }
        }
    }

    /// <summary>
    /// A method as the SPC screens handle it: its number, name and whether it belongs to an automation.
    /// </summary>
    public interface ISPCMethods
    {
        int MethodNr { get; }

        string MethodName { get; }

        bool AutomationMethod { get; set; }
    }

    /// <summary>
    /// A tester setting on which the form is not offered.
    /// </summary>
    public class FORM_ExcludedTesters
    {
        public int FORM_FormNr { get; set; }
        public int FORM_TesterSettingNr { get; set; }
    }

    /// <summary>
    /// A tester setting on which the method is not offered.
    /// </summary>
    public class METH_ExcludedTesters
    {
        public int METH_MethodNr { get; set; }
        public int METH_TesterSettingNr { get; set; }
    }

    /// <summary>
    /// A group of result codes (gradings); a method names the group its measurements are graded with.
    /// </summary>
    public class RCGR_ResultcodeGroups
    {
        public int RCGR_ResultcodeGroupNr { get; set; }
        public string RCGR_ResultcodeGroupDescription { get; set; }
    }

    /// <summary>
    /// A result code (grading) of a group. RCOD_ResultcodeIndex is the key that measurements and
    /// methods store; RCOD_ResultcodeNr is the number key that selects the code within its group.
    /// RCOD_ResultcodeAction is an ENResultCodeActions value. For auto grading the code keeps the
    /// image process (RCOD_AutogradeScript), the stage position and the camera parameters.
    /// </summary>
    public class RCOD_Resultcodes : ISPCResultcode
    {
        public long RCOD_ResultcodeIndex { get; set; }
        public int RCOD_ResultcodeGroupNr { get; set; }
        public byte RCOD_ResultcodeNr { get; set; }
        public string RCOD_ResultcodeDescription { get; set; }
        public byte RCOD_ResultcodeAction { get; set; }
        public bool RCOD_ResultcodePercentage { get; set; }
        public bool RCOD_Autograde { get; set; }
        public byte[] RCOD_AutogradeScript { get; set; }
        public int? RCOD_StagePosition { get; set; }
        public byte[] RCOD_CameraParameters { get; set; }

        /// <summary>
        /// The number key of the code; the lists are sorted on it.
        /// </summary>
        public byte Key
        {
            get { return RCOD_ResultcodeNr; }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", RCOD_ResultcodeNr, RCOD_ResultcodeDescription);
        }

        int ISPCResultcode.GroupNr
        {
            get { return RCOD_ResultcodeGroupNr; }
        }

        long ISPCResultcode.Index
        {
            get { return RCOD_ResultcodeIndex; }
        }

        string ISPCResultcode.CodeName
        {
            get { return RCOD_ResultcodeDescription; }
        }

        bool ISPCResultcode.UsePercentage
        {
            get { return RCOD_ResultcodePercentage; }
        }

        bool ISPCResultcode.UseAutoGrade
        {
            get { return RCOD_Autograde; }
        }

        byte[] ISPCResultcode.AutoGradeScript
        {
            get { return RCOD_AutogradeScript; }
        }

        int? ISPCResultcode.StagePosition
        {
            get { return RCOD_StagePosition; }
        }

        byte[] ISPCResultcode.ExposureParameters
        {
            get { return RCOD_CameraParameters; }
        }
    }

    /// <summary>
    /// A sample: the measurements made one after the other with one method. Dates are stored as
    /// yyyyMMdd and times as HHmmss numbers; a closed sample has its end date and time.
    /// </summary>
    public class SAMP_Samples
    {
        public int SAMP_SampNr { get; set; }
        public int? SAMP_MethodNr { get; set; }
        public int? SAMP_StartDate { get; set; }
        public int? SAMP_StartTime { get; set; }
        public int? SAMP_EndDate { get; set; }
        public int? SAMP_EndTime { get; set; }
        public bool SAMP_Closed { get; set; }
    }

    /// <summary>
    /// A measurement of a sample. Its details (positions, graphs) are in the measurement file in the
    /// results folder; MEAS_ResultcodeIndex and MEAS_Percentage hold its grading.
    /// </summary>
    public class MEAS_Measurements
    {
        public int MEAS_SampleNr { get; set; }
        public int MEAS_MeasurementNr { get; set; }
        public long? MEAS_ResultcodeIndex { get; set; }
        public byte? MEAS_Percentage { get; set; }
        public string MEAS_Remark { get; set; }
    }

    /// <summary>
    /// One result (of type MRES_TestResultType) of a measurement with the limits it was checked
    /// against; the correlated value is MRES_Correlation × MRES_Result.
    /// </summary>
    public class MRES_MeasurementResults
    {
        public int MRES_SampleNr { get; set; }
        public int MRES_MeasurementNr { get; set; }
        public byte MRES_TestResultType { get; set; }
        public double MRES_Result { get; set; }
        public double MRES_Correlation { get; set; } = 1;
        public double? MRES_LFL { get; set; }
        public double? MRES_UFL { get; set; }
    }

    /// <summary>
    /// A form: the set of fields an operator fills in for a sample. Number 0 is the "no form" row.
    /// </summary>
    public class FORM_Forms
    {
        public int FORM_FormNr { get; set; }
        public string FORM_FormName { get; set; }

        public override string ToString()
        {
            return FORM_FormName;
        }
    }

    /// <summary>
    /// An SPC field of a form; FIELD_InputMask restricts what may be typed (symbols C, L, 0, &gt;, &lt;, |).
    /// </summary>
    public class FIELD_Fields
    {
        public int FIELD_FieldNr { get; set; }
        public int FIELD_FormNr { get; set; }
        public string FIELD_FieldName { get; set; }
        public string FIELD_InputMask { get; set; }
    }

    /// <summary>
    /// A user group; UGRP_Authorisations holds the XML of the group's user interface authorisations.
    /// </summary>
    public class UGRP_UserGroups
    {
        public byte UGRP_UserGroupNr { get; set; }
        public string UGRP_UserGroupName { get; set; }
        public string UGRP_Authorisations { get; set; }

        public override string ToString()
        {
            return UGRP_UserGroupName;
        }
    }

    /// <summary>
    /// A user. USER_Password is the encrypted password (null: none); the culture names and the unit
    /// settings (XML) are the user's preferences. A user without a group (USER_UserGroupNr null) has no rights of a group.
    /// </summary>
    public class USER_Users
    {
        public int USER_UserNr { get; set; }
        public string USER_UserName { get; set; }
        public string USER_Password { get; set; }
        public byte? USER_UserGroupNr { get; set; }
        public string USER_Culture { get; set; }
        public string USER_UICulture { get; set; }
        public string USER_UnitSettings { get; set; }
    }

    /// <summary>
    /// A tester known to the database, found by its serial number, with the positions where a
    /// sample is put on and taken off (null: none stored).
    /// </summary>
    public class TSET_TesterSettings
    {
        public int TSET_TesterSettingNr { get; set; }
        public string TSET_SerialNr { get; set; }
        public string TSET_TesterName { get; set; }
        public Position TSET_InitialPosition { get; set; }
        public Position TSET_UnloadPosition { get; set; }
    }

    /// <summary>
    /// The calibration setting of a sensor assembly: the sensor's serial number, the method used to
    /// calibrate and the calibration measurements. In memory the row keeps the assembly and the
    /// measurements object as stored; a backup keeps only the measurements, as XML.
    /// </summary>
    public class SSET_SensorSetting
    {
        public int SSET_SensorSettingNr { get; set; }
        public string SSET_SensorAssemblyName { get; set; }
        public string SSET_SensorSerialNr { get; set; }
        public int? SSET_MethodNr { get; set; }
        public bool SSET_CalibrationChange { get; set; }
        [XmlIgnore]
        public DateTimeOffset SSET_DateTime { get; set; }

        [XmlElement("SSET_DateTime")]
        public string SSET_DateTimeText
        {
            get { return SSET_DateTime.ToString("o", CultureInfo.InvariantCulture); }
            set { SSET_DateTime = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
        }

        [XmlIgnore]
        public ISensorAssembly SSET_SensorAssembly { get; set; }

        [XmlIgnore]
        public CalibrationMeasurements SSET_CalibrationMeasurements { get; set; }

        [XmlElement("SSET_CalibrationMeasurements")]
        public string SSET_CalibrationMeasurementsXml
        {
            get { return DataRepository.ToXml(SSET_CalibrationMeasurements, typeof(CalibrationMeasurements)); }
            set { SSET_CalibrationMeasurements = DataRepository.FromXml<CalibrationMeasurements>(value); }
        }

        /// <summary>
        /// The class (assembly-qualified) and the XML of the measurements' calibration method, which
        /// their own XML leaves out; read after them, as a method row stores its method.
        /// </summary>
        public string SSET_CalibrationMethodTypeClass
        {
            get { return SSET_CalibrationMeasurements?.calibrationmethod?.GetType().AssemblyQualifiedName; }
            set { _calibrationMethodTypeClass = value; }
        }

        public string SSET_CalibrationMethod
        {
            get { return DataRepository.ToXml(SSET_CalibrationMeasurements?.calibrationmethod, SSET_CalibrationMeasurements?.calibrationmethod?.GetType()); }
            set
            {
                if (SSET_CalibrationMeasurements != null && _calibrationMethodTypeClass != null)
                {
                    SSET_CalibrationMeasurements.calibrationmethod = (IMethod)DataRepository.FromXml(value, Type.GetType(_calibrationMethodTypeClass, true));
                }
            }
        }

        private string _calibrationMethodTypeClass;
    }

    /// <summary>
    /// One stored state of a sensor setting: written each time its calibration measurements are
    /// stored, with a copy of them. SHIS_CalibrationChange marks the entries whose calibration was stored in the sensor.
    /// </summary>
    public class SHIS_SensorSettingHistory
    {
        public int SHIS_HistoryNr { get; set; }
        public int SHIS_SensorSettingNr { get; set; }
        public string SHIS_SensorSerialNr { get; set; }
        [XmlIgnore]
        public DateTimeOffset SHIS_DateTime { get; set; }

        [XmlElement("SHIS_DateTime")]
        public string SHIS_DateTimeText
        {
            get { return SHIS_DateTime.ToString("o", CultureInfo.InvariantCulture); }
            set { SHIS_DateTime = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }
        }

        public bool SHIS_CalibrationChange { get; set; }
        public int? SHIS_MethodNr { get; set; }

        [XmlIgnore]
        public CalibrationMeasurements SHIS_CalibrationMeasurements { get; set; }

        [XmlElement("SHIS_CalibrationMeasurements")]
        public string SHIS_CalibrationMeasurementsXml
        {
            get { return DataRepository.ToXml(SHIS_CalibrationMeasurements, typeof(CalibrationMeasurements)); }
            set { SHIS_CalibrationMeasurements = DataRepository.FromXml<CalibrationMeasurements>(value); }
        }
    }

    /// <summary>
    /// The kinds of MACR_Patterns rows.
    /// </summary>
    public enum AutomationPatternTypes
    {
        Matrix,
        ClassifiedPosition,
        ReferencedPosition
    }
}

// Stands in for the data layer's repository interface over the SQL Server database.
using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;

namespace WELRORA.SPCDatabase
{
    public interface IDataRepository
    {
        #region automations
        MACR_Automations TryGetAutomation(int automationNr);

        void GetAutomationSpeeds(MACR_Automations automation, out Velocity maxspeed, out Velocity lowspeed);

        List<string> GetMatrixLocationStringForAutomation(int automationNr);

        List<MACR_SampleDefinitions> GetSampleDefinitionsForAutomation(int automationNr);

        List<MACR_AutomationEntries> AutomationProgramEntries(int automationNr);

        List<MACR_PatternEntries> AutomationPatternEntries(int automationNr, int patternNr);

        List<MACR_FiducialEntries> AutomationFiducialEntries(int automationNr, int fiducialNr);

        MACR_Patterns TryGetAutomationPattern(int automationNr, int patternNr);

        MACR_Fiducial TryGetAutomationFiducial(int automationNr, int fiducialNr);

        bool IsAutomationTesterExcluded(int automationNr, int testerSettingNr);

        BarcodeStringParser GetBarcodeStringParser(byte[] data);

        byte[] SetBarcodeStringParser(BarcodeStringParser parser);
        #endregion

        #region methods
        METH_Methods TryGetMethodByNumber(int methodNr, bool includeDeleted = false);

        IMethod GetMethodSetting(METH_Methods method);

        bool IsMethodTesterExcluded(int methodNr, int testerSettingNr);

        ISPCMethods GetSPCMethodByNumber(int methodNr);

        ISPCMethods InsertMethod(IMethod method);

        ISPCMethods CopyMethod(ISPCMethods spcmethod, bool automationMethod);

        int? GetFirstValidMethodforAssembly(ISensorAssembly sensorAssembly, bool includeAutomationMethods);

        string MethodSettingtoString(IMethod method);

        IMethod GetMethodSettingFromString(string methodSetting);
        #endregion

        #region result codes
        List<RCGR_ResultcodeGroups> GetAllResultcodeGroups();

        List<RCOD_Resultcodes> GetAllResultcodes();

        RCGR_ResultcodeGroups InsertResultcodeGroup(string description);

        RCGR_ResultcodeGroups CopyResultcodeGroup(RCGR_ResultcodeGroups group);

        void DeleteResultcodeGroup(RCGR_ResultcodeGroups group);

        void CopyResultcodesFromTo(int fromGroupNr, int toGroupNr);

        RCOD_Resultcodes InsertResultcode(int groupNr);

        void DeleteResultcode(RCOD_Resultcodes code);

        int GetIndexforGroupNrandKeyNr(int groupNr, byte keyNr);

        RCOD_Resultcodes GetResultcodeByIndex(long index);
        #endregion

        #region samples and measurements
        SAMP_Samples TryGetSampleFromNr(int sampleNr);

        void CloseSample(SAMP_Samples sample);

        bool TryGetDatesandTimesfromSampleNr(int sampleNr, out int? startDate, out int? startTime, out int? endDate, out int? endTime);

        List<MEAS_Measurements> GetMeasurementsForSampleNr(int sampleNr);

        MRES_MeasurementResults GetMeasurementResult(int sampleNr, int measurementNr, byte testResultType);
        #endregion

        #region users
        List<UGRP_UserGroups> GetAllUserGroups();

        USER_Users TryGetUserFromUserName(string userName);
        #endregion

        #region forms, fields and testers
        List<string> GetAllSPCFields();

        int GetMaxLength(Type entityType, string columnName);

        TSET_TesterSettings TryGetTesterSettingFromSerialNr(string serialNr);
        #endregion

        #region sensor settings
        SSET_SensorSetting GetSensorSetting(ISensorAssembly sensorAssembly);

        SSET_SensorSetting AddSensorSetting(ISensorAssembly sensorAssembly, object calibrationMeasurements);

        SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting, ISensorAssembly sensorAssembly, object calibrationMeasurements);

        object GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting);

        ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting setting);

        List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly);
        #endregion

        void DeleteObject(object entity);

        void SavePendingChanges();
    }
}

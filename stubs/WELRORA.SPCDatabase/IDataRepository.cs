// Stands in for the data layer's repository interface over the SQL Server database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCDatabase
{
    public interface IDataRepository : ICalibrationRepository
    {
        #region automations
        MACR_Automations TryGetAutomation(int automationNr);

        List<MACR_Automations> GetAllAutomations();

        List<MACR_Automations> GetAllAutomations(string testerSerialNr);

        List<MACR_Automations> GetAllAutomationsWithBarcode(string barcode, string testerSerialNr);

        List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName);

        MACR_Automations GetAutomationFromName(string automationName);

        MACR_Automations GetAutomationFromBarcode(string barcode, string testerSerialNr);

        MACR_Automations InsertAutomation();

        void DeleteAutomation(MACR_Automations automation);

        void DeleteRecipeByName(string automationName);

        void DeleteAllAutomations();

        string ExportAutomation(string fileName, MACR_Automations automation, string notes, bool exportEmbeddedXmlInCData = false);

        MACR_Automations ImportAutomation(string fileName, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string automationName, bool replaceExisting = false);

        bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation);

        bool CheckIfAutomationEntriesExistForAutomation(int automationNr);

        void SaveAutomationSpeeds(MACR_Automations automation, Velocity maxspeed, Velocity lowspeed);

        List<TSET_TesterSettings> ExcludedTestersforAutomations(IList selectedAutomations);

        void SaveExcludedTestersForAutomations(List<TSET_TesterSettings> excludedTesters, IList selectedAutomations);

        string GetRelevantPieceOfBarcode(string barcode);

        List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automation);

        MACR_SampleDefinitions InsertSampleDefinition(int automationNr);

        void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition);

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

        List<METH_Methods> GetAllMethods(bool includeAutomationMethods);

        ISPCMethods GetSPCMethodByNumber(int methodNr);

        ISPCMethods InsertMethod(IMethod method);

        ISPCMethods CopyMethod(ISPCMethods spcmethod, bool automationMethod);

        METH_Methods CopyMethod(METH_Methods method, IMethod methodSetting);

        List<IMethod> GetAllMethodSettings();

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

        SAMP_Samples InsertSample(IMethod method);

        MEAS_Measurements AddMeasurement(string resultsDir, int sampleNr, IMeasurement measurement, double correlationFactor, SPCWarnings limits);

        bool TryGetDatesandTimesfromSampleNr(int sampleNr, out int? startDate, out int? startTime, out int? endDate, out int? endTime);

        List<MEAS_Measurements> GetMeasurementsForSampleNr(int sampleNr);

        IMeasurement MeasurementReadDetails(string resultsDir, MEAS_Measurements measurement);

        IMeasurement MeasurementReadDetailsFromFilePath(string filePath, bool throwWhenMissing);

        MRES_MeasurementResults GetMeasurementResult(int sampleNr, int measurementNr, byte testResultType);
        #endregion

        #region users
        List<UGRP_UserGroups> GetAllUserGroups();

        UGRP_UserGroups TryGetUserGroupFromGroupNr(byte userGroupNr);

        List<User> GetAllUserSettings();

        void SyncUserUnits(User user);

        UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups group, SoftwareUserInterfaceAuthorisations softwareAuthorisations);

        USER_Users TryGetUserFromUserName(string userName);

        UserInterfaceAuthorisations GetUserGroupAuthorisations(UGRP_UserGroups group);

        UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups group, UserInterfaceAuthorisations authorisations);

        User GetUserSetting(USER_Users user);

        void UserCopyFromSetting(USER_Users user, User setting);
        #endregion

        #region forms, fields and testers
        List<string> GetAllSPCFields();

        List<FORM_Forms> GetAllForms(string testerSerialNr);

        FORM_Forms GetNoneForm();

        List<TSET_TesterSettings> GetAllTesterSettings();

        void TesterSave(ITester tester);

        int GetMaxLength(Type entityType, string columnName);

        TSET_TesterSettings TryGetTesterSettingFromSerialNr(string serialNr);

        int? TryGetTesterSettingNrFromSerialNr(string serialNr);
        #endregion

        #region sensor settings
        SSET_SensorSetting GetSensorSetting(ISensorAssembly sensorAssembly);

        SSET_SensorSetting AddSensorSetting(ISensorAssembly sensorAssembly, CalibrationMeasurements calibrationMeasurements);

        SSET_SensorSetting SetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting, ISensorAssembly sensorAssembly, CalibrationMeasurements calibrationMeasurements);

        CalibrationMeasurements GetCalibrationMeasurementsFromSensorSetting(SSET_SensorSetting setting);

        ISensorAssembly GetSensorAssemblyFromSensorSetting(SSET_SensorSetting setting);

        List<SHIS_SensorSettingHistory> GetCalibrationHistory(ISensorAssembly sensorAssembly);
        #endregion

        #region database
        SPCDatabaseEntities DataContext { get; set; }

        bool IsLocalDb { get; set; }

        int DatabaseVersion { get; }

        bool CheckIfAvailable();

        bool CheckVersion();

        int GetDatabaseVersionNumber();

        string GetDatabaseManagerVersion();

        string GetQueryCommandConnectionString();

        bool CreateDatabase(string databaseDirectory, string dataSource, CancellationToken cancellationToken);

        void UpdateDatabase(bool withoutConfirmation);

        void PopulateDatabase(ITester tester, List<IMethod> methods, string resultcodeImagesDir);

        bool HasBeenPopulated();

        void DeleteDatabase();

        void Backup(string destinationDirectory);

        void Restore(string sourceDirectory, string automaticBackupsDirectory);

        object GetOverView(object owner);
        #endregion

        void DeleteObject(object entity);

        void SavePendingChanges();
    }
}

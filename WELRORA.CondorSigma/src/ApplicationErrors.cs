using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The program's own error codes, carried by <see cref="CondorSigmaException"/>; 0 is Unspecified.
    /// </summary>
    [ErrorCategory(ErrorCategory.CONDOR_SIGMA)]
    public enum ApplicationErrors
    {
        Unspecified = 0,
        GeneralProblem,
        AccessDenied,
        TesterNotConnected,
        NoSampleSelected,
        IDS_ERR_WARNING_16BIT_APPLICATION_USED,
        CalibrationIdenticalAverageADC,
        CalibrationDeclineInAverageADC,
        CalibrationNoValidSensor,
        CalibrationForceRangeNotSupported,
        CalibrationTemperatureNotEnoughRuns,
        CalibrationTemperatureIdenticalValues,
        CalibrationTemperatureVerificationFailed,
        TesterNotOnlineRemote,
        NoValidRecipeSelected,
        AutomationAborted,
        BackupSystem,
        RestoreSystem,
        SessionEnding,
        InternalError,
        DllFileNotFound,
        NoMeasurementUnit,
        NoSensors,
        PluggableDeviceFactoryInitializationError,
        ResourcesFillError,
        TweezerImageDirectoryInaccessible,
        AUTOMATION_RUN_WINDOW_ARLEADY_OPEN_WHILE_STARTING_EDIT_WINDOW,
        AUTOMATION_EDIT_WINDOW_ALREADY_OPEN
    }
}

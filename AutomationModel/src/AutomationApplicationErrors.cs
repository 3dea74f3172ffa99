/*
 * Automation failure codes, each with an explicit number, placed in the AUTOMATION category by the
 * ErrorCategoryAttribute on the enum. The members cover sensor, camera and fiducial lookups,
 * motion, sample definitions, automation windows, operator stops and image recognition. Every
 * member carries its own fixed value, so an error is identified by its number rather than its
 * place in the list, and members can be added without shifting existing codes.
 */
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [ErrorCategoryAttribute(ErrorCategory.AUTOMATION)]
    public enum AutomationApplicationErrors
    {
        /// <summary>
        /// Zero is the default value of any unassigned field or variable of this enum, so an
        /// uninitialised code reads as Unknown.
        /// </summary>
        Unknown = 0,
        NoValidSensor = 1,
        ErrorWhileWaitingForJoystickButton = 2,
        FiducialNotFound = 3,
        MatrixElementsOutsideBounds = 4,
        ToolToCameraOffsetInvalid = 5,
        ErrorWhileMoving = 6,
        SampleDefinitionNotSet = 7,
        TestAborted = 8,
        NoCameraAtThisStagePosition = 9,
        NoSensorAtThisPosition = 10,
        ErrorWhileSelectingSensor = 11,
        ForceRangeNotValid = 12,
        NoValidSensorForThisMethod = 13,
        BaseFiducialNotFound = 14,
        RotationalFiducialNotFound = 15,
        RotationalFiducialNotWithinTolerance = 16,
        NoPatternsAvailable = 17,
        NoFiducialsAvailable = 18,
        StopRequested = 19,
        OffsetNotSet = 20,
        ErrorInFormFieldAndValues =21,
        SampleRefersToNonExistingForm = 22,
        SampleRefersToNonExistingMethod = 23,
        SampleRefersToMethodWithoutSettings = 24,
        RelativeBasePositionNotSet = 25,
        NoValidSampleNrCreated = 26,
        AutoHookNotAvailable = 27,
        NoValidMatrixRowOrColumn = 28,
        AnAutomationWindowRunIsAlreadyOpened = 29,
        AnAutomationWindowEditIsAlreadyOpened = 30,
        CannotOpenEditWindowWhenAutomationRunning = 31,
        MaxWaitTimeForDisplayOfAutomationWindowExceeded = 32,
        MaxWaitTimeForLoadingAutomationExceeded = 33,
        RandomizeNotPossible = 34,
        SurfaceNotdetected = 35,
        CheckAutomationError = 36,
        OperatorCancelRequested = 37,
        SampleDefinitionPossiblyHasNoMethod = 38,
        /// <summary>
        /// Value 39 has no member, and 47 is also skipped further down, so not every number from 0
        /// to 53 is used.
        /// </summary>
        AutomationFileIsEmpty = 40,
        ImageRecognitionSoftwareNotAvailable = 41,
        NoImageDetectionScriptOrScriptNotAnalyzed = 42,
        ManualCorrectionProcedureCancelled = 43,
        StopRequestedFromErrorDialog = 44,
        DialogChoiceNotHandled = 45,
        NoParent = 46,
        NotImplemented = 48,
        WhenUnderRemoteControlSlotnumbersShouldHaveBeenPassedFromTheHost = 49,
        TimeOutWaitingForAllSamplesToBeExported = 50,
        TakePictureError = 51,
        CameraNotWorkingError = 52,
        AutomationEditOrRunWindowOpen = 53,
        /// <summary>
        /// The last three members jump to 2004 to 2006, so no member has a value between 54 and
        /// 2003.
        /// </summary>
        StripmapCannotBeHandled = 2004,
        TargetMaximumNumberOfUnitsCannotBeMet = 2005,
        LeadframeNotLoaded = 2006
    }

}

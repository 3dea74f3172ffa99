/*
 * Lists every automation command kind as a byte-backed enum, each member tagged with a Description
 * text, and routes the enum through CustomEnumTypeConverter. Members take implicit values counting
 * up from zero in declaration order, so Move is 0, Test is 1 and DetectSurface is 3.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;
namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENAutomationCommandTypes>))]
    public enum ENAutomationCommandTypes : byte
    {
        /// <summary>
        /// Values are positional: inserting or reordering a member shifts the numeric value of
        /// every member after it. The byte base type caps the list at 256 members.
        /// </summary>
        [Description("Move")] Move,
        [Description("Test")] Test,
        [Description("Test at position")] TestAtPosition,
        [Description("Detect surface")] DetectSurface,
        [Description("Lower limit")] LowerLimit,
        [Description("Clear lower limit")] ClearLowerLimit,

        [Description("New sample")] NewSample,
        [Description("Close sample")] CloseSample,
        [Description("Use Fiducial/Reference")] UseFiducialReference,


        [Description("Pattern")] Pattern,

        [Description("Sensor")] Sensor,
        [Description("Vacuum")] Vacuum,
        [Description("Output")] Output,
        [Description("Null")] Null,
        [Description("Open tweezer")] OpenTweezer,
        [Description("Close tweezer")] CloseTweezer,
        [Description("Wait")] Wait,
        [Description("Set Fiducial/Reference")] FiducialReference,
        [Description("Set sample definition")] SetSampleDefinition,
        [Description("Control light sources")] ControlLightSources,
        [Description("Camera (photo/video)")] CameraSettings,
        [Description("Comment")] Comment,
            
        [Description("Autohook settings")] AutoHook,

        [Description("Reset method")] ResetMethod,

        [Description("Test (Image Processing)")] TestImageProcessing,

        [Description("Set offset")] Offset,
        [Description("Move with offset")] MoveWithOffset,
        [Description("Repeat pattern")] RepeatPattern,


        [Description("Set matrix")] DefineMatrix,
        [Description("Use Matrix [element]")] MatrixElement,

        [Description("Rotation table")] RotationTable,

        [Description("Load leadframe")] LoadLeadframe,
        [Description("Load multiple leadframes")] LoadMultipleLeadframe,
        [Description("Load leadframe remote")] LoadLeadframeRemote,
        [Description("Unload leadframe")] UnloadLeadframe,
        [Description("Set leadframe")] SetLeadframe,
        [Description("Use leadframe")] UseLeadframe,

        /// <summary>
        /// Unlike every other member of this enum, these four indexer members carry no Description
        /// attribute.
        /// </summary>
        IndexerClampMask,
        IndexerUnclampMask,
        IndexerClampGrippers,
        IndexerUnclampGrippers,
        /// <summary>
        /// The description text here does not repeat the member name, so searching for one will not
        /// find the other.
        /// </summary>
        [Description("Contactless jaw cleaner")] HeatedCleaner,


        [Description("Set digital output")] SetDigitalOutput,
        [Description("Move to one of the predefined special positions")] MoveSpecialPosition,
        [Description("Ask matrix locations")] AskMatrixLocations
    }
}

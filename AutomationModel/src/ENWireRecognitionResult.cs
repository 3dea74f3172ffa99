/*
 * Picks the reaction when a wire is not found, as the member names read: skip the measurement or
 * stop the automation.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENWireRecognitionResult>))]
    public enum ENWireRecognitionResult
    {
        [Description("Skip measurement")] SkipMeasurementIfWireNotFound,
        [Description("Stop automation")] StopAutomationIfWireNotFound
    }
}

/*
 * Names four general-purpose output channels, each given a description and converted through the
 * custom enum converter.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENGeneralPurposeOutPut>))]
    public enum ENGeneralPurposeOutPut
    {
        /// <summary>
        /// Channel numbers start at zero while the labels start at one, so Channel0 is OC1 and
        /// Channel3 is OC4.
        /// </summary>
        [Description("OC1 (Open Collector 1)")]
        Channel0 = 0,
        [Description("OC2 (Open Collector 2)")]
        Channel1 = 1,
        [Description("OC3 (Open Collector 3)")]
        Channel2 = 2,
        [Description("OC4 (Open Collector 4)")]
        Channel3 = 3
    }
}

/*
 * Two test quadrants whose descriptions are colours: A is shown as Red and B as Blue.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENTestQuadrant>))]
    public enum ENTestQuadrant
    {
        [Description("Red")]
        A,
        [Description("Blue")]
        B
    }
}

/*
 * Byte-backed set of picture timing modes relative to a test, as the descriptions read.
 * BeforeAndAfter is its own member, and the enum has no Flags attribute.
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENPictureModes>))]
    public enum ENPictureModes : byte
    {
        [Description("None")] None,
        [Description("Before test")] BeforeTest,
        [Description("After test")] AfterTest,
        [Description("Before and after")] BeforeAndAfter,
        [Description("When failed")] WhenFailed
    }
}

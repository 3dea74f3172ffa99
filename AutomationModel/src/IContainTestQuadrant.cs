/*
 * Entries exposing a read-write test quadrant, A or B.
 */
namespace AutomationModel
{
    public interface IContainTestQuadrant
    {
        ENTestQuadrant TestQuadrant { get; set; }
    }
}

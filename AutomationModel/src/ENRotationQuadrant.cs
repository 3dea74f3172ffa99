/*
 * Lists four rotation quadrants whose numbers follow declaration order, starting at zero.
 */
namespace AutomationModel
{
    public enum ENRotationQuadrant
    {
        I,
        II,
        III,
        IV
    }
}

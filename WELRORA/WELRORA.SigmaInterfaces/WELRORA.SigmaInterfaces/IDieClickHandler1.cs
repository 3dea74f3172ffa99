using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Handles the operator's actions on a wafer map control: positions of dies and defects on the
    /// stage (meters, tool positions), moves to them and marking of reference dies.
    /// </summary>
    public interface IDieClickHandler1 : INotifyDieSelected
    {
        Point GetAbsolutePositionOfDieAndMarkDieAsSelected(IDie die);

        Point GetPositionOfDefectWithinDie(IDefect defect);

        void MoveToPosition(Point position);

        /// <summary>
        /// Makes the die the reference die with the index (1 or 2) at the current stage position.
        /// </summary>
        void MakeReferencePoint(int index, IDie die);
    }
}

/*
 * Holds int codes for matrix selection modes: zero for ExecuteAll and four negative values, from
 * Random at -1 down to SetRemotely at -4.
 */
using System;


namespace AutomationModel.Entries
{
    internal static class MatrixSelectionMode
    {
        public const int ExecuteAll = 0;
        public const int Random = -1;
        public const int SelectDuringRun = -2;
        public const int RandomInParent = -3;
        public const int SetRemotely = -4;
    }
}

/*
 * Compares fiducials by Order alone, so a sort using it places lower Order values first.
 */
using System.Collections.Generic;
using System.Linq;

namespace AutomationModel
{
	public class FiducialOrderComparerDescending : Comparer<BaseFiducial>
	{
		public override int Compare(BaseFiducial x, BaseFiducial y)
		{
			if (x.Order < y.Order) return -1;
			if (x.Order == y.Order) return 0;
			return 1;
		}
	}
}

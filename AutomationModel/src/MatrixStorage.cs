/*
 * Keeps a named matrix's pools of row and column numbers and draws from them without replacement.
 * Each draw shuffles the pool, takes its first value and removes it, so a drawn value cannot come
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
namespace AutomationModel
{
	[Serializable]
	public class MatrixStorage : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
	{
		public string MatrixName { get; set; }
		public List<int> RandomizedRows { get; set; }
		public List<int> RandomizedCols { get; set; }
		public int ShuffleRowStorage()
		{
			Utils.Shuffle(RandomizedRows);
			int row = RandomizedRows.FirstOrDefault();
			RandomizedRows.RemoveAt(0);
			return row;
		}
		public int ShuffleColStorage()
		{
			Utils.Shuffle(RandomizedCols);
			int column = RandomizedCols.FirstOrDefault();
			RandomizedCols.RemoveAt(0);
			return column;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged;
namespace AutomationModel
{
	/// <summary>
	/// Run storage of a nested matrix selection: the locations (as location strings) still
	/// available or chosen for the matrix with this name.
	/// </summary>
	[Serializable]
	public class NestedMatrixStorage : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
	{
		public string MatrixName { get; set; }
		public List<string> Locations { get; set; } = new List<string>();
		/// <summary>
		/// Shuffles the remaining locations and takes the first one, so each call removes one
		/// location and none is returned twice until the list is refilled. Null when none is left.
		/// </summary>
		public string ShuffleStorage()
		{
			Utils.Shuffle(Locations);
			string location = Locations.FirstOrDefault();
			if (Locations.Count > 0)
			{
				Locations.RemoveAt(0);
			}
			return location;
		}
	}
}

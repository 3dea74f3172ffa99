/*
 * Decides which slot and which bincode priority each automation repeat handles, and ties each
 * slot's stripmap to a nested matrix structure. Initialize builds the matrix entries and rejects a
 * unit target larger than the slots can hold. SetCurrentRepeatNr then picks a slot and bin,
 * SetStripmapForSlotnumber stores or reuses that slot's stripmap and points the matrices at its
 * untested cells of that bin, and CountBins marks tested locations back into the stripmap. Two
 * counters, cells selected and cells marked tested, are each checked against the maximum unit
 * count.
 */
using AutomationModel.Entries;
using AutomationModel.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AutomationModel;
using WELRORA.SigmaInterfaces;

namespace AutomationModel
{
public class StripmapToAutomationMapping
{
	/// <summary>
	/// The first stripmap accepted for a slot is kept until Initialize clears the dictionary.
	/// </summary>
	private Dictionary<int, IStripmapData> _slotNumbersWithStripmapData = new Dictionary<int, IStripmapData>();
	/// <summary>
	/// These entries are walked in the dictionary's enumeration order as nesting levels, outermost
	/// first, whenever cells are converted between stripmap and matrix coordinates.
	/// </summary>
	private Dictionary<int, IndexedAutomationEntry> _indexedMatrixEntries;

	private int _maxNrOfUnitsToTest;
	/// <summary>
	/// _countedNrOfBins counts the cells handed to the matrices in SetupStripmapMatrixForSlotnr.
	/// _countedTestBins counts the cells that CountBins marks as tested.
	/// </summary>
	private int _countedNrOfBins;
	private int _countedTestBins;

	private List<int> _slotNumbers;
	private List<char> _bincodePriorities;
	private char? _testedBincode;
	private char? _skippedBincode;
	/// <summary>
	/// Set by SetCurrentRepeatNr, together with _currentSlotnr, and read by the stripmap setup and
	/// by the priority-first slot search.
	/// </summary>
	private char? _currentBinToTest;
	private int _currentSlotnr;
	private int _currentRepeatNr;
	private bool _priorityFirst;
	private int _matrixSelectionMode;

	/// <summary>
	/// Must run before the other methods, because the lists and matrix entries it stores are used
	/// without null checks. It resets the counters and drops stored stripmaps, but the current
	/// slot, bin and repeat number keep their earlier values.
	/// </summary>
	public void Initialize(IndexedAutomation indexedAutomation, List<int> slotNumbers, List<char> bincodePriorities, char? testerBincode, char? skippedBincode, int maxNrOfUnitsToTest, bool priorityFirst, int matrixSelectionMode)
	{
		_maxNrOfUnitsToTest = maxNrOfUnitsToTest;
		_countedNrOfBins = 0;
		_countedTestBins = 0;
		_slotNumbers = slotNumbers;
		_slotNumbersWithStripmapData.Clear();
		_indexedMatrixEntries = IndexedAutomationHelpers.MatricesFromIndexedAutomation(indexedAutomation, matrixSelectionMode);
		_bincodePriorities = bincodePriorities;
		_testedBincode = testerBincode;
		_skippedBincode = skippedBincode;
		_priorityFirst = priorityFirst;
		_matrixSelectionMode = matrixSelectionMode;
		// This can throw TargetNotMetSecsGemException, and by then every field above has already
		// been assigned.
		VerifyMaxNumberOfUnitsWithMatrixStructure();
	}

	/// <summary>
	/// The stripmap is stored under the current slot, so SetCurrentRepeatNr must run first. Returns
	/// false for a null stripmap or when there are no matrix entries. A size mismatch throws
	/// instead of returning false.
	/// </summary>
	public bool SetStripmapForSlotnumber(IStripmapData stripmapData)
	{
		if (stripmapData == null)
		{
			return false;
		}
		IStripmapData storedStripmapData;
		// On a later visit to the same slot, the passed stripmap is ignored and the stored one is
		// used. The stored one carries the tested flags that CountBins has set.
		if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out storedStripmapData))
		{
			SetupStripmapMatrixForSlotnr(storedStripmapData); // always set up the matrix data from the first seen
			return true; // return already read 
		}
		if (VerifyStripmapWithMatrix(stripmapData))
		{
			_slotNumbersWithStripmapData.Add(_currentSlotnr, stripmapData);
			SetupStripmapMatrixForSlotnr(stripmapData);
			return true;
		}
		return false;
	}

	public IStripmapData StripmapDataForSlotNr()
	{
		IStripmapData stripmapData;
		if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out stripmapData))
		{
			return stripmapData;
		}
		return null;
	}

	/// <summary>
	/// Every slot is paired with every priority, so 3 slots and 2 priorities give 6 repeats,
	/// numbered 1 to 6.
	/// </summary>
	public int GetNrRepeats()
	{
		return _slotNumbers.Count * _bincodePriorities.Count;
	}

	/// <summary>
	/// repeatNr is 1-based. Values above GetNrRepeats return null.
	/// </summary>
	public System.Tuple<int, char> GetSlotNumberAndPriorityFromRepeatNr(int repeatNr)
	{
		if (repeatNr <= GetNrRepeats())
		{
			if (_priorityFirst)
			{
				//first repeat all slot numbers and then next priority
				var nrSlotNrRepeats = _slotNumbers.Count;
				// Example with slots [5,7,9] and priorities ['A','B']: repeat 4 gives ceil(4/3)=2,
				// so priority 'B', and remainder 1, so slot 5. Repeat 3 gives remainder 0, which
				// maps to the last slot, 9, with priority 'A'.
				var adjustedRepeatNr = (int)Math.Ceiling((decimal)repeatNr / nrSlotNrRepeats);
				var repeatNrRemainder = repeatNr % nrSlotNrRepeats;
				var oneBasedSlotIndex = (repeatNrRemainder == 0) ? nrSlotNrRepeats : repeatNrRemainder;
				var arraySlotNr = oneBasedSlotIndex - 1;
				var slotNumberNr = _slotNumbers[arraySlotNr];
				var bincode = _bincodePriorities[adjustedRepeatNr - 1];

				return OptimizeSlotnumberloadingForPriorityFirst(slotNumberNr, bincode, repeatNr);
			}
			else
			//if slotnumber priority first is set false then do the following:
			{
				//first repeat the priorities and thern go to next slot number
				var nrPriorityRepeats = _bincodePriorities.Count;
				// Here priorities cycle fastest. With slots [5,7] and priorities ['A','B','C'],
				// repeat 4 gives ceil(4/3)=2, so slot 7, and remainder 1, so 'A'. Repeat 3 gives
				// slot 5 with 'C'.
				var adjustedRepeatNr = (int)Math.Ceiling((decimal)repeatNr / nrPriorityRepeats);
				var repeatNrRemainder = repeatNr % nrPriorityRepeats;
				var oneBasedBincodeIndex = (repeatNrRemainder == 0) ? nrPriorityRepeats : repeatNrRemainder;
				var arrayBincode = oneBasedBincodeIndex - 1;
				var slotNumberNr = _slotNumbers[adjustedRepeatNr - 1];
				var bincode = _bincodePriorities[arrayBincode];

				return new System.Tuple<int, char>(slotNumberNr, bincode);
			}

		}
		return null;
	}

	/// <summary>
	/// Only the MatricesInStripmap selection mode returns true.
	/// </summary>
	public bool StripmapNeedsToBeReportedToHost()
	{
		if (_matrixSelectionMode == (int)CommandSelectMatrix.MatricesInStripmap)
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// After the first pass over all slots, the slot comes from the stored stripmaps rather than
	/// from slotNr. The current slot is kept while it still has untested cells of this priority.
	/// Otherwise the slot with the most untested cells of this or a later priority is chosen, and
	/// if none remain, the current slot and priority are returned.
	/// </summary>
	private System.Tuple<int, char> OptimizeSlotnumberloadingForPriorityFirst(int slotNr, char priority, int repeatNr)
	{
		//to avoid infinite loop first retest always passes
		if (repeatNr <= _slotNumbers.Count)
		{
			return new System.Tuple<int, char>(slotNr, priority);
		}

		// Counts untested cells of this priority in every stored stripmap, then keeps the entry
		// for the current slot.
		var highestCount = CountUntestedPrioritiesForStripmaps(new List<char>() { priority })
			.FirstOrDefault(c => c.Item1 == _currentSlotnr);
		if (highestCount.Item2 > 0)
		{
			return new System.Tuple<int, char>(_currentSlotnr, priority);
		}

		//check other bincodes
		var newPriorityAndSlotnrWithPriority = GetSlotNrAndPriorityFromMaxCount(priority);
		if (newPriorityAndSlotnrWithPriority == null)
		{
			return new System.Tuple<int, char>(_currentSlotnr, priority);//nothing found retest
		}
		else
		{
			return newPriorityAndSlotnrWithPriority;
		}
	}

	/// <summary>
	/// Starts at whichever comes later in the priority list, the given priority or the current bin.
	/// For example, with ['A','B','C'], current bin 'B' and priority 'A', the search starts at 'B'.
	/// For the first bincode with untested cells anywhere, it returns the slot holding the most.
	/// Ties go to the first slot in enumeration order. Returns null if no bincode from the start
	/// onward has untested cells.
	/// </summary>
	private System.Tuple<int, char> GetSlotNrAndPriorityFromMaxCount(char priority)
	{
		System.Tuple<int, char> newPriorityAndSlotnrWithPriority = null;
		var startFromCurrent = (_bincodePriorities.IndexOf(_currentBinToTest.Value)) > (_bincodePriorities.IndexOf(priority));
		//if test bincode did not contain more untested priority bins then we need to next bincode and next slot number
		var nextBincodeToTest = (startFromCurrent) ? _currentBinToTest.Value : priority; // micro optimization: since we are checking against subsequent priority bin codes, start at test bin 
		for (int i = _bincodePriorities.IndexOf(nextBincodeToTest); i < _bincodePriorities.Count; i++)
		{
			var bincode = _bincodePriorities[i];
			var countSlotnrWithSamePriority = CountUntestedPrioritiesForStripmaps(new List<char> { bincode });
			var maxPriorityCount = countSlotnrWithSamePriority.Max(c => c.Item2);
			if (maxPriorityCount > 0) //if new bincode does not contain more priorities then try other bincode until nothing is left
			{
				//get the slotnumber with this priority
				newPriorityAndSlotnrWithPriority = new Tuple<int, char>(countSlotnrWithSamePriority.FirstOrDefault(c => c.Item2 == maxPriorityCount).Item1, bincode);
				break;
			}
		}
		return newPriorityAndSlotnrWithPriority;

	}

	/// <summary>
	/// Returns one (slot, count) pair per stored stripmap, skipping null entries. Each count is
	/// summed over all the given priorities.
	/// </summary>
	private List<Tuple<int, int>> CountUntestedPrioritiesForStripmaps(List<char> priorities)
	{
		List<Tuple<int, int>> slotNumberBinsCounts = new List<Tuple<int, int>>();

		foreach (var slotNumberKvp in _slotNumbersWithStripmapData)
		{
			var stripmap = slotNumberKvp.Value;
			if (stripmap == null)
			{
				continue;
			}
			slotNumberBinsCounts.Add(new Tuple<int, int>(slotNumberKvp.Key, CountUntestedPriorityForStripmap(stripmap, priorities)));
		}

		return slotNumberBinsCounts;
	}


	/// <summary>
	/// Scans the whole X by Y grid once per priority. Cells already marked tested are never
	/// counted, whatever their bincode.
	/// </summary>
	private int CountUntestedPriorityForStripmap(IStripmapData stripmapData, List<char> priorities)
	{
		var untestedPriorityCounter = 0;
		foreach (var priority in priorities)
		{
			for (int i = 0; i < stripmapData.StripmapSizeX; i++)
			{
				for (int j = 0; j < stripmapData.StripmapSizeY; j++)
				{
					var bincodeData = stripmapData.BincodeMatrix[i, j];
					if (bincodeData.IsTested == false)
					{
						if (bincodeData.Bincode == priority)
						{
							untestedPriorityCounter++;
						}
					}
				}
			}

		}
		return untestedPriorityCounter;
	}

	/// <summary>
	/// An out-of-range repeat changes nothing and returns the previous slot. In priority-first
	/// mode, after the first pass, the result depends on the slot and bin left by earlier repeats.
	/// </summary>
	public int SetCurrentRepeatNr(int repeatNr)
	{
		var slotNrAndPriorityFromRepeatNr = GetSlotNumberAndPriorityFromRepeatNr(repeatNr);
		if (slotNrAndPriorityFromRepeatNr != null)
		{
			_currentSlotnr = slotNrAndPriorityFromRepeatNr.Item1;
			_currentBinToTest = slotNrAndPriorityFromRepeatNr.Item2;
			_currentRepeatNr = repeatNr;
		}
		return _currentSlotnr;
	}

	/// <summary>
	/// Returns true when the selected-cell count has reached the target, when the current repeat is
	/// the last, or when the next repeat maps to another slot. In priority-first mode, looking
	/// ahead runs the same stripmap search that SetCurrentRepeatNr would run, using the current
	/// state.
	/// </summary>
	public bool DoesNextRepeatNrRequireUnload()
	{
		//check for end
		if (CheckCount())
		{
			return true;
		}
		var nextSlotNrPriority = GetSlotNumberAndPriorityFromRepeatNr(_currentRepeatNr + 1);
		if (nextSlotNrPriority == null || nextSlotNrPriority.Item1 != _currentSlotnr)
		{
			return true;
		}
		return false;
	}

	public int GetCurrentSlotNr()
	{
		return _currentSlotnr;
	}

	public char? GetCurrentBinToTest()
	{
		return _currentBinToTest;
	}

	/// <summary>
	/// Needs a tested bincode from Initialize. The location's cell, if still untested, is flagged
	/// and its bincode is replaced, which removes it from all later untested counts. An empty
	/// location, or a slot with no stored stripmap, is ignored.
	/// </summary>
	public void CountBins(string location)
	{
		IStripmapData currentStripmapData;
		if (_slotNumbersWithStripmapData.TryGetValue(_currentSlotnr, out currentStripmapData))
		{
			var stripmapLocation = MatrixLocationToStripmapXY(location, currentStripmapData.StripmapSizeX, currentStripmapData.StripmapSizeY);
			if (stripmapLocation != null)
			{
				var bincodeData = currentStripmapData.BincodeMatrix[stripmapLocation.Item1, stripmapLocation.Item2];
				if (bincodeData.IsTested == false)
				{
					bincodeData.IsTested = true;
					bincodeData.Bincode = _testedBincode.Value;
					_countedTestBins++;
				}
			}
		}
	}

	/// <summary>
	/// Compares cells selected for testing, not cells confirmed tested, with the target.
	/// CheckTotalTestCount makes the second comparison.
	/// </summary>
	public bool CheckCount()
	{
		return _countedNrOfBins >= _maxNrOfUnitsToTest;
	}

	/// <summary>
	/// Clears both counters but keeps the stored stripmaps and their tested flags.
	/// </summary>
	public void Reset()
	{
		_countedNrOfBins = 0;
		_countedTestBins = 0;
	}

	public bool CheckTotalTestCount()
	{
		return _countedTestBins >= _maxNrOfUnitsToTest;
	}

	/// <summary>
	/// The size is the product of the nested matrix dimensions. An outer 2x3 matrix of inner 4x5
	/// matrices gives 8 rows and 15 columns. Returns null when there are no matrix entries.
	/// </summary>
	public Tuple<int, int> StripmapRowsColsFromMatrix()
	{
		if (_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
		{
			int nrRows = 1;
			int nrCols = 1;
			foreach (var item in _indexedMatrixEntries)
			{
				var matrixElementEntry = item.Value.Item as MatrixElementEntry;
				if (matrixElementEntry != null)
				{
					var matrix = matrixElementEntry.Matrix;
					if (matrix != null)
					{
						nrRows *= matrix.NrRows;
						nrCols *= matrix.NrColumns;
					}
				}
			}
			return new Tuple<int, int>(nrRows, nrCols);
		}
		return null;
	}

	/// <summary>
	/// Reports instead of throwing. This happens only in stripmap selection mode, with a real
	/// target (int.MaxValue means none), with a host present, and when fewer cells were marked
	/// tested than the target.
	/// </summary>
	public void AutomationFinishedChecks(IRemoteHost remoteHost)
	{
		if (_matrixSelectionMode == (int)CommandSelectMatrix.MatricesInStripmap
			&& _maxNrOfUnitsToTest != int.MaxValue
			&& !this.CheckTotalTestCount()
			&& remoteHost != null)
		{
			// something went wrong, we could not reach the target, so raise an exception
			remoteHost.ReportException(new TargetNotMetSecsGemException(
				$"Automation finished. Target cannot be met. Max number of units '{_maxNrOfUnitsToTest}' is larger than the total number of bins '{_countedTestBins}' tested.",
				AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet));
		}
	}

	/// <summary>
	/// Returns false, without throwing, when there are no matrix entries to compare against.
	/// </summary>
	private bool VerifyStripmapWithMatrix(IStripmapData stripmapData)
	{
		if (_indexedMatrixEntries != null && _indexedMatrixEntries.Count > 0)
		{
			//map matrix entries into stripmap
			//find ever matrix increment
			int nrRows = 1;
			int nrCols = 1;
			foreach (var item in _indexedMatrixEntries)
			{
				var matrixElementEntry = item.Value.Item as MatrixElementEntry;
				if (matrixElementEntry != null)
				{
					var matrix = matrixElementEntry.Matrix;
					if (matrix != null)
					{
						nrRows *= matrix.NrRows;
						nrCols *= matrix.NrColumns;
					}
				}
			}
			// X is checked against the column product and Y against the row product. A 2x3 outer
			// matrix holding 4x5 matrices needs X 15 and Y 8.
			if (stripmapData.StripmapSizeX == nrCols && stripmapData.StripmapSizeY == nrRows)
			{
				return true;
			}
			else
			{
				throw new StripmapCannonBeHandledSecsGemException(string.Format("Stripmap data does not match matrix structure. Stripmap uses matrix of {0}x{1}, matrix structure available {2}x{3}", stripmapData.StripmapSizeX, stripmapData.StripmapSizeY, nrCols, nrRows), AutomationApplicationErrors.StripmapCannotBeHandled);
			}
		}
		return false;
	}


	private void VerifyMaxNumberOfUnitsWithMatrixStructure()
	{
		var nrOfUnitsPerSlotnr = 1;
		foreach (var item in _indexedMatrixEntries)
		{
			var matrixElementEntry = item.Value.Item as MatrixElementEntry;
			if (matrixElementEntry != null)
			{
				var matrix = matrixElementEntry.Matrix;
				if (matrix != null)
				{
					nrOfUnitsPerSlotnr *= matrix.NrRows * matrix.NrColumns;
				}
			}
		}
		// For example, 2 slots with a 2x3 matrix of 4x5 matrices hold 2 × 6 × 20 = 240 units. A
		// target of 241 throws, and int.MaxValue skips the check.
		var calculatedUnits = _slotNumbers.Count * nrOfUnitsPerSlotnr;
		if (_maxNrOfUnitsToTest != int.MaxValue && _maxNrOfUnitsToTest > calculatedUnits)
		{
			throw new TargetNotMetSecsGemException(
				string.Format(
					"Target cannot be met. Max number of units " +
					"'{0}' is larger then the total number of bins in the available slot numbers, total number of bins is: '{1}', available slot numbers: {2}. Select additional slots for testing or adjust the maximum number of units.",
					_maxNrOfUnitsToTest, calculatedUnits, _slotNumbers.Count),
				AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet);
		}
	}

	/// <summary>
	/// For each matrix, outermost first, the token equal to its name is followed by two integers.
	/// The first integer scales the X step and the second the Y step. With a 15 by 8 stripmap, an
	/// outer matrix of 3 columns and 2 rows, and an inner 5 by 4 matrix, "Outer|1|0|Inner|2|3"
	/// gives (5 + 2, 0 + 3) = (7, 3). Returns null for an empty location.
	/// </summary>
	private Tuple<int, int> MatrixLocationToStripmapXY(string location, int stripSizeX, int stripSizeY)
	{
		string[] locationElements = location.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
		if (locationElements != null && locationElements.Length > 0)
		{
			//matrix location eqv.: I0|0|0I1|0|0
			//1.get to matrix increment from passed location (I0I1 )
			//2.find respective row and col number from returned list (0|0|0|0)
			//3. calculate the stripmap x and y (no of stripmap col = x coordinates)
			int x = 0;
			int y = 0;
			int stripmapColSizePerIterationX = stripSizeX;
			int stripmapRowSizePerIterationY = stripSizeY;
			foreach (var item in _indexedMatrixEntries)
			{
				var matrixElementEntry = item.Value.Item as MatrixElementEntry;
				if (matrixElementEntry != null)
				{
					var matrix = matrixElementEntry.Matrix;
					if (matrix != null)
					{
						//find element in list:
						int locationIndex = 0;
						foreach (var loc in locationElements)
						{
							if (loc == matrix.Name)
							{
								int row;
								int col;
								if (int.TryParse(locationElements[locationIndex + 1], out row) &&
								int.TryParse(locationElements[locationIndex + 2], out col))
								{
									var nrColumns = matrix.NrColumns;
									var nrRows = matrix.NrRows;
									//calculate the size for the iteration
									var nrColumnsPerIterationX = stripmapColSizePerIterationX / nrColumns;
									var nrRowsPerIterationY = stripmapRowSizePerIterationY / nrRows;
									x += nrColumnsPerIterationX * row;
									y += nrRowsPerIterationY * col;
									stripmapColSizePerIterationX = nrColumnsPerIterationX;
									stripmapRowSizePerIterationY = nrRowsPerIterationY;
								}
							}
							locationIndex++;
						}
					}
				}
			}

			return new Tuple<int, int>(x, y);
		}
		return null;
	}

	/// <summary>
	/// Reverses the location parsing. At each level, X and Y are divided by that level's step to
	/// pick the active column and row, and the leftover is passed down to the next level. With the
	/// 15 by 8 example, cell (7,3) gives outer column 1, row 0 and inner column 2, row 3.
	/// </summary>
	private void MapStripmapXYToMatrices(int stripmapX, int stripmapY, IStripmapData stripmapData)
	{
		int stripmapColSizePerIterationX = stripmapData.StripmapSizeX;
		int stripmapRowSizePerIterationY = stripmapData.StripmapSizeY;
		int x = stripmapX;
		int y = stripmapY;
		foreach (var item in _indexedMatrixEntries)
		{
			var matrixElementEntry = item.Value.Item as MatrixElementEntry;
			if (matrixElementEntry != null)
			{
				var matrix = matrixElementEntry.Matrix;
				if (matrix != null)
				{
					var nrColumns = matrix.NrColumns;
					var nrRows = matrix.NrRows;
					//calculate the size for the iteration
					var nrColumnsPerIterationX = stripmapColSizePerIterationX / nrColumns;
					var nrRowsPerIterationY = stripmapRowSizePerIterationY / nrRows;
					var remainderX = x / nrColumnsPerIterationX;
					var remainderY = y / nrRowsPerIterationY;
					x -= remainderX * nrColumnsPerIterationX;
					y -= remainderY * nrRowsPerIterationY;

					Trace.WriteLine(string.Format("Stripmap (x,y) {0},{1} is remapped to matrix '{2}' with (x,y) {3},{4}", stripmapX, stripmapY, matrix.Description, remainderX, remainderY));
					matrix.CurrentActiveColumn = remainderX;
					matrix.CurrentActiveRow = remainderY;
					// Runs once for each selected cell, giving every matrix that cell's current
					// position as a remote-controlled location.
					matrixElementEntry.SetRemoteControlledLocation(matrix.GetCurrentCellAndMatrixPostfix());

					stripmapColSizePerIterationX = nrColumnsPerIterationX;
					stripmapRowSizePerIterationY = nrRowsPerIterationY;
				}
			}
		}
	}

	/// <summary>
	/// Nothing is mapped without bincode priorities. Otherwise, matrices whose row or column is set
	/// to the stripmap selection value are reset, and untested cells of the current bin are mapped,
	/// X outer and Y inner, until the selected count reaches the target. That count carries across
	/// slots until Reset or Initialize.
	/// </summary>
	private void SetupStripmapMatrixForSlotnr(IStripmapData stripmapData)
	{
		//Only set the matrix positions if the command is using stripmap
		if (_bincodePriorities != null && _bincodePriorities.Count > 0)
		{
			var matricesWithStriopmaps = false;
			foreach (var item in _indexedMatrixEntries)
			{
				var matrixElementEntry = item.Value.Item as MatrixElementEntry;
				if (matrixElementEntry != null)
				{
					var matrix = matrixElementEntry.Matrix;
					if (matrix != null)
					{
						if (matrixElementEntry.Row == (int)CommandSelectMatrix.MatricesInStripmap ||
							matrixElementEntry.Column == (int)CommandSelectMatrix.MatricesInStripmap)
						{
							matrix.ResetRemoteControlledLocations();
							matrix.ResetMatrixLocations();
							matricesWithStriopmaps = true;
						}
					}
				}
			}
			if (matricesWithStriopmaps)
			{
				//get the current map based on slotnr and bincode
				for (int i = 0; i < stripmapData.StripmapSizeX; i++)
				{
					for (int j = 0; j < stripmapData.StripmapSizeY; j++)
					{
						var bincodeData = stripmapData.BincodeMatrix[i, j];
						// The bincode is compared with a nullable bin, so a null current bin
						// matches no cell.
						if (bincodeData.IsTested == false && bincodeData.Bincode == _currentBinToTest && _countedNrOfBins < _maxNrOfUnitsToTest)
						{
							MapStripmapXYToMatrices(i, j, stripmapData); //map to area for testmode:
							_countedNrOfBins++;
						}

					}
				}

			}
		}
	}
}
}

/*
 * Describes a grid of cells, with row and column counts and pitches, as a container entry whose
 * children run once for each selected cell. SetCurrentActiveCell checks a zero-based cell and
 * stores it. GetOffset turns that cell into a stage offset, and CalculatePosition adds the offset
 * to the container's move position. So a cell must be selected before positions are computed. When
 * offset-matrix mode is both enabled (OffsetMatrix) and selected (SelectOffsetMatrix), the offset
 * counts and origin replace the plain grid. MatrixElementEntry items find their matrix by sharing
 * its Name, which is why renaming goes through SetName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
	[Serializable]
	public class MatrixEntry : AutomationContainerWithNameAndDescription,
		IAmContainerReference,
		IAmContainer,
		IHaveOffset,
		IAutomationMatrixSettings,
		IAutomationEntryWithPosition,
		IToolToCameraProvider,
		IAutomationEntryWithCellSelection

	{
		public MatrixEntry()
		{
			CommandType = (byte)ENAutomationCommandTypes.DefineMatrix;
		}      

		/// <summary>
		/// Effective row count: OffsetRows while the offset matrix is selected, otherwise Rows;
		/// bounds checks in SetCurrentActiveCell use this value.
		/// </summary>
		[XmlIgnore]
		public int NrRows
		{
			get
			{
				if (SelectOffsetMatrix)
				{
					return OffsetRows;
				}
				return Rows;
			}
		}

      [XmlIgnore]
      public int NrColumns
      {
         get
         {
            if (SelectOffsetMatrix)
            {
               return OffsetCols;
            }
            return Columns;
         }
      }

      /// <summary>
      /// Origin shift of the grid in X; it is 0.0 unless the offset matrix is selected, so a plain
      /// matrix always starts at its initial position.
      /// </summary>
      [XmlIgnore]
      public double Offset_X
      {
         get
         {
            if (SelectOffsetMatrix)
            {
               return OffsetX;
            }
            return 0.0;
         }
      }

      [XmlIgnore]
      public double Offset_Y
      {
         get
         {
            if (SelectOffsetMatrix)
            {
               return OffsetY;
            }
            return 0.0;
         }
      }

      [XmlIgnore]
      public override string TypeName { get { return Resources.Define_matrix; } }

      private int _Columns = 1;
		private int _Rows = 1;
		private bool _selectOffsetMatrix;

      /// <summary>
      /// Turning this on is ignored while OffsetMatrix is false, so it can only become true for a
      /// matrix with offset mode enabled; turning it off is always accepted.
      /// </summary>
      [XmlIgnore]
      public bool SelectOffsetMatrix
      {
         get { return _selectOffsetMatrix; }
         set
         {
            if (_selectOffsetMatrix != value)
            {
               if (OffsetMatrix)
               {
                  _selectOffsetMatrix = value;
                  OnPropertyChanged("SelectOffsetMatrix");
                  return;
               }
               if (!value)
               {
                  _selectOffsetMatrix = value;
                  OnPropertyChanged("SelectOffsetMatrix");
               }
            }
         }
      }
      
      /// <summary>
      /// Sign of the X direction reported by the tester; CorrectedColumnPitch multiplies the pitch
      /// by it so columns advance in the tester's direction.
      /// </summary>
      [XmlIgnore]
		public double ColumnSign => TesterServices.GetColumnSignFromTester(GetTester());


		[XmlIgnore]
		public double CorrectedColumnPitch => ColumnSign*ColumnPitch;

      private Position _InitialPosition;

      public virtual Position InitialPosition
      {
         get { return _InitialPosition; }
         set
         {
            if (_InitialPosition != value)
            {
               _InitialPosition = value;
               OnPropertyChanged("InitialPosition");
            }
         }
      }

      private bool _IsRelativeMove;

      public virtual bool IsRelativeMove
      {
         get { return _IsRelativeMove; }
         set
         {
            if (_IsRelativeMove != value)
            {
               _IsRelativeMove = value;
               OnPropertyChanged("IsRelativeMove");
            }
         }
      }

		public virtual int Columns
		{
			get { return _Columns; }
			set
			{
				_Columns = value;
				OnPropertyChanged("Columns");
			}
		}

		public virtual int Rows
		{
			get { return _Rows; }
			set
			{
				_Rows = value;
				OnPropertyChanged("Rows");
			}
		}

		private double _ColumnPitch;

		public double ColumnPitch
		{
			get { return _ColumnPitch; }
			set
			{
				_ColumnPitch = value;
				OnPropertyChanged("ColumnPitch");
			}
		}

		private double _RowPitch;

		public double RowPitch
		{
			get { return _RowPitch; }
			set
			{
				_RowPitch = value;
				OnPropertyChanged("RowPitch");
			}
		}

		private bool _offsetMatrix;
		public bool OffsetMatrix
		{
			get { return _offsetMatrix; }
			set
			{
				if (_offsetMatrix != value)
				{
					_offsetMatrix = value;
					OnPropertyChanged("OffsetMatrix");
				}
			}
		}

		private double _offsetX;
		public double OffsetX
		{
			get { return _offsetX; }
			set
			{
				if (_offsetX != value)
				{
					_offsetX = value;
					OnPropertyChanged("OffsetX");
				}
			}
		}

		private double _offsetY;
		public double OffsetY
		{
			get { return _offsetY; }
			set
			{
				if (_offsetY != value)
				{
					_offsetY = value;
					OnPropertyChanged("OffsetY");
				}
			}
		}

		private int _offsetRows;
		public int OffsetRows
		{
			get { return _offsetRows; }
			set
			{
				if (_offsetRows != value)
				{
					_offsetRows = value;
					OnPropertyChanged("OffsetRows");
				}
			}
		}

		private int _offsetCols;
		public int OffsetCols
		{
			get { return _offsetCols; }
			set
			{
				if (_offsetCols != value)
				{
					_offsetCols = value;
					OnPropertyChanged("OffsetCols");
				}
			}
		}

      /// <summary>
      /// Without an InitialPosition the incoming position is kept and the cell offset is added as a
      /// relative move; otherwise the stored position is resolved against the fiducial and start
      /// position first, and the offset is added to that.
      /// </summary>
      public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
		{
			if (InitialPosition == null)
			{
				return PositionWithIsRelative.Add(CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative), new PositionWithIsRelative(GetOffset(), true),false);
			}
		   var p1 = CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(InitialPosition, IsRelativeMove), fiducialposition, calculatedstartpos);
		   return PositionWithIsRelative.Add(p1, new PositionWithIsRelative(GetOffset(), true), true);
		}

		public string OriginalName { get { return Name; } }

      /// <summary>
      /// An absolute InitialPosition takes precedence over the inherited start position; a relative
      /// one does not.
      /// </summary>
      public override Position GetStartPosition()
      {
         if (InitialPosition!=null && !IsRelativeMove)
         {
            return InitialPosition;
         }
         return base.GetStartPosition();
      }

      public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight=true, bool error = false)
		{
			
		}

      /// <summary>
      /// Moves only when an InitialPosition is set: the parent is brought to tool position, the
      /// move is computed for the indexed entry and driven at the run's MaxSpeed. The indexed entry
      /// is cleared in every case.
      /// </summary>
      public override void MoveTo(IndexedAutomationEntry indexedentry)
      {
         SetIndexedAutomationEntry(indexedentry);
         var tester = GetTester();
         var rs= GetActiveRunSettings();
         if (InitialPosition != null)
         {
            Parent.ToolPosition(false);
            var pp = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            if (pp!=null)
            {
               TesterServices.GotoPosition(tester, rs, Parent.EasyAutomation, this, pp,
                  rs.MaxSpeed);
            }
         }
         ClearIndexedAutomationEntry();
      }

		/// <summary>
		/// Null or empty yields null. Otherwise newlines become regex alternation, e.g. "A\nB"
		/// becomes "A|B".
		/// </summary>
		public static string CreateFilterPostFix(string postfix)
		{
			if (string.IsNullOrEmpty(postfix))
			{
				return null;
			}
			// el'cheapo: if there's \n in the string, replace them with a | pipe symbol to use as regex to support separated terms
			return postfix.Replace("\n","|");
		}

		/// <summary>
		/// Removes this matrix's own name from the parent's taken names, so keeping the current
		/// name is not reported as a clash.
		/// </summary>
		public IEnumerable<string> UnavailableNames { get { return GetParent().GetUnavailableNames().Where(n => n != Name).ToList(); } }

		public override string ToString()
		{
			// The offset part reports OffsetCols as X and OffsetRows as Y, mirroring how Columns
			// and Rows are shown.
			var matrix = OffsetMatrix ? string.Format(", Offset matrix, X {0}, Y {1}", OffsetCols, OffsetRows) : "";
			return string.Format("Set matrix entry, name: '{0}', X {1}, Y {2}{3}", Name, Columns, Rows, matrix);
		}

		/// <summary>
		/// Looks first among the parent's entries for elements with this matrix's name and falls
		/// back to the whole automation. Returns null when there is no automation, and may return
		/// an empty list.
		/// </summary>
		public List<MatrixElementEntry> GetMatrixElements()
		{
			var result = Parent.AutomationEntries.OfType<MatrixElementEntry>().Where(e => e.Name == Name).ToList();
			if (result?.Count > 0)
			{
				return result;
			}
			var automation = GetAutomation();
			if (automation == null) return null;
			return automation.AutomationEntries.OfType<MatrixElementEntry>().Where(e => e.Name == Name).ToList();
		}

		public AutomationEntryContainer GetContainer()
		{
			return this;
		}

		public bool IsFiducial()
		{
			return false;
		}

		public bool SupportsAdd()
		{
			return true;
		}

		public void PrepareContainer(Position pos)
		{
			if (pos == null)
			{
				SetStartPosition(Parent.GetToolPosition());
			}
			else
			{
				SetStartPosition(pos);
			}
		}

      public override int GetNrOfRepeats()
      {
         return 0;
      }

      /// <summary>
      /// Sums the repeats of all matrix elements that reference this name and scales that by the
      /// inherited count, plus one for the matrix itself; e.g. elements with 3 and 4 repeats and a
      /// base of 2 give 1 + 7*2 = 15.
      /// </summary>
      public override int GetNrOfExecutions()
      {
         var nrMatrixElements = ((AutomationEntryContainer)GetAutomation()).GetEntriesOfType<MatrixElementEntry>()
            .Where(entry => entry.Name == Name).ToList().Sum(e => e.GetNrOfRepeats());
         return 1 + nrMatrixElements * base.GetNrOfExecutions();
      }

      public override bool SupportEditAction
		{
			get { return false; }
		}

		public override bool SupportEditRefresh
		{
			get { return true; }
		}

      public override bool SupportEditMove
      {
         get { return true; }
      }

      public virtual string SetCurrentRepeatNr(int repeatNr)
      {
         return null;
      }

      /// <summary>
      /// Nothing happens when there is no tool position. In relative mode the refreshed delta is
      /// added onto the existing InitialPosition, or becomes it when none is set; in absolute mode
      /// the tool position replaces it.
      /// </summary>
      public override void Refresh(IndexedAutomationEntry indexedentry)
      {
         Position toolpos = GetToolPosition();
         if (toolpos != null)
         {
            if (IsRelativeMove)
            {
               var calcpos = CalculateMoveHelpersForIndexedItems.RefreshPosition(indexedentry, toolpos);
               if (calcpos != null)
               {
                  if (InitialPosition == null)
                  {
                     InitialPosition = calcpos;
                  }
                  else
                  {
                     InitialPosition = Position.Add(InitialPosition, calcpos);
                  }

               }
            }
            else
            {
               InitialPosition = toolpos;
            }
         }
      }

      public void ResetRepeatNr()
		{
		}

		public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException a)
		{
			return false;
		}

		/// <summary>
		/// Example: ColumnSign -1, Offset_X 2, active column 3, ColumnPitch 1.5 gives
		/// CorrectedColumnPitch -1.5 and x = -2 + 3*(-1.5) = -6.5. Likewise Offset_Y 0, active row
		/// 2, RowPitch 1 gives y = 2; z and p stay 0.
		/// </summary>
		public virtual Position GetOffset()
		{
			var offset = new Position
			{
				x = ColumnSign* Offset_X + CurrentActiveColumn* CorrectedColumnPitch,
				y = Offset_Y + CurrentActiveRow* RowPitch,
				z = 0,
				p = 0
			};
			// A log message is written whenever the computed offset differs from
			// _rememberedoffsetpos.
			if (!_rememberedoffsetpos.Equals(offset))
			{
				SetLogAutomationMessage(string.Format("Matrix {0}, Offset X,Y {1},{2}; active x,y {3},{4}, x,y pitch {5},{6}",
					Name,
					Offset_X.ToString(CultureInfo.InvariantCulture),
					Offset_Y.ToString(CultureInfo.InvariantCulture),
					CurrentActiveColumn,
					CurrentActiveRow,
					CorrectedColumnPitch.ToString(CultureInfo.InvariantCulture),
					RowPitch.ToString(CultureInfo.InvariantCulture)));
			}
			return offset;
		}

		/// <summary>
		/// Uses the stored Columns and Rows counts, not NrColumns/NrRows; e.g. 4 columns at pitch 2
		/// with sign 1 and no offset give x = 8.
		/// </summary>
		public virtual Position GetMaxOffset()
		{
			return new Position
			{
				x = ColumnSign * Offset_X + Columns * CorrectedColumnPitch,
				y = Offset_Y + Rows * RowPitch,
				z = 0,
				p = 0
			};
		}

		/// <summary>
		/// Zero-based indices of the selected cell; they are changed only through
		/// SetCurrentActiveCell, and GetOffset and the postfix methods read them.
		/// </summary>
		internal int CurrentActiveColumn;
		internal int CurrentActiveRow;

		public void GetMatrixParameters(out int rows, out int cols, out double offsetx, out double offsety)
		{
			rows = NrRows;
			cols = NrColumns;
			offsetx = OffsetX;
			offsety = OffsetY;
		}

		/// <summary>
		/// Indices are zero-based, so x equal to NrColumns already fails; messages show x + 1 and y
		/// + 1. Both axes are checked together first so one exception reports both overflows. The
		/// cell is stored only after all checks pass.
		/// </summary>
		public virtual void SetCurrentActiveCell(int x, int y)
		{
			string sapphire142Warning = "Please check the automation recipe. When the automation has been triggered from remote, the E142 mapdata returned from the remote computer (containing a detailed list of the units to test) might not match the layout definitions of the automation recipe. ";
			if (x >= NrColumns && y >= NrRows)
			{
				throw new RunAutomationException(sapphire142Warning +
															string.Format("The current (X,Y) values ({0},{1}) exceed the maximum (X,Y) of ({2},{3}). Please check the Use Matrix entries for the matrix named {4} for incorrect values!", x + 1, y + 1, NrColumns, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
			}
			if (x >= NrColumns)
			{
				throw new RunAutomationException(sapphire142Warning +
															string.Format("The current X value {0} exceeds the current number maximum of {1}. Please check the Use Matrix entries for the matrix named {2} for incorrect values!", x + 1, NrColumns, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
			}
			if (y >= NrRows)
			{
				throw new RunAutomationException(sapphire142Warning +
					string.Format("The current Y value {0} exceeds the current number maximum Y value of {1}. Please check the Use Matrix entries for the matrix named {2} for incorrect values!", y + 1, NrRows, Name), AutomationApplicationErrors.MatrixElementsOutsideBounds);
			}
			CurrentActiveColumn = x;
			CurrentActiveRow = y;
		}

      /// <summary>
      /// Appends to the inherited postfix, so nested matrices chain their parts; e.g. an empty
      /// base, offset selected, column 2, row 0 give "o:1c:2r:0".
      /// </summary>
      public override string GetCurrentCellPostfix()
      {
         var s = base.GetCurrentCellPostfix();
         // add matrix offset flag to postfix
         var offsetMatrixFlag = SelectOffsetMatrix ? "1" : "0";
         return string.Format("{0}o:{1}c:{2}r:{3}", s, offsetMatrixFlag, CurrentActiveColumn, CurrentActiveRow);
      }

      /// <summary>
      /// Appends "Name|column|row|", e.g. "M1|2|0|", after the inherited text.
      /// </summary>
      public override string GetCurrentCellAndMatrixPostfix()
      {
         var s = base.GetCurrentCellAndMatrixPostfix();
         return string.Format("{0}{1}|{2}|{3}|", s, Name, CurrentActiveColumn, CurrentActiveRow);
      }

      /// <summary>
      /// Adds this matrix's cell after the cells collected by the inherited call, so the list runs
      /// in nesting order.
      /// </summary>
      public override IList<System.Drawing.Point> GetCurrentMatrixElementNested()
      {
         var m = base.GetCurrentMatrixElementNested();
         m.Add(new System.Drawing.Point(CurrentActiveColumn, CurrentActiveRow));
         return m;
      }

      /// <summary>
      /// The referencing elements are collected before Name changes because the filter matches the
      /// old name; after the rename the query would no longer find them. The known-names registry
      /// is updated so the old name is freed and the new one reserved.
      /// </summary>
      public void SetName(string newName)
      {
         if (newName != Name)
         {
            // update all references to the matrix name
            var oldReferencingEntries = ((AutomationEntryContainer) GetAutomation()).GetEntriesOfType<MatrixElementEntry>().Where(entry => entry.Name == Name).ToList();
            RemoveNameFromKnownNames(Name);
            Name = newName;
            AddNameToKnownNames(newName);
            foreach (var entry in oldReferencingEntries)
            {
               entry.Name = newName;
            }
         }
      }

      public void GetPosition(out Position position, out bool isrelative)
      {
         position = InitialPosition;
         isrelative = IsRelativeMove;
      }

      public void SetPosition(Position position, bool isrelative)
      {
         InitialPosition = position;
         IsRelativeMove = isrelative;
      }

      public void SetIsRelative(bool isrelative)
      {
         IsRelativeMove = isrelative;
      }
      public bool CanCalculatePosition()
      {
         return false;
      }

      public bool IsContainer()
      {
         return true;
      }

      /// <summary>
      /// Reference value compared against each new offset in GetOffset; it starts as a default
      /// Position.
      /// </summary>
      private Position _rememberedoffsetpos=new Position();


      /// <summary>
      /// Returns null while the tester is at tool position. If a fiducial entry exists and the
      /// stage sits at its camera position, that entry computes the offset. Otherwise the tester's
      /// sensor-specific offset for the current stage position is used.
      /// </summary>
      public BaseXYZVector GetToolToCameraOffset(Position calcpos)
      {
         var t = GetTester();
         if (t.IsAtToolPosition)
         {
            return null;
         }
         var sf = FindFiducialEntry();
         if ((sf != null) && (t.CurrentStagePosition == sf.FiducialCameraPosition))
         {
            return sf.GetToolToCameraOffset(calcpos);
         }
         return t.GetSensorSpecificOffsetFromToolToCameraAccurate(t.CurrentStagePosition, calcpos);
      }
   }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace AutomationModel
{
    /// <summary>
    /// The whole object graph, including both storage lists, must stay serializable for this
    /// attribute to work.
    /// </summary>
    [Serializable]
    public class RunStorage: WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
    {
        public RunStorage()
        {

        }
        private int _runNr;
        /// <summary>Run number - incremened after every valid automation run</summary>
        public int RunNr
        {
            get { return _runNr; }
            set
            {
                // Each setter raises PropertyChanged only when the value really changes, so
                // writing the same run number again does not refresh bound views. The same holds
                // for the other scalar properties.
                if (_runNr != value)
                {
                    _runNr = value;
                    OnPropertyChanged("RunNr");
                }
            }
        }

        private int _totalNrMeasurements;
        /// <summary>Total number of measurement points done in run</summary>
        public int TotalNrMeasurements
        {
            get { return _totalNrMeasurements; }
            set
            {
                if (_totalNrMeasurements != value)
                {
                    _totalNrMeasurements = value;
                    OnPropertyChanged("TotalNrMeasurements");
                }
            }
        }

        private int _totalNrFailedMeasLastRun;
        /// <summary>Total number of failed measurement points in * last * run</summary>
        public int TotalNrFailedMeasLastRun
        {
            get { return _totalNrFailedMeasLastRun; }
            set
            {
                if (_totalNrFailedMeasLastRun != value)
                {
                    _totalNrFailedMeasLastRun = value;
                    OnPropertyChanged("TotalNrFailedMeasLastRun");
                }
            }
        }

        /// <summary>
        /// Both monitors start visible, so a new instance shows them until they are switched off.
        /// </summary>
        private bool _showFiducialMonitor = true;
        /// <summary>set to true to show fiducial monitor</summary>
        public bool ShowFiducialMonitor
        {
            get { return _showFiducialMonitor; }
            set
            {
                if (_showFiducialMonitor != value)
                {
                    _showFiducialMonitor = value;
                    OnPropertyChanged("ShowFiducialMonitor");
                }
            }
        }

        private bool _showTestImageProcessingMonitor = true;
        /// <summary>set to true to show Test pattern identification (image processing test) monitor</summary>
        public bool ShowTestImageProcessingMonitor
        {
            get { return _showTestImageProcessingMonitor; }
            set
            {
                if (_showTestImageProcessingMonitor != value)
                {
                    _showTestImageProcessingMonitor = value;
                    OnPropertyChanged("ShowTestImageProcessingMonitor");
                }
            }
        }

        private bool _automationAborted;
        ///<summary>True if automation has been aborted</summary>
        public bool AutomationAborted
        { 
            get { return _automationAborted; }
            set
            {
                if (_automationAborted != value)
                {
                    _automationAborted = value;
                    OnPropertyChanged("AutomationAborted");
                }
            }
        }


        private List<MatrixStorage> _matrixStorage = new List<MatrixStorage>();
        /// <summary>get/set the aggregated matrix storage</summary>
        public List<MatrixStorage> MatrixStorage
        {
            get
            {
                return _matrixStorage;
            }
            set
            {
                // A null assignment is silently ignored, so the list is never null and lookups
                // need no null guard. No change notification is raised here, so bound views are
                // not told when the list is replaced.
                if (value != null)
                {
                    _matrixStorage = value;
                }
            }
        }
        /// <summary>If the <paramref name="name"/> is found in our <see cref="MatrixStorage"/> list then the appropriate <see cref="MatrixStorage"/> is returned, otherwise null</summary>
        public MatrixStorage GetStorageForMatrix(string name)
        {
            if (MatrixStorage != null)
            {
                // Match is exact and ordinal on MatrixName, so names differing only in case count
                // as different. The first match wins when names repeat, and a null name matches
                // only entries whose MatrixName is null.
                return MatrixStorage.Find(m => m.MatrixName == name);
            }
            else
                return null;
        }

        private List<NestedMatrixStorage> _nestedMatrixStorage = new List<NestedMatrixStorage>();
        /// <summary>get/set the aggregated nested matrix storage</summary>
        public List<NestedMatrixStorage> NestedMatrixStorage
        {
            get
            {
                return _nestedMatrixStorage;
            }
            set
            {
                // Same rule as MatrixStorage: null is ignored and no change notification is
                // raised.
                if ( value != null )
                {
                    _nestedMatrixStorage = value;
                }
            }
        }
        /// <summary>If the <paramref name="name"/> is found in our <see cref="NestedMatrixStorage"/> list then the appropriate <see cref="NestedMatrixStorage"/> is returned. If not,
        /// then a new storage is created and added to the list and returned
        /// </summary>
        public NestedMatrixStorage GetStorageForNestedMatrices(string name)
        {
            // Unlike GetStorageForMatrix, this never returns null: a missing name adds a new
            // entry, so even a read-only lookup with a mistyped name grows the list.
            NestedMatrixStorage ms =
                NestedMatrixStorage.FirstOrDefault(m => m.MatrixName == name);
            if (ms== null)
            {
                // MatrixName is set on creation so the next call with the same name finds this
                // entry instead of adding another.
                ms = new NestedMatrixStorage() { MatrixName = name };
                NestedMatrixStorage.Add(ms);
            }
            return ms;
        }

    }
}

using System;
using System.Globalization;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An error in the main window's error lists: when it happened, its text and exception, its
    /// error number and severity, and how often an equal error happened.
    /// </summary>
    public class BaseError : SimpleINotifyPropertyChangedImplementation
    {
        private DateTime _timeStamp;
        private int _number = 1;
        private bool _isResolved;

        /// <summary>
        /// When the error happened last.
        /// </summary>
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                if (_timeStamp != value)
                {
                    _timeStamp = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ErrorString { get; set; }

        public Exception Ex { get; set; }

        /// <summary>
        /// The number of the error (category and code) of the program's own exceptions; null for others.
        /// </summary>
        public string CombinedErrorNumber { get; set; }

        public ErrorSeverity ErrorSeverity { get; set; }

        /// <summary>
        /// How often the error happened.
        /// </summary>
        public int Number
        {
            get { return _number; }
            private set
            {
                if (_number != value)
                {
                    _number = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True when the error can be resolved (it comes from a <see cref="ResolvableException"/>) and
        /// has not been resolved yet.
        /// </summary>
        public bool IsResolvable => Ex is ResolvableException && !IsResolved;

        /// <summary>
        /// True once resolving succeeded.
        /// </summary>
        public bool IsResolved
        {
            get { return _isResolved; }
            private set
            {
                if (_isResolved != value)
                {
                    _isResolved = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsResolvable));
                }
            }
        }

        /// <summary>
        /// When the other error is equal to this one (same error number, text and exception type),
        /// counts it here (taking its time) and returns true.
        /// </summary>
        public bool IncrementNumberIfEqual(BaseError other)
        {
            if (other == null
                || other.CombinedErrorNumber != CombinedErrorNumber
                || other.ErrorString != ErrorString
                || other.Ex?.GetType() != Ex?.GetType())
            {
                return false;
            }
            Number++;
            TimeStamp = other.TimeStamp;
            return true;
        }

        /// <summary>
        /// Lets the exception resolve the error, with the window as owner of what it shows; errors that
        /// cannot be resolved are left as they are.
        /// </summary>
        public void Resolve(Window parent)
        {
            if (IsResolvable && ((ResolvableException)Ex).Resolve(parent))
            {
                IsResolved = true;
            }
        }

        /// <summary>
        /// Shows the error with its details to the operator.
        /// </summary>
        public void MessageBoxShow(Window owner)
        {
            Utils.MessageBoxImpl.MessageBoxShow(owner, ToString() + Environment.NewLine + Environment.NewLine + Utils.ExceptionToString(Ex),
                CombinedErrorNumber ?? ErrorSeverity.ToString(), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        /// <summary>
        /// The error as one entry of the error file: time, count, number, severity and text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} ({1}x) [{2}] {3}: {4}",
                TimeStamp, Number, CombinedErrorNumber, ErrorSeverity, ErrorString);
        }
    }
}

/*
 * Two row models expose measurement values as bindable properties. Each setter stores the new
 * value and then raises PropertyChanged with that property's name, so a subscribed listener
 * re-reads only that column. DataGridItemAmpl holds amplitude-point columns. DataGridItemGFC adds
 * Frequency and separate MinusNonLine and PlusNonLine columns. Both start with empty strings and
 * false flags, and both keep IsPhantom as a plain auto-property outside the notification scheme.
 */
using System.ComponentModel;

namespace ReportsTemplatesWorks
{
    /// <summary>
    /// Row for one amplitude point; every column except the out-of-range flag is text held as
    /// given, with no parsing or checking done here.
    /// </summary>
    public class DataGridItemAmpl : INotifyPropertyChanged
    {
        private string _Amplitude;
        private string _NonLine;
        private string _Tolerance;
        private string _Delay;
        private string _ValuesRange;
        private string _MeasuredValue;
        private bool _IsMeasuredOutOfRange;

        public string Amplitude
        {
            get { return _Amplitude; }
            set
            {
                _Amplitude = value;
                // The string passed must equal the property name exactly, because listeners match
                // on it; renaming the property without this string leaves that column
                // un-refreshed.
                OnPropertyChanged("Amplitude");
            }
        }

        public string NonLine
        {
            get { return _NonLine; }
            set
            {
                _NonLine = value;
                OnPropertyChanged("NonLine");
            }
        }

        public string Tolerance
        {
            get { return _Tolerance; }
            set
            {
                _Tolerance = value;
                OnPropertyChanged("Tolerance");
            }
        }

        public string Delay
        {
            get { return _Delay; }
            set
            {
                _Delay = value;
                OnPropertyChanged("Delay");
            }
        }

        public string ValuesRange
        {
            get { return _ValuesRange; }
            set
            {
                _ValuesRange = value;
                OnPropertyChanged("ValuesRange");
            }
        }

        public string MeasuredValue
        {
            get { return _MeasuredValue; }
            set
            {
                _MeasuredValue = value;
                OnPropertyChanged("MeasuredValue");
            }
        }

        /// <summary>
        /// Stored as given; nothing in this class compares MeasuredValue with ValuesRange to derive
        /// it.
        /// </summary>
        public bool IsMeasuredOutOfRange
        {
            get { return _IsMeasuredOutOfRange; }
            set
            {
                _IsMeasuredOutOfRange = value;
                OnPropertyChanged("IsMeasuredOutOfRange");
            }
        }

        /// <summary>
        /// Auto-property: assigning it raises no PropertyChanged, so a listener only sees a new
        /// value when it reads the row again.
        /// </summary>
        public bool IsPhantom { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call skips raising when nobody has subscribed; handlers run on the
        /// setter's thread before the setter returns.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backing fields are written directly rather than through the properties, so construction
        /// raises no PropertyChanged; empty strings keep the columns blank instead of null.
        /// </summary>
        public DataGridItemAmpl()
        {
            _Amplitude = "";
            _NonLine = "";
            _Tolerance = "";
            _Delay = "";
            _ValuesRange = "";
            _MeasuredValue = "";
            _IsMeasuredOutOfRange = false;
        }
    }

    /// <summary>
    /// Row for one GFC point, using the same notify-on-every-set pattern as DataGridItemAmpl.
    /// </summary>
    public class DataGridItemGFC : INotifyPropertyChanged
    {
        private string _Frequency;
        private string _Amplitude;
        private string _MinusNonLine;
        private string _PlusNonLine;
        private string _Delay;
        /// <summary>
        /// Unlike DataGridItemAmpl, Tolerance here is a true/false flag, not text.
        /// </summary>
        private bool _Tolerance;
        private string _MeasuredValue;
        private bool _IsMeasuredOutOfRange;

        public string Frequency
        {
            get { return _Frequency; }
            set
            {
                _Frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        public string Amplitude
        {
            get { return _Amplitude; }
            set
            {
                _Amplitude = value;
                OnPropertyChanged("Amplitude");
            }
        }

        public string MinusNonLine
        {
            get { return _MinusNonLine; }
            set
            {
                _MinusNonLine = value;
                OnPropertyChanged("MinusNonLine");
            }
        }

        public string PlusNonLine
        {
            get { return _PlusNonLine; }
            set
            {
                _PlusNonLine = value;
                OnPropertyChanged("PlusNonLine");
            }
        }

        public string Delay
        {
            get { return _Delay; }
            set
            {
                _Delay = value;
                OnPropertyChanged("Delay");
            }
        }

        /// <summary>
        /// Raises the notification on every assignment, including when the same value is set again.
        /// </summary>
        public bool Tolerance
        {
            get { return _Tolerance; }
            set
            {
                _Tolerance = value;
                OnPropertyChanged("Tolerance");
            }
        }

        public string MeasuredValue
        {
            get { return _MeasuredValue; }
            set
            {
                _MeasuredValue = value;
                OnPropertyChanged("MeasuredValue");
            }
        }

        public bool IsMeasuredOutOfRange
        {
            get { return _IsMeasuredOutOfRange; }
            set
            {
                _IsMeasuredOutOfRange = value;
                OnPropertyChanged("IsMeasuredOutOfRange");
            }
        }

        /// <summary>
        /// As in DataGridItemAmpl, not part of the notifications.
        /// </summary>
        public bool IsPhantom { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets backing fields directly, so no events fire while the row is built.
        /// </summary>
        public DataGridItemGFC()
        {
            _Frequency = "";
            _Amplitude = "";
            _MinusNonLine = "";
            _PlusNonLine = "";
            _Delay = "";
            _Tolerance = false;
            _MeasuredValue = "";
            _IsMeasuredOutOfRange = false;
        }
    }
}

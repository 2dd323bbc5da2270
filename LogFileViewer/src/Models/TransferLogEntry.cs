/*
 * Holds one transfer record as bindable properties. Each setter stores a new value and raises
 * PropertyChanged only when it differs from the old one, naming the property by a string literal.
 * Display and format attributes keep Index and SubstrateID out of generated columns and format the
 * two times. XOffset and YOffset change only when CalculateXYOffset runs, so it must be called
 * after EccentricityAngle and EccentricityMagnitude are set.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls;

namespace LogFileViewer.Models
{
    public class TransferLogEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers run on whatever thread calls the setter; nothing here switches to the UI
        /// dispatcher.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for subscribers first, because invoking a null event would throw.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties

        /// <summary>
        /// AutoGenerateField = false asks grids that build columns from data annotations to leave
        /// this property out; it stays bindable.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public long Index 
        {
            get
            {
                return _index;
            }

            set
            {
                if (_index != value)
                {
                    _index = value;
                    // The string must equal the property name exactly, or bound controls will not
                    // refresh; renaming the property means changing it here too.
                    NotifyPropertyChanged("Index");
                }
            }
        }

        /// <summary>
        /// Shown as four-digit year, month and day, then 24-hour hours, minutes and seconds.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}")]
        public DateTime StartTime
        {
            get
            {
                return _start;

            }

            set
            {
                if (_start != value)
                {
                    _start = value;
                    NotifyPropertyChanged("StartTime");
                }
            }
        }

        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}")]
        public DateTime EndTime
        {
            get
            {
                return _end;

            }

            set
            {
                if (_end != value)
                {
                    _end = value;
                    NotifyPropertyChanged("EndTime");
                }
            }
        }

        /// <summary>
        /// Duration is stored on its own. Setting StartTime or EndTime does not recompute it, so
        /// the three agree only if the writer sets them to agree.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _duration;

            }

            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        
        [Display(AutoGenerateField = false)]
        public string SubstrateID
        {
            get
            {
                return _substrateID;

            }

            set
            {
                // Strings compare by value, so assigning an equal string, or null over null,
                // raises nothing.
                if (_substrateID != value)
                {
                    _substrateID = value;
                    NotifyPropertyChanged("SubstrateID");
                }
            }
        }

        public string Source
        {
            get
            {
                return _source;

            }

            set
            {
                if (_source != value)
                {
                    _source = value;
                    NotifyPropertyChanged("Source");
                }
            }
        }

        /// <summary>
        /// Slots are 0 until set; as ints they have no separate unset value.
        /// </summary>
        public int SourceSlot
        {
            get
            {
                return _sourceSlot;

            }

            set
            {
                if (_sourceSlot != value)
                {
                    _sourceSlot = value;
                    NotifyPropertyChanged("SourceSlot");
                }
            }
        }

        public string Destination
        {
            get
            {
                return _destn;

            }

            set
            {
                if (_destn != value)
                {
                    _destn = value;
                    NotifyPropertyChanged("Destination");
                }
            }
        }

        public int DestinationSlot
        {
            get
            {
                return _destnSlot;

            }

            set
            {
                if (_destnSlot != value)
                {
                    _destnSlot = value;
                    NotifyPropertyChanged("DestinationSlot");
                }
            }
        }

        public string ErrorCode
        {
            get
            {
                return _errorCode;

            }

            set
            {
                if (_errorCode != value)
                {
                    _errorCode = value;
                    NotifyPropertyChanged("ErrorCode");
                }
            }
        }

        public float EccentricityAngle
        {
            get
            {
                return _eccentricityAngle;

            }

            set
            {
                // This is plain float inequality. NaN never equals itself, so assigning NaN raises
                // PropertyChanged every time, even when NaN is already stored.
                if (_eccentricityAngle != value)
                {
                    _eccentricityAngle = value;
                    NotifyPropertyChanged("EccentricityAngle");
                }
            }
        }

        /// <summary>
        /// RawAngle and EccentricityAngle are independent: neither setter changes the other, and
        /// only EccentricityAngle feeds the offsets.
        /// </summary>
        public int RawAngle
        {
            get
            {
                return _rawAngle;

            }

            set
            {
                if (_rawAngle != value)
                {
                    _rawAngle = value;
                    NotifyPropertyChanged("RawAngle");
                }
            }
        }

        public float EccentricityMagnitude
        {
            get
            {
                return _eccentricityMagnitude;

            }

            set
            {
                if (_eccentricityMagnitude != value)
                {
                    _eccentricityMagnitude = value;
                    NotifyPropertyChanged("EccentricityMagnitude");
                }
            }
        }

        /// <summary>
        /// Like RawAngle, this is kept apart from EccentricityMagnitude, which alone feeds
        /// CalculateXYOffset.
        /// </summary>
        public int RawMagnitude
        {

            get
            {
                return _rawMagnitude;

            }

            set
            {
                if (_rawMagnitude != value)
                {
                    _rawMagnitude = value;
                    NotifyPropertyChanged("RawMagnitude");
                }
            }
        }

        /// <summary>
        /// Scales degrees by PI/180; for example, 90 gives about 1.5708 and 180 gives PI.
        /// </summary>
        private double DegreeToRadian(double angle)
        {
            return (Math.PI * angle / 180.0);
        }

        /// <summary>
        /// The angle is measured from the Y axis: cosine gives YOffset and sine gives XOffset. For
        /// angle 0 and magnitude 2, YOffset is 2 and XOffset is 0. For angle 90, XOffset is 2 and
        /// YOffset is only a rounding residue near zero. Each offset raises its own PropertyChanged
        /// when it changes.
        /// </summary>
        public void CalculateXYOffset()
        {
            double radians = DegreeToRadian(this.EccentricityAngle);
            this.YOffset = (float)(Math.Cos(radians) * this.EccentricityMagnitude);
            this.XOffset = (float)(Math.Sin(radians) * this.EccentricityMagnitude);
        }

        public float XOffset
        {
            get
            {
                return _xOffset;

            }

            // The setter is private, so outside code can change the offsets only by calling
            // CalculateXYOffset.
            private set
            {
                if (_xOffset != value)
                {
                    _xOffset = value;
                    NotifyPropertyChanged("XOffset");
                }
            }
        }

        public float YOffset
        {
            get
            {
                return _yOffset;

            }

            private set
            {
                if (_yOffset != value)
                {
                    _yOffset = value;
                    NotifyPropertyChanged("YOffset");
                }
            }
        }

        public int AverageCCDReading
        {
            get
            {
                return _averageCCDReading;

            }

            set
            {
                if (_averageCCDReading != value)
                {
                    _averageCCDReading = value;
                    NotifyPropertyChanged("AverageCCDReading");
                }
            }
        }

        public bool RescanRequired
        {
            get
            {
                return _rescanRequired;

            }

            set
            {

                if (_rescanRequired != value)
                {

                    _rescanRequired = value;
                    NotifyPropertyChanged("RescanRequired");
                }
            }
        }

        public bool AlignerUsed
        {

            get
            {
                return _alignerUsed;

            }

            set
            {

                if (_alignerUsed != value)
                {

                    _alignerUsed = value;
                    NotifyPropertyChanged("AlignerUsed");
                }
            }
        }

        public int JobID
        {

            get
            {

                return _jobID;

            }

            set
            {

                if (_jobID != value)
                {
                    _jobID = value;
                    NotifyPropertyChanged("JobID");
                }
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Until they are set, strings are null, numbers 0, bools false and the times
        /// DateTime.MinValue, and no PropertyChanged is raised for these defaults.
        /// </summary>
        private long _index;
        private DateTime _start;
        private DateTime _end;
        private TimeSpan _duration;
        private string _substrateID;
        private string _source;
        private int _sourceSlot;
        private string _destn;
        private int _destnSlot;
        private string _errorCode;
        private float _eccentricityAngle;
        private int _rawAngle;
        private float _eccentricityMagnitude;
        private int _rawMagnitude;
        private float _xOffset;
        private float _yOffset;
        private int _averageCCDReading;
        private bool _rescanRequired;
        private bool _alignerUsed;
        private int _jobID;
        #endregion
    }
}

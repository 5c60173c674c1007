/*
 * Edits a table of sixteen holiday entries held on a device reached over a USB serial link; each
 * entry has a start month, a start day, a duration and an enable point. The constructor resolves
 * the point names to ids and binds each field to a device point object or to a hidden placeholder,
 * then starts a read. When that read's ReadDone arrives, the display dates are built and change
 * tracking is switched on. Editing a HolNDate writes month and day back into the point objects and
 * marks HasChanges, which enables Save; Save writes every resolved id in one call. _viewLoaded
 * gates all change tracking, so the steps around it have to stay in a fixed order.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using BelroLia.UI.Communications.Serial.UsbSerial;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;


namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Shares _activePoints, _analogObjList and _multistateObjList with its base class. LoadData
    /// fills the two lists with only the points the device reports, and every later step works over
    /// those lists: the analog error scan, the value-change subscriptions and the read/write
    /// visibility. Placeholders therefore never take part in those steps. The five event-aggregator
    /// subscriptions made in the constructor are removed in Dispose, so Dispose must be called when
    /// the screen goes away.
    /// </summary>
    public class HolidayViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Holds the enable point objects in holiday order, skipping holidays whose enable point
        /// the device does not report. OnAddHoliday1Execute walks this list to find the first free
        /// slot, so the Add calls in LoadData decide which holiday is switched on first.
        /// </summary>
        private readonly List<MultistateObj> _enableObjList = new List<MultistateObj>();
        /// <summary>
        /// Serial link used for every read and write on this screen. It is passed in through the
        /// constructor, and Dispose does not close it.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Point names come in groups of four per holiday (month, day, duration, enable), sixteen
        /// groups in all. LoadData looks each name up in _activePoints by the same string, so a
        /// name the device does not report leaves that field as a hidden placeholder.
        /// </summary>
        private readonly List<string> _dataPoints = new List<string>
        {
            "HOLSTARTMONTH1",
            "HOLSTARTDAY1"  ,
            "HOLDURATION1"  ,
            "HOLENABLE1"    ,
            "HOLSTARTMONTH2",
            "HOLSTARTDAY2"  ,
            "HOLDURATION2"  ,
            "HOLENABLE2"    ,
            "HOLSTARTMONTH3",
            "HOLSTARTDAY3"  ,
            "HOLDURATION3"  ,
            "HOLENABLE3"    ,
            "HOLSTARTMONTH4",
            "HOLSTARTDAY4"  ,
            "HOLDURATION4"  ,
            "HOLENABLE4"    ,
            "HOLSTARTMONTH5",
            "HOLSTARTDAY5"  ,
            "HOLDURATION5"  ,
            "HOLENABLE5"    ,
            "HOLSTARTMONTH6",
            "HOLSTARTDAY6"  ,
            "HOLDURATION6"  ,
            "HOLENABLE6"    ,
            "HOLSTARTMONTH7",
            "HOLSTARTDAY7"  ,
            "HOLDURATION7"  ,
            "HOLENABLE7"    ,
            "HOLSTARTMONTH8",
            "HOLSTARTDAY8"  ,
            "HOLDURATION8"  ,
            "HOLENABLE8"    ,
            "HOLSTARTMONTH9",
            "HOLSTARTDAY9"  ,
            "HOLDURATION9"  ,
            "HOLENABLE9"    ,
            "HOLSTARTMONTH10",
            "HOLSTARTDAY10"  ,
            "HOLDURATION10"  ,
            "HOLENABLE10"    ,
            "HOLSTARTMONTH11",
            "HOLSTARTDAY11"  ,
            "HOLDURATION11"  ,
            "HOLENABLE11"    ,
            "HOLSTARTMONTH12",
            "HOLSTARTDAY12"  ,
            "HOLDURATION12"  ,
            "HOLENABLE12"    ,
            "HOLSTARTMONTH13",
            "HOLSTARTDAY13"  ,
            "HOLDURATION13"  ,
            "HOLENABLE13"    ,
            "HOLSTARTMONTH14",
            "HOLSTARTDAY14"  ,
            "HOLDURATION14"  ,
            "HOLENABLE14"    ,
            "HOLSTARTMONTH15",
            "HOLSTARTDAY15"  ,
            "HOLDURATION15"  ,
            "HOLENABLE15"    ,
            "HOLSTARTMONTH16",
            "HOLSTARTDAY16"  ,
            "HOLDURATION16"  ,
            "HOLENABLE16"
        };
        /// <summary>
        /// Resolved by a second CreatePointList call whose returned list is not kept. Its id
        /// reaches the write calls only through _saveParams.
        /// </summary>
        private readonly List<string> _parameters = new List<string>
        {
            "SAVEPARAMETERS"
        };
        /// <summary>
        /// Ids returned when the holiday names were resolved. The same array goes to the start-up
        /// read, the reconnect read, Refresh and Save, so each of these covers the whole schedule
        /// at once rather than single fields.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Stays false until the first ReadDone for this screen, and is reset on disconnect and in
        /// Dispose. While it is false, the date setters only store the value without writing month
        /// and day back, and the HasChanges setter ignores every assignment.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Holds the id of the SAVEPARAMETERS point, or 0 when the device list has no such point.
        /// Both save paths choose their write overload by testing this value for 0.
        /// </summary>
        private int _saveParams;
        #region "Model"
        /// <summary>
        /// Bound holiday fields, four per holiday in the same order as _dataPoints. LoadData
        /// assigns each one either the device's object or a hidden placeholder. Afterwards none of
        /// them is null, unless LoadData stopped early on an exception.
        /// </summary>
        public MultistateObj cpHolStartMM1 { get; set; }
        /// <summary>
        /// Start day of holiday 1 as an analog point. ConvertDate stores it as an unpadded day
        /// number such as "5", and UpdateDate reads it back the same way.
        /// </summary>
        public AnalogObj cpHolStartDD1 { get; set; }
        /// <summary>
        /// The durations are only bound, read and written as points. No date logic in this class
        /// reads or changes them.
        /// </summary>
        public AnalogObj cpHolDuration1 { get; set; }
        /// <summary>
        /// The Add Holiday command looks for the first enable point whose value is exactly "0" and
        /// sets it to "1".
        /// </summary>
        public MultistateObj cpHolEnable1 { get; set; }
        public MultistateObj cpHolStartMM2 { get; set; }
        public AnalogObj cpHolStartDD2 { get; set; }
        public AnalogObj cpHolDuration2 { get; set; }
        public MultistateObj cpHolEnable2 { get; set; }
        public MultistateObj cpHolStartMM3 { get; set; }
        public AnalogObj cpHolStartDD3 { get; set; }
        public AnalogObj cpHolDuration3 { get; set; }
        public MultistateObj cpHolEnable3 { get; set; }
        public MultistateObj cpHolStartMM4 { get; set; }
        public AnalogObj cpHolStartDD4 { get; set; }
        public AnalogObj cpHolDuration4 { get; set; }
        public MultistateObj cpHolEnable4 { get; set; }
        public MultistateObj cpHolStartMM5 { get; set; }
        public AnalogObj cpHolStartDD5 { get; set; }
        public AnalogObj cpHolDuration5 { get; set; }
        public MultistateObj cpHolEnable5 { get; set; }
        public MultistateObj cpHolStartMM6 { get; set; }
        public AnalogObj cpHolStartDD6 { get; set; }
        public AnalogObj cpHolDuration6 { get; set; }
        public MultistateObj cpHolEnable6 { get; set; }
        public MultistateObj cpHolStartMM7 { get; set; }
        public AnalogObj cpHolStartDD7 { get; set; }
        public AnalogObj cpHolDuration7 { get; set; }
        public MultistateObj cpHolEnable7 { get; set; }
        public MultistateObj cpHolStartMM8 { get; set; }
        public AnalogObj cpHolStartDD8 { get; set; }
        public AnalogObj cpHolDuration8 { get; set; }
        public MultistateObj cpHolEnable8 { get; set; }
        public MultistateObj cpHolStartMM9 { get; set; }
        public AnalogObj cpHolStartDD9 { get; set; }
        public AnalogObj cpHolDuration9 { get; set; }
        public MultistateObj cpHolEnable9 { get; set; }
        public MultistateObj cpHolStartMM10 { get; set; }
        public AnalogObj cpHolStartDD10 { get; set; }
        public AnalogObj cpHolDuration10 { get; set; }
        public MultistateObj cpHolEnable10 { get; set; }
        public MultistateObj cpHolStartMM11 { get; set; }
        public AnalogObj cpHolStartDD11 { get; set; }
        public AnalogObj cpHolDuration11 { get; set; }
        public MultistateObj cpHolEnable11 { get; set; }
        public MultistateObj cpHolStartMM12 { get; set; }
        public AnalogObj cpHolStartDD12 { get; set; }
        public AnalogObj cpHolDuration12 { get; set; }
        public MultistateObj cpHolEnable12 { get; set; }
        public MultistateObj cpHolStartMM13 { get; set; }
        public AnalogObj cpHolStartDD13 { get; set; }
        public AnalogObj cpHolDuration13 { get; set; }
        public MultistateObj cpHolEnable13 { get; set; }
        public MultistateObj cpHolStartMM14 { get; set; }
        public AnalogObj cpHolStartDD14 { get; set; }
        public AnalogObj cpHolDuration14 { get; set; }
        public MultistateObj cpHolEnable14 { get; set; }
        public MultistateObj cpHolStartMM15 { get; set; }
        public AnalogObj cpHolStartDD15 { get; set; }
        public AnalogObj cpHolDuration15 { get; set; }
        public MultistateObj cpHolEnable15 { get; set; }
        public MultistateObj cpHolStartMM16 { get; set; }
        public AnalogObj cpHolStartDD16 { get; set; }
        public AnalogObj cpHolDuration16 { get; set; }
        public MultistateObj cpHolEnable16 { get; set; }
        /// <summary>
        /// Backing store for Hol1Date. It starts as default(DateTime) and keeps that value until
        /// UpdateDate parses a valid month and day.
        /// </summary>
        private DateTime _hol1date { get; set; }
        /// <summary>
        /// Display date for holiday 1. Only its month and day reach the device; the year is
        /// supplied by UpdateDate or by the view and is dropped by ConvertDate.
        /// </summary>
        public DateTime Hol1Date
        {
            get
            {
                return _hol1date;
            }
            set
            {
                // An equal value skips the write-back, so a binding that pushes the same date
                // again does not mark the screen changed.
                if (_hol1date != value)
                {
                    _hol1date = value;
                    // UpdateDate can set these dates before the first read completes. Skipping the
                    // write-back until the view is loaded keeps that load from counting as a user
                    // edit.
                    if (_viewLoaded)
                    {
                        // Any change while the view is loaded marks the screen changed. This
                        // includes moving to the same day in another year, even though ConvertDate
                        // then writes the same month and day strings as before.
                        HasChanges = true;
                        // Example: a picked date of 3 July writes "7" into cpHolStartMM1 and "3"
                        // into cpHolStartDD1.
                        ConvertDate(cpHolStartMM1, cpHolStartDD1, _hol1date);

                    }
                }   
                // Raised even when the value did not change, so the binding always gets a
                // notification back after it pushes a value.
                OnPropertyChanged("Hol1Date");
            }
        }
        private DateTime _hol2date { get; set; }
        /// <summary>
        /// Display date for holiday 2. It follows the same rules as Hol1Date but writes into
        /// cpHolStartMM2 and cpHolStartDD2.
        /// </summary>
        public DateTime Hol2Date
        {
            get
            {
                return _hol2date;
            }
            set
            {
                if (_hol2date != value)
                {
                    _hol2date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        // Example: 1 January writes "1" and "1". Single-digit months and days are
                        // stored without a leading zero.
                        ConvertDate(cpHolStartMM2, cpHolStartDD2, _hol2date);
                    }
                }
                OnPropertyChanged("Hol2Date");
            }
        }
        private DateTime _hol3date { get; set; }
        /// <summary>
        /// Display date for holiday 3, tied to cpHolStartMM3 and cpHolStartDD3.
        /// </summary>
        public DateTime Hol3Date
        {
            get
            {
                return _hol3date;
            }
            set
            {
                if (_hol3date != value)
                {
                    _hol3date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        // Example: 31 December writes "12" and "31".
                        ConvertDate(cpHolStartMM3, cpHolStartDD3, _hol3date);
                    }
                }
                OnPropertyChanged("Hol3Date");
            }
        }
        private DateTime _hol4date { get; set; }
        /// <summary>
        /// Display date for holiday 4, tied to cpHolStartMM4 and cpHolStartDD4.
        /// </summary>
        public DateTime Hol4Date
        {
            get
            {
                return _hol4date;
            }
            set
            {
                if (_hol4date != value)
                {
                    _hol4date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        // Example: 10 October writes "10" and "10".
                        ConvertDate(cpHolStartMM4, cpHolStartDD4, _hol4date);
                    }
                }
                OnPropertyChanged("Hol4Date");
            }
        }
        private DateTime _hol5date { get; set; }
        /// <summary>
        /// Display date for holiday 5, tied to cpHolStartMM5 and cpHolStartDD5.
        /// </summary>
        public DateTime Hol5Date
        {
            get
            {
                return _hol5date;
            }
            set
            {
                if (_hol5date != value)
                {
                    _hol5date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        // Example: 29 February picked in a leap year writes "2" and "29". In a
                        // year that is not a leap year, UpdateDate cannot parse these values back,
                        // so Hol5Date keeps its old value.
                        ConvertDate(cpHolStartMM5, cpHolStartDD5, _hol5date);
                    }
                }
                OnPropertyChanged("Hol5Date");
            }
        }
        private DateTime _hol6date { get; set; }
        /// <summary>
        /// Display date for holiday 6, tied to cpHolStartMM6 and cpHolStartDD6.
        /// </summary>
        public DateTime Hol6Date
        {
            get
            {
                return _hol6date;
            }
            set
            {
                if (_hol6date != value)
                {
                    _hol6date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        // Example: 15 August writes "8" and "15".
                        ConvertDate(cpHolStartMM6, cpHolStartDD6, _hol6date);
                    }
                }
                OnPropertyChanged("Hol6Date");
            }
        }
        private DateTime _hol7date { get; set; }
        /// <summary>
        /// Display date for holiday 7, tied to cpHolStartMM7 and cpHolStartDD7.
        /// </summary>
        public DateTime Hol7Date
        {
            get
            {
                return _hol7date;
            }
            set
            {
                if (_hol7date != value)
                {
                    _hol7date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM7, cpHolStartDD7, _hol7date);
                    }
                }
                OnPropertyChanged("Hol7Date");
            }
        }
        private DateTime _hol8date { get; set; }
        /// <summary>
        /// Display date for holiday 8, tied to cpHolStartMM8 and cpHolStartDD8.
        /// </summary>
        public DateTime Hol8Date
        {
            get
            {
                return _hol8date;
            }
            set
            {
                if (_hol8date != value)
                {
                    _hol8date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM8, cpHolStartDD8, _hol8date);
                    }
                }
                OnPropertyChanged("Hol8Date");
            }
        }
        private DateTime _hol9date { get; set; }
        /// <summary>
        /// Display date for holiday 9, tied to cpHolStartMM9 and cpHolStartDD9.
        /// </summary>
        public DateTime Hol9Date
        {
            get
            {
                return _hol9date;
            }
            set
            {
                if (_hol9date != value)
                {
                    _hol9date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM9, cpHolStartDD9, _hol9date);
                    }
                }
                OnPropertyChanged("Hol9Date");
            }
        }
        private DateTime _hol10date { get; set; }
        /// <summary>
        /// Display date for holiday 10, tied to cpHolStartMM10 and cpHolStartDD10.
        /// </summary>
        public DateTime Hol10Date
        {
            get
            {
                return _hol10date;
            }
            set
            {
                if (_hol10date != value)
                {
                    _hol10date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM10, cpHolStartDD10, _hol10date);
                    }
                }   
                OnPropertyChanged("Hol10Date");
            }
        }
        private DateTime _hol11date { get; set; }
        /// <summary>
        /// Display date for holiday 11, tied to cpHolStartMM11 and cpHolStartDD11.
        /// </summary>
        public DateTime Hol11Date
        {
            get
            {
                return _hol11date;
            }
            set
            {
                if (_hol11date != value)
                {
                    _hol11date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM11, cpHolStartDD11, _hol11date);
                    }
                }
                OnPropertyChanged("Hol11Date");
            }
        }
        private DateTime _hol12date { get; set; }
        /// <summary>
        /// Display date for holiday 12, tied to cpHolStartMM12 and cpHolStartDD12.
        /// </summary>
        public DateTime Hol12Date
        {
            get
            {
                return _hol12date;
            }
            set
            {
                if (_hol12date != value)
                {
                    _hol12date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM12, cpHolStartDD12, _hol12date);
                    }
                }
                OnPropertyChanged("Hol12Date");
            }
        }
        private DateTime _hol13date { get; set; }
        /// <summary>
        /// Display date for holiday 13, tied to cpHolStartMM13 and cpHolStartDD13.
        /// </summary>
        public DateTime Hol13Date
        {
            get
            {
                return _hol13date;
            }
            set
            {
                if (_hol13date != value)
                {
                    _hol13date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM13, cpHolStartDD13, _hol13date);
                    }
                }
                OnPropertyChanged("Hol13Date");
            }
        }
        private DateTime _hol14date { get; set; }
        /// <summary>
        /// Display date for holiday 14, tied to cpHolStartMM14 and cpHolStartDD14.
        /// </summary>
        public DateTime Hol14Date
        {
            get
            {
                return _hol14date;
            }
            set
            {
                if (_hol14date != value)
                {
                    _hol14date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM14, cpHolStartDD14, _hol14date);
                    }
                }
                OnPropertyChanged("Hol14Date");
            }
        }
        private DateTime _hol15date { get; set; }
        /// <summary>
        /// Display date for holiday 15, tied to cpHolStartMM15 and cpHolStartDD15.
        /// </summary>
        public DateTime Hol15Date
        {
            get
            {
                return _hol15date;
            }
            set
            {
                if (_hol15date != value)
                {
                    _hol15date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM15, cpHolStartDD15, _hol15date);
                    }
                }
                OnPropertyChanged("Hol15Date");
            }
        }
        private DateTime _hol16date { get; set; }
        /// <summary>
        /// Display date for holiday 16, tied to cpHolStartMM16 and cpHolStartDD16.
        /// </summary>
        public DateTime Hol16Date
        {
            get
            {
                return _hol16date;
            }
            set
            {
                if (_hol16date != value)
                {
                    _hol16date = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate(cpHolStartMM16, cpHolStartDD16, _hol16date);
                    }
                }
                OnPropertyChanged("Hol16Date");
            }
        }

        #endregion

        #region "Date1"
        public MultistateObj Date1Visibility { get; set; }
        #endregion

        #region "ICommands"
        /// <summary>
        /// DelegateCommand does not re-query its can-execute method by itself. Every handler that
        /// changes PortNumber, the connection state or HasChanges therefore calls
        /// RaiseCanExecuteChanged on these commands.
        /// </summary>
        public ICommand SaveCommand { get; }
        public ICommand RefreshCommand { get; }
        /// <summary>
        /// Despite the name, it acts on whichever enable point in holiday order is first at "0",
        /// not on holiday 1 in particular.
        /// </summary>
        public ICommand AddHoliday1 { get; }
        #endregion

        #region "Constructor"
        /// <summary>
        /// portNumber may be null when no port has been chosen yet. Every can-execute check and the
        /// start-up read test for that before using it.
        /// </summary>
        public HolidayViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            // Stores this type's name in Utilities.CurrentScreen. The same GetType().Name string
            // tags the reads and writes below, and OnReadDone matches against it.
            Utilities.CurrentScreen = GetType().Name;

            #region "Events"
            // Subscribing here, before the start-up read is launched at the end of the
            // constructor, lets the ReadDone raised by that read reach OnReadDone.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            // OnSignOut is overridden in this class, so this subscription runs the override. The
            // override re-applies read/write visibility after the base handler.
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
           
            #endregion

            #region "Commands"
            // The commands must exist before HasChanges is ever assigned. The HasChanges setter
            // casts SaveCommand and calls RaiseCanExecuteChanged on it, which would fail on null.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);
            AddHoliday1 = new DelegateCommand(OnAddHoliday1Execute, OnAddHoliday1CanExecute);
            #endregion

            #region "Point Initialization"
            // Passes _activePoints by reference so the holiday names are added to it; the returned
            // ids become the read/write set used by every serial call here.
            _gidPointsToWrite = CreatePointList(_dataPoints, ref _activePoints);
            // Adds the SAVEPARAMETERS name to _activePoints; the ids returned by this call are not
            // stored anywhere.
            CreatePointList(_parameters, ref _activePoints);

            // A missing key gives 0, which both save paths treat as having no save-parameters id.
            _saveParams = _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : 0;

            // LoadData must run before UpdateDate, because UpdateDate reads the cp* properties
            // that LoadData assigns. At this point _viewLoaded is still false, so UpdateDate only
            // fills the dates from the cached point values.
            LoadData();
            //load the initial dates
            UpdateDate();

            // Runs after LoadData so the lists it receives already hold the resolved point
            // objects. Placeholders are not in the lists and keep their own Visibility of false.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);
            #endregion

            //request the data
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) &&
                _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Fire-and-forget: the constructor does not wait for the read, and an exception
                // from it is not observed here. Unlike OnConnected, this start-up read also
                // requires the device to be in the Application state. It passes false like
                // OnConnected does; only Refresh passes true.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }
        #endregion

        #region "Load Data"
        /// <summary>
        /// Binds all sixty-four holiday properties. A name found in _activePoints is fetched from
        /// the device data service by its id, formatted as a string, and added to the analog or
        /// multistate list. A name not found gets a local placeholder with value "0" and Visibility
        /// false. Placeholders keep the bindings, ConvertDate and UpdateDate from meeting null, and
        /// they stay out of the lists that the error scan and the subscriptions use.
        /// </summary>
        private void LoadData()
        {
            // A single try covers every point. An exception from the data service stops the loop
            // at that point and leaves all later properties unassigned; the message reports it
            // under this screen's name.
            try
            {
                #region "Holiday Points"

                #region "Analog Points"
                //collect the holidays data objects.
                if (_activePoints.ContainsKey("HOLSTARTDAY1"))
                {
                    // The id stored in _activePoints is an int and is turned into its decimal
                    // string for the lookup.
                    cpHolStartDD1 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY1"].ToString());
                    // Only device-backed objects enter _analogObjList. OnSaveCanExecute scans that
                    // list for HasError, so a real day point in error disables Save.
                    _analogObjList.Add(cpHolStartDD1);
                }
                else
                {
                    // The placeholder hides the field. Because it is never added to a list, it
                    // cannot block Save with an error or receive value-change handling.
                    cpHolStartDD1 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // Duration points follow the same rule as the start days: device-backed when
                // reported, otherwise a hidden placeholder.
                if (_activePoints.ContainsKey("HOLDURATION1"))
                {
                    cpHolDuration1 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION1"].ToString());
                    _analogObjList.Add(cpHolDuration1);
                }
                else
                {
                    // EnglishUnits is set to an empty string on the placeholder, so its units text
                    // is empty rather than null.
                    cpHolDuration1 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // The analog lookups repeat for holidays 2 to 16 in numeric order, so
                // _analogObjList holds the reported day and duration points in that order.
                if (_activePoints.ContainsKey("HOLSTARTDAY2"))
                {
                    cpHolStartDD2 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY2"].ToString());
                    _analogObjList.Add(cpHolStartDD2);
                }
                else
                {
                    cpHolStartDD2 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION2"))
                {
                    cpHolDuration2 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION2"].ToString());
                    _analogObjList.Add(cpHolDuration2);
                }
                else
                {
                    cpHolDuration2 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY3"))
                {
                    cpHolStartDD3 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY3"].ToString());
                    _analogObjList.Add(cpHolStartDD3);
                }
                else
                {
                    cpHolStartDD3 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION3"))
                {
                    cpHolDuration3 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION3"].ToString());
                    _analogObjList.Add(cpHolDuration3);
                }
                else
                {
                    cpHolDuration3 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY4"))
                {
                    cpHolStartDD4 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY4"].ToString());
                    _analogObjList.Add(cpHolStartDD4);
                }
                else
                {
                    cpHolStartDD4 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION4"))
                {
                    cpHolDuration4 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION4"].ToString());
                    _analogObjList.Add(cpHolDuration4);
                }
                else
                {
                    cpHolDuration4 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY5"))
                {
                    cpHolStartDD5 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY5"].ToString());
                    _analogObjList.Add(cpHolStartDD5);
                }
                else
                {
                    cpHolStartDD5 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION5"))
                {
                    cpHolDuration5 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION5"].ToString());
                    _analogObjList.Add(cpHolDuration5);
                }
                else
                {
                    cpHolDuration5 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY6"))
                {
                    cpHolStartDD6 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY6"].ToString());
                    _analogObjList.Add(cpHolStartDD6);
                }
                else
                {
                    cpHolStartDD6 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION6"))
                {
                    cpHolDuration6 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION6"].ToString());
                    _analogObjList.Add(cpHolDuration6);
                }
                else
                {
                    cpHolDuration6 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY7"))
                {
                    cpHolStartDD7 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY7"].ToString());
                    _analogObjList.Add(cpHolStartDD7);
                }
                else
                {
                    cpHolStartDD7 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION7"))
                {
                    cpHolDuration7 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION7"].ToString());
                    _analogObjList.Add(cpHolDuration7);
                }
                else
                {
                    cpHolDuration7 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY8"))
                {
                    cpHolStartDD8 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY8"].ToString());
                    _analogObjList.Add(cpHolStartDD8);
                }
                else
                {
                    cpHolStartDD8 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION8"))
                {
                    cpHolDuration8 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION8"].ToString());
                    _analogObjList.Add(cpHolDuration8);
                }
                else
                {
                    cpHolDuration8 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY9"))
                {
                    cpHolStartDD9 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY9"].ToString());
                    _analogObjList.Add(cpHolStartDD9);
                }
                else
                {
                    cpHolStartDD9 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION9"))
                {
                    cpHolDuration9 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION9"].ToString());
                    _analogObjList.Add(cpHolDuration9);
                }
                else
                {
                    cpHolDuration9 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY10"))
                {
                    cpHolStartDD10 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY10"].ToString());
                    _analogObjList.Add(cpHolStartDD10);
                }
                else
                {
                    cpHolStartDD10 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION10"))
                {
                    cpHolDuration10 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION10"].ToString());
                    _analogObjList.Add(cpHolDuration10);
                }
                else
                {
                    cpHolDuration10 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY11"))
                {
                    cpHolStartDD11 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY11"].ToString());
                    _analogObjList.Add(cpHolStartDD11);
                }
                else
                {
                    cpHolStartDD11 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION11"))
                {
                    cpHolDuration11 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION11"].ToString());
                    _analogObjList.Add(cpHolDuration11);
                }
                else
                {
                    cpHolDuration11 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY12"))
                {
                    cpHolStartDD12 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY12"].ToString());
                    _analogObjList.Add(cpHolStartDD12);
                }
                else
                {
                    cpHolStartDD12 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION12"))
                {
                    cpHolDuration12 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION12"].ToString());
                    _analogObjList.Add(cpHolDuration12);
                }
                else
                {
                    cpHolDuration12 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY13"))
                {
                    cpHolStartDD13 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY13"].ToString());
                    _analogObjList.Add(cpHolStartDD13);
                }
                else
                {
                    cpHolStartDD13 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION13"))
                {
                    cpHolDuration13 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION13"].ToString());
                    _analogObjList.Add(cpHolDuration13);
                }
                else
                {
                    cpHolDuration13 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY14"))
                {
                    cpHolStartDD14 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY14"].ToString());
                    _analogObjList.Add(cpHolStartDD14);
                }
                else
                {
                    cpHolStartDD14 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION14"))
                {
                    cpHolDuration14 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION14"].ToString());
                    _analogObjList.Add(cpHolDuration14);
                }
                else
                {
                    cpHolDuration14 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY15"))
                {
                    cpHolStartDD15 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY15"].ToString());
                    _analogObjList.Add(cpHolStartDD15);
                }
                else
                {
                    cpHolStartDD15 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION15"))
                {
                    cpHolDuration15 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION15"].ToString());
                    _analogObjList.Add(cpHolDuration15);
                }
                else
                {
                    cpHolDuration15 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTDAY16"))
                {
                    cpHolStartDD16 = _deviceDataService.GetAnalogObj(_activePoints["HOLSTARTDAY16"].ToString());
                    _analogObjList.Add(cpHolStartDD16);
                }
                else
                {
                    cpHolStartDD16 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLDURATION16"))
                {
                    cpHolDuration16 = _deviceDataService.GetAnalogObj(_activePoints["HOLDURATION16"].ToString());
                    _analogObjList.Add(cpHolDuration16);
                }
                else
                {
                    cpHolDuration16 = new AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                #endregion

                #region "Multistate"

                //collect the Holiday multistate data objects.
                if (_activePoints.ContainsKey("HOLSTARTMONTH1"))
                {
                    // ConvertDate stores the month number as text in this point, for example "7"
                    // for July, and UpdateDate reads it back the same way.
                    cpHolStartMM1 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH1"].ToString());
                    _multistateObjList.Add(cpHolStartMM1);
                }
                else
                {
                    // The month placeholder gets a single "---" state so a bound state list has
                    // one entry to show. Its value "0" makes the date parse in UpdateDate fail.
                    cpHolStartMM1 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE1"))
                {
                    // Enable points go into both lists: _multistateObjList for subscriptions and
                    // visibility, and _enableObjList for the Add Holiday command.
                    cpHolEnable1 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE1"].ToString());
                    _multistateObjList.Add(cpHolEnable1);
                    // These Add calls run for holidays 1 to 16 in order, and that order decides
                    // which slot OnAddHoliday1Execute fills first.
                    _enableObjList.Add(cpHolEnable1);
                }
                else
                {
                    // A missing enable point is not in _enableObjList, so Add Holiday skips that
                    // holiday and moves on to the next reported one.
                    cpHolEnable1 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                // The multistate lookups repeat for holidays 2 to 16, pairing each month point
                // with its enable point.
                if (_activePoints.ContainsKey("HOLSTARTMONTH2"))
                {
                    cpHolStartMM2 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH2"].ToString());
                    _multistateObjList.Add(cpHolStartMM2);
                }
                else
                {
                    cpHolStartMM2 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE2"))
                {
                    cpHolEnable2 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE2"].ToString());
                    _multistateObjList.Add(cpHolEnable2);
                    _enableObjList.Add(cpHolEnable2);
                }
                else
                {
                    cpHolEnable2 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH3"))
                {
                    cpHolStartMM3 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH3"].ToString());
                    _multistateObjList.Add(cpHolStartMM3);
                }
                else
                {
                    cpHolStartMM3 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE3"))
                {
                    cpHolEnable3 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE3"].ToString());
                    _multistateObjList.Add(cpHolEnable3);
                    _enableObjList.Add(cpHolEnable3);
                }
                else
                {
                    cpHolEnable3 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH4"))
                {
                    cpHolStartMM4 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH4"].ToString());
                    _multistateObjList.Add(cpHolStartMM4);
                }
                else
                {
                    cpHolStartMM4 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE4"))
                {
                    cpHolEnable4 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE4"].ToString());
                    _multistateObjList.Add(cpHolEnable4);
                    _enableObjList.Add(cpHolEnable4);
                }
                else
                {
                    cpHolEnable4 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH5"))
                {
                    cpHolStartMM5 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH5"].ToString());
                    _multistateObjList.Add(cpHolStartMM5);
                }
                else
                {
                    cpHolStartMM5 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE5"))
                {
                    cpHolEnable5 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE5"].ToString());
                    _multistateObjList.Add(cpHolEnable5);
                    _enableObjList.Add(cpHolEnable5);
                }
                else
                {
                    cpHolEnable5 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH6"))
                {
                    cpHolStartMM6 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH6"].ToString());
                    _multistateObjList.Add(cpHolStartMM6);
                }
                else
                {
                    cpHolStartMM6 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE6"))
                {
                    cpHolEnable6 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE6"].ToString());
                    _multistateObjList.Add(cpHolEnable6);
                    _enableObjList.Add(cpHolEnable6);
                }
                else
                {
                    cpHolEnable6 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH7"))
                {
                    cpHolStartMM7 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH7"].ToString());
                    _multistateObjList.Add(cpHolStartMM7);
                }
                else
                {
                    cpHolStartMM7 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE7"))
                {
                    cpHolEnable7 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE7"].ToString());
                    _multistateObjList.Add(cpHolEnable7);
                    _enableObjList.Add(cpHolEnable7);
                }
                else
                {
                    cpHolEnable7 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH8"))
                {
                    cpHolStartMM8 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH8"].ToString());
                    _multistateObjList.Add(cpHolStartMM8);
                }
                else
                {
                    cpHolStartMM8 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE8"))
                {
                    cpHolEnable8 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE8"].ToString());
                    _multistateObjList.Add(cpHolEnable8);
                    _enableObjList.Add(cpHolEnable8);
                }
                else
                {
                    cpHolEnable8 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH9"))
                {
                    cpHolStartMM9 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH9"].ToString());
                    _multistateObjList.Add(cpHolStartMM9);
                }
                else
                {
                    cpHolStartMM9 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE9"))
                {
                    cpHolEnable9 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE9"].ToString());
                    _multistateObjList.Add(cpHolEnable9);
                    _enableObjList.Add(cpHolEnable9);
                }
                else
                {
                    cpHolEnable9 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH10"))
                {
                    cpHolStartMM10 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH10"].ToString());
                    _multistateObjList.Add(cpHolStartMM10);
                }
                else
                {
                    cpHolStartMM10 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE10"))
                {
                    cpHolEnable10 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE10"].ToString());
                    _multistateObjList.Add(cpHolEnable10);
                    _enableObjList.Add(cpHolEnable10);
                }
                else
                {
                    cpHolEnable10 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH11"))
                {
                    cpHolStartMM11 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH11"].ToString());
                    _multistateObjList.Add(cpHolStartMM11);
                }
                else
                {
                    cpHolStartMM11 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE11"))
                {
                    cpHolEnable11 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE11"].ToString());
                    _multistateObjList.Add(cpHolEnable11);
                    _enableObjList.Add(cpHolEnable11);
                }
                else
                {
                    cpHolEnable11 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH12"))
                {
                    cpHolStartMM12 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH12"].ToString());
                    _multistateObjList.Add(cpHolStartMM12);
                }
                else
                {
                    cpHolStartMM12 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE12"))
                {
                    cpHolEnable12 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE12"].ToString());
                    _multistateObjList.Add(cpHolEnable12);
                    _enableObjList.Add(cpHolEnable12);
                }
                else
                {
                    cpHolEnable12 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH13"))
                {
                    cpHolStartMM13 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH13"].ToString());
                    _multistateObjList.Add(cpHolStartMM13);
                }
                else
                {
                    cpHolStartMM13 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE13"))
                {
                    cpHolEnable13 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE13"].ToString());
                    _multistateObjList.Add(cpHolEnable13);
                    _enableObjList.Add(cpHolEnable13);
                }
                else
                {
                    cpHolEnable13 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH14"))
                {
                    cpHolStartMM14 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH14"].ToString());
                    _multistateObjList.Add(cpHolStartMM14);
                }
                else
                {
                    cpHolStartMM14 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE14"))
                {
                    cpHolEnable14 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE14"].ToString());
                    _multistateObjList.Add(cpHolEnable14);
                    _enableObjList.Add(cpHolEnable14);
                }
                else
                {
                    cpHolEnable14 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH15"))
                {
                    cpHolStartMM15 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH15"].ToString());
                    _multistateObjList.Add(cpHolStartMM15);
                }
                else
                {
                    cpHolStartMM15 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE15"))
                {
                    cpHolEnable15 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE15"].ToString());
                    _multistateObjList.Add(cpHolEnable15);
                    _enableObjList.Add(cpHolEnable15);
                }
                else
                {
                    cpHolEnable15 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLSTARTMONTH16"))
                {
                    cpHolStartMM16 = _deviceDataService.GetMultistateObj(_activePoints["HOLSTARTMONTH16"].ToString());
                    _multistateObjList.Add(cpHolStartMM16);
                }
                else
                {
                    cpHolStartMM16 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HOLENABLE16"))
                {
                    cpHolEnable16 = _deviceDataService.GetMultistateObj(_activePoints["HOLENABLE16"].ToString());
                    _multistateObjList.Add(cpHolEnable16);
                    _enableObjList.Add(cpHolEnable16);
                }
                else
                {
                    cpHolEnable16 = new MultistateObj
                    {
                        PresentValue = "0",
                        States = new List<string>() { "---" },
                        Visibility = false
                    };
                }
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // The catch swallows the exception after showing the message, so the constructor
                // goes on to UpdateDate and the start-up read with whatever was bound so far.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }
        #endregion

        #region "Refresh Command"
        /// <summary>
        /// Refresh needs only a selected, connected port; it does not depend on HasChanges or on
        /// analog errors.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }
        
        /// <summary>
        /// async void: awaiting the read keeps the caller's thread free, and an exception from the
        /// read is not caught here. The success alert is shown once the awaited read completes,
        /// without looking at any result.
        /// </summary>
        private async void OnRefreshExecute()
        {
            // Only Yes goes ahead; No and Cancel both leave the screen as it is.
            if (MessageBox.Show(
                    "Do you want to refresh the Holiday Schedule?. This action cannot be undone.",
                    "Refresh",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Passes true, unlike the start-up and reconnect reads. When its ReadDone arrives
                // while the view is loaded, OnReadDone rebuilds the dates only if the event's
                // AfterWrite flag is set.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Holiday Schedule has been successfully refreshed!", "Success",
                    MessageIcon.Information);
            }
        }
        #endregion

        #region "Save Command"
        /// <summary>
        /// Recomputes HasErrors on every query as a side effect, so that property follows the
        /// latest analog errors whenever the command is queried. Multistate points are not checked.
        /// Example: one duration point in error disables Save even while HasChanges is true and the
        /// port is connected.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            // Stops at the first analog object in error, since one is enough to disable Save.
            foreach (AnalogObj obj in _analogObjList)
            {
                if (obj.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }
            // PortNumber is tested first, so IsConnected is never called with null.
            return PortNumber != null && (!HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber));
        }

        /// <summary>
        /// async void: asks for confirmation, then awaits one write of the whole holiday point set.
        /// Exceptions from the write are not caught here. This method does not reset HasChanges;
        /// OnReadDone clears it when a ReadDone for this screen carries AfterWrite.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?",
                    "Save Changes",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // 0 means no SAVEPARAMETERS point was resolved, so the shorter overload is used.
                // Otherwise the id is passed along with a true flag.
                if (_saveParams == 0)
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false);
                }
                else
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _saveParams);
                }
                // Reached only after the awaited write returns without throwing.
                ShowChangesSaved();
            }
        }

        #endregion

        #region "AddHoliday1"
        /// <summary>
        /// Same test as Refresh: a selected, connected port. The command stays enabled even when
        /// every enable point is already in use.
        /// </summary>
        private bool OnAddHoliday1CanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Switches on the first enable point, in holiday order, whose value is exactly "0"; any
        /// other value counts as in use. Example: with holidays 1 and 2 at "1" and holiday 3 at
        /// "0", holiday 3 becomes "1". When every point is in use, nothing happens and no message
        /// is shown. Only the point object changes; this method does not set HasChanges itself.
        /// </summary>
        private void OnAddHoliday1Execute()
        {
            foreach (MultistateObj state in _enableObjList)
            {
                if (state.PresentValue == "0")
                {
                    state.PresentValue = "1";
                    break;
                }
            }
        }


        #endregion

        #region "Events"
        /// <summary>
        /// Takes the port straight from the event without checking the connection. The can-execute
        /// refreshes that follow re-test the connection through IsConnected.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)AddHoliday1).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads only if the verified port is connected, and tests args.PortNumber rather than
        /// PortNumber. Unlike the constructor, it does not check the device state. The can-execute
        /// refreshes run after the awaited read finishes, whether or not a read was started.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Passes false as the start-up read does. If _viewLoaded is false at this point,
                // its ReadDone runs the first-load branch of OnReadDone.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)AddHoliday1).RaiseCanExecuteChanged();
           
        }

        /// <summary>
        /// Clears HasChanges before setting _viewLoaded to false, because the HasChanges setter
        /// ignores assignments once the view is unloaded. With _viewLoaded false, the next ReadDone
        /// for this screen runs the first-load branch again and resubscribes the value-change
        /// handlers.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)AddHoliday1).RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Filters on the type name because the ReadDone event is shared with other screens; every
        /// read in this class is started with GetType().Name as its tag.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // After a write, rebuilds the dates from the point values. Because _viewLoaded is
                // true, any date that differs goes through its setter, which sets HasChanges and
                // writes month and day again. The next line then clears HasChanges so the data
                // just written is not shown as unsaved.
                if (_viewLoaded && args.AfterWrite)
                {
                    UpdateDate();
                    HasChanges = false;
                }
                // First completed read: UpdateDate runs while _viewLoaded is still false, so
                // setting the dates neither marks changes nor writes back. Only then is tracking
                // switched on and the value-change handlers attached. Putting these lines in a
                // different order would make the load look like a user edit.
                if (!_viewLoaded)
                {
                    UpdateDate();
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList);
                    // Takes effect only because _viewLoaded was set just above. It also re-queries
                    // Save through the setter's RaiseCanExecuteChanged.
                    HasChanges = false;
                }
            }
        }

        /// <summary>
        /// Calls the base handler first, then re-applies read/write visibility for whatever
        /// CurrentUser holds afterwards, so fields follow the new user's rights.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);
        }
        #endregion

        #region "Property changed"
      
        /// <summary>
        /// Ignores changes while the view is not loaded, so start-up code and dates set before the
        /// first read cannot mark the screen changed. A value assigned during that time is dropped,
        /// not deferred. RaiseCanExecuteChanged runs on every assignment, even an ignored one, so
        /// Save re-runs OnSaveCanExecute, which also refreshes HasErrors.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged("HasChanges");
                }
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Null until a port is known. Every can-execute check tests it before calling IsConnected.
        /// </summary>
        public string PortNumber { get; set; }
        #endregion
        #region "Helper Functions"
        #region "Convert Holiday Day and Month MVs to Date for display and vise versa"
        /// <summary>
        /// Copies the month and day of the date into the two point objects as plain numbers and
        /// drops the year. The % prefix makes "M" and "d" single custom specifiers; without it, "M"
        /// alone would be the standard month-day pattern and "d" the short date pattern. Example: 9
        /// March gives "3" and "9".
        /// </summary>
        private void ConvertDate(MultistateObj Month, AnalogObj Day, DateTime date)
        {
            Month.PresentValue = date.ToString("%M", null);
            Day.PresentValue = date.ToString("%d", null);
        }

        /// <summary>
        /// Rebuilds the sixteen display dates from the month and day points, using the current
        /// year. For example, month "12" and day "25" produce the string "12/25/&lt;current
        /// year&gt;". TryParse uses the invariant culture, so the month-first string is read the
        /// same under every culture. When parsing fails, the date keeps its
        /// previous value with no error; the default objects for missing points ("0/0/...") always
        /// fail this way. A date that exists only in leap years, such as 29 February, fails in
        /// other years.
        /// </summary>
        private void UpdateDate()
        {
            // Builds the string month first, then day, then the current year. With month "2" and
            // day "30", the string "2/30/<year>" is rejected and Hol1Date is left unchanged.
            if (DateTime.TryParse(cpHolStartMM1.PresentValue + "/" + cpHolStartDD1.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol1))
            {
                // Goes through the setter. Before the view is loaded this only stores the date;
                // afterwards it also writes month and day back and sets HasChanges.
                Hol1Date = hol1;
            }

            // Each holiday is parsed on its own, so one entry that fails to parse does not stop
            // the others.
            if (DateTime.TryParse(cpHolStartMM2.PresentValue + "/" + cpHolStartDD2.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol2))
            {
                Hol2Date = hol2;
            }

            if (DateTime.TryParse(cpHolStartMM3.PresentValue + "/" + cpHolStartDD3.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol3))
            {
                Hol3Date = hol3;
            }

            if (DateTime.TryParse(cpHolStartMM4.PresentValue + "/" + cpHolStartDD4.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol4))
            {
                Hol4Date = hol4;
            }

            // Day "0" from a placeholder gives a string such as "0/0/<year>", which fails to
            // parse. An unreported holiday therefore keeps its date at default(DateTime).
            if (DateTime.TryParse(cpHolStartMM5.PresentValue + "/" + cpHolStartDD5.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol5))
            {
                Hol5Date = hol5;
            }
            if (DateTime.TryParse(cpHolStartMM6.PresentValue + "/" + cpHolStartDD6.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol6))
            {
                Hol6Date = hol6;
            }

            if (DateTime.TryParse(cpHolStartMM7.PresentValue + "/" + cpHolStartDD7.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol7))
            {
                Hol7Date = hol7;
            }

            if (DateTime.TryParse(cpHolStartMM8.PresentValue + "/" + cpHolStartDD8.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol8))
            {
                Hol8Date = hol8;
            }

            if (DateTime.TryParse(cpHolStartMM9.PresentValue + "/" + cpHolStartDD9.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol9))
            {
                Hol9Date = hol9;
            }

            // The two-digit months 10 to 12 parse the same way as single digits, for example
            // "11/5/<year>".
            if (DateTime.TryParse(cpHolStartMM10.PresentValue + "/" + cpHolStartDD10.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol10))
            {
                Hol10Date = hol10;
            }

            if (DateTime.TryParse(cpHolStartMM11.PresentValue + "/" + cpHolStartDD11.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol11))
            {
                Hol11Date = hol11;
            }

            if (DateTime.TryParse(cpHolStartMM12.PresentValue + "/" + cpHolStartDD12.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol12))
            {
                Hol12Date = hol12;
            }

            if (DateTime.TryParse(cpHolStartMM13.PresentValue + "/" + cpHolStartDD13.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol13))
            {
                Hol13Date = hol13;
            }

            if (DateTime.TryParse(cpHolStartMM14.PresentValue + "/" + cpHolStartDD14.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol14))
            {
                Hol14Date = hol14;
            }

            if (DateTime.TryParse(cpHolStartMM15.PresentValue + "/" + cpHolStartDD15.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol15))
            {
                Hol15Date = hol15;
            }

            // The last of the sixteen parses. After this, every HolNDate holds either a freshly
            // parsed date or the value it had before.
            if (DateTime.TryParse(cpHolStartMM16.PresentValue + "/" + cpHolStartDD16.PresentValue + "/" + DateTime.Now.Year.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hol16))
            {
                Hol16Date = hol16;
            }
        }
        #endregion
        #endregion
        #region "IDisposable"
        /// <summary>
        /// Removes the five subscriptions first so no event handler runs while the screen is torn
        /// down. It then offers to save pending changes and finally resets tracking. HasChanges is
        /// cleared before _viewLoaded for the same reason as in OnDisconnected: the setter ignores
        /// assignments once the view is unloaded.
        /// </summary>
        public void Dispose()
        {
            #region Unsubscribe from events
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
           
            #endregion
            // Uses the injected dialog service here, while the Save and Refresh commands show
            // MessageBox directly. Only a Yes answer starts a write.
            if (HasChanges)
            {
                if (_messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" +
                                                                  Environment.NewLine,
                        "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    // Runs without awaiting, so Dispose does not wait for the write and a failure
                    // is not reported here. The verification flag and _saveParams id follow
                    // OnSaveExecute.
                    if (_saveParams == 0)
                    {
                        Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false));
                    }
                    else
                    {
                        Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _saveParams));
                    }
                }
            }

            // Takes effect because _viewLoaded is still true at this point. It also re-queries
            // Save through the setter.
            HasChanges = false;
            SaveToEEPROM = false;
            // Set false after HasChanges is cleared, so any late date assignment neither writes
            // back nor marks changes.
            _viewLoaded = false;
            // Detaches the value-change handlers that OnReadDone attached on the first read, so
            // edits to the shared point objects no longer reach this view model.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
        }
        #endregion
    }
}

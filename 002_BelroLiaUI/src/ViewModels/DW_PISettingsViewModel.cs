/*
 * Shows 31 named analog setpoints of a device that is reached over a USB serial port, reads them
 * from the device and writes edits back to it. The constructor maps the names in _setpoints to
 * point ids and loads one AnalogObj per name into the bound properties. It also starts a first
 * read when a connected device is in the Application state. Edits count as changes only after a
 * ReadDone event tagged with this class's name arrives; that sets _viewLoaded and subscribes to
 * value changes, and from then on HasChanges and the objects' errors decide whether Save is
 * enabled. Port, device and disconnect events keep the commands and this state current, and
 * Dispose drops the subscriptions and offers to save pending edits.
 */
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// The owner must call Dispose, because the constructor subscribes four event handlers and the
    /// prompt about unsaved edits only runs there.
    /// </summary>
    public class DW_PISettingsViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Serial link given by the creator. Every read and write of the setpoints goes through it,
        /// tagged with this class's name so that OnReadDone can match the reply.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Point ids that CreatePointList returns for the 31 names in _setpoints. The same array is
        /// sent on the initial read, on refresh, on save and on the save offered by Dispose.
        /// SAVEPARAMETERS is never in it, because the result of the second CreatePointList call is
        /// dropped.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// False until the first ReadDone for this view arrives, and set back to false on
        /// disconnect and in Dispose. While it is false the HasChanges setter ignores new values,
        /// so edits made while values are still loading cannot enable saving.
        /// </summary>
        private bool _viewLoaded;

        /// <summary>
        /// Open or closed state of the screen's eleven expanders. The constructor seeds these from
        /// App.ExpanderStateService and the isExpander setters write them back.
        /// </summary>
        private bool _isExpanded1;
        private bool _isExpanded2;
        private bool _isExpanded3;
        private bool _isExpanded4;
        private bool _isExpanded5;
        private bool _isExpanded6;
        private bool _isExpanded7;
        private bool _isExpanded8;
        private bool _isExpanded9;
        private bool _isExpanded10;
        private bool _isExpanded11;
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// The base flag only changes while _viewLoaded is true. For example, setting it to false
        /// while _viewLoaded is false leaves an old true in place. That is why OnDisconnected and
        /// Dispose clear it before they clear _viewLoaded.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }         
            // Save is re-evaluated on every assignment, even when the value is unchanged or
            // ignored. SaveCommand must therefore exist before anything assigns HasChanges, or the
            // cast call throws.
            set
            {             
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));                
                }                
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Name of the serial port this view works with. Null means no port is selected, which
        /// disables both Save and Refresh. PortSelectedEvent updates it.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// Status view model built in the constructor from the same services and port, and disposed
        /// together with this one.
        /// </summary>
        public IDW_StatusViewModel Dashboard { get; }

        #region Setpoints
        /// <summary>
        /// Each setpoint property holds either the device's AnalogObj for its name or, when that
        /// name has no active point, a hidden placeholder holding "0"; see LoadData.
        /// </summary>
        public Model.DataObjects.AnalogObj EEVKpSp1 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp2 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp3 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp4 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp5 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp6 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp7 { get; set; }
        public Model.DataObjects.AnalogObj EEVKpSp8 { get; set; }

        public Model.DataObjects.AnalogObj EEVKiSp1 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp2 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp3 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp4 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp5 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp6 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp7 { get; set; }
        public Model.DataObjects.AnalogObj EEVKiSp8 { get; set; }

        public Model.DataObjects.AnalogObj EEVKdSp1 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp2 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp3 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp4 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp5 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp6 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp7 { get; set; }
        public Model.DataObjects.AnalogObj EEVKdSp8 { get; set; }

        public Model.DataObjects.AnalogObj HGRKpSp1 { get; set; }

        public Model.DataObjects.AnalogObj HGRKiSp1 { get; set; }

        public Model.DataObjects.AnalogObj HGRKdSp1 { get; set; }

        public Model.DataObjects.AnalogObj BSPPropGn { get; set; }

        public Model.DataObjects.AnalogObj BSPIntgGn { get; set; }

        public Model.DataObjects.AnalogObj DSPPropGn { get; set; }

        public Model.DataObjects.AnalogObj DSPIntgGn { get; set; }

        #endregion

        /// <summary>
        /// Each isExpanderN setter stores a new state under the window key and "ExpanderN" only
        /// when it differs from the field, then notifies the view. The keys must match the ones the
        /// constructor reads, or the state is not restored when the screen is opened again.
        /// </summary>
        public bool isExpander1 {
            get { return _isExpanded1; }
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }

        public bool isExpander2
        {
            get { return _isExpanded2; }
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }

        public bool isExpander3
        {
            get { return _isExpanded3; }
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }

        public bool isExpander4
        {
            get { return _isExpanded4; }
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }

        public bool isExpander5
        {
            get { return _isExpanded5; }
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }

        public bool isExpander6
        {
            get { return _isExpanded6; }
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }

        public bool isExpander7
        {
            get { return _isExpanded7; }
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }

        public bool isExpander8
        {
            get { return _isExpanded8; }
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }

        public bool isExpander9
        {
            get { return _isExpanded9; }
            set
            {
                if (_isExpanded9 != value)
                {
                    _isExpanded9 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }

        public bool isExpander10
        {
            get { return _isExpanded10; }
            set
            {
                if (_isExpanded10 != value)
                {
                    _isExpanded10 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander10", value);
                    OnPropertyChanged(nameof(isExpander10));
                }
            }
        }

        public bool isExpander11
        {
            get { return _isExpanded11; }
            set
            {
                if (_isExpanded11 != value)
                {
                    _isExpanded11 = value;
                    App.ExpanderStateService.SetState("DW_PISettignsView", "Expander11", value);
                    OnPropertyChanged(nameof(isExpander11));
                }
            }
        }

        /// <summary>
        /// Runs ExecuteBackToHome. It has no CanExecute check, so it is always enabled.
        /// </summary>
        public ICommand BackToHome { get; private set; }

        /// <summary>
        /// Names of the 31 setpoints read and written by this screen: KP, KI and KD for each EEV
        /// index 1 to 8 and for HGR 1, then the BSP and DSP gains. CreatePointList turns them into
        /// _gidPointsToWrite, and LoadData looks each one up in _activePoints.
        /// </summary>
        private readonly List<string> _setpoints = new List<string>()
        {
            "EEVKPSP1",
            "EEVKISP1",
            "EEVKDSP1",
            "EEVKPSP2",
            "EEVKISP2",
            "EEVKDSP2",
            "EEVKPSP3",
            "EEVKISP3",
            "EEVKDSP3",
            "EEVKPSP4",
            "EEVKISP4",
            "EEVKDSP4",
            "EEVKPSP5",
            "EEVKISP5",
            "EEVKDSP5",
            "EEVKPSP6",
            "EEVKISP6",
            "EEVKDSP6",
            "EEVKPSP7",
            "EEVKISP7",
            "EEVKDSP7",
            "EEVKPSP8",
            "EEVKISP8",
            "EEVKDSP8",
            "HGRKPSP1",
            "HGRKISP1",
            "HGRKDSP1",
            "BSP_KPGAIN",
            "BSP_KIGAIN",
            "DSPKPGAIN",
            "DSPKIGAIN"
        };

        /// <summary>
        /// Points registered in _activePoints but not sent with the setpoints. When saving,
        /// SAVEPARAMETERS is only passed to WriteNumericValueAsync as a separate argument.
        /// </summary>
        private readonly List<string> _miscPoints = new List<string>()
        {
            "SAVEPARAMETERS"
        };

        /// <summary>
        /// The order of steps matters: the point lists come before LoadData, LoadData comes before
        /// SetObjectReadWriteVisibility because that call receives the filled _analogObjList, and
        /// the commands exist before anything can assign HasChanges.
        /// </summary>
        public DW_PISettingsViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // The fields are set directly rather than through the isExpanderN setters, so loading
            // the saved state writes nothing back and raises no change notifications.
            string window = "DW_PISettignsView";
            _isExpanded1 = App.ExpanderStateService.GetState(window, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(window, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(window, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(window, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(window, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(window, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(window, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(window, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(window, "Expander9");
            _isExpanded10 = App.ExpanderStateService.GetState(window, "Expander10");
            _isExpanded11 = App.ExpanderStateService.GetState(window, "Expander11");

            // Records this class's name as the current screen.
            Utilities.CurrentScreen = GetType().Name;
            // Dispose undoes these four subscriptions in the same order.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // Only the id list built from the setpoint names is kept; the second call just adds
            // SAVEPARAMETERS to _activePoints.
            _gidPointsToWrite = CreatePointList(_setpoints, ref _activePoints);
            CreatePointList(_miscPoints, ref _activePoints);

            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // LoadData fills _analogObjList, which is then passed to SetObjectReadWriteVisibility
            // together with the current user.
            LoadData();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, null, null);
            InitialLoadCheck("PI Settings");

            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            // The first read starts only when a port is selected, that port is connected and the
            // device is in the Application state. It runs on a thread-pool task that is not
            // awaited, so the constructor returns before any values arrive, and the view counts as
            // loaded only once OnReadDone sees the matching ReadDone. If these conditions fail
            // here, OnConnected starts the read later.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // The second argument is false, the same as in OnConnected; Refresh passes true.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }

        /// <summary>
        /// Binds each setpoint property by checking whether its name is in _activePoints. If it is,
        /// the AnalogObj is fetched by the point's string form and added to _analogObjList, so it
        /// takes part in the error check and the value-change subscription. If not, a hidden
        /// placeholder holding "0" is created and kept out of that list. Example: with EEVKPSP1
        /// missing, EEVKpSp1 is hidden and can never block or enable saving.
        /// </summary>
        private void LoadData()
        {
            // A single try covers every block, so one exception stops the whole load. Properties
            // not yet reached stay null, and the exception is passed to
            // ShowDataPointExceptionMessage.
            try
            {
                #region Setpoints
                if (_activePoints.ContainsKey("EEVKPSP1"))
                {
                    EEVKpSp1 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP1"].ToString());
                    _analogObjList.Add(EEVKpSp1);
                }
                else
                {
                    EEVKpSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP2"))
                {
                    EEVKpSp2 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP2"].ToString());
                    _analogObjList.Add(EEVKpSp2);
                }
                else
                {
                    EEVKpSp2 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP3"))
                {
                    EEVKpSp3 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP3"].ToString());
                    _analogObjList.Add(EEVKpSp3);
                }
                else
                {
                    EEVKpSp3 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP4"))
                {
                    EEVKpSp4 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP4"].ToString());
                    _analogObjList.Add(EEVKpSp4);
                }
                else
                {
                    EEVKpSp4 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP5"))
                {
                    EEVKpSp5 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP5"].ToString());
                    _analogObjList.Add(EEVKpSp5);
                }
                else
                {
                    EEVKpSp5 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP6"))
                {
                    EEVKpSp6 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP6"].ToString());
                    _analogObjList.Add(EEVKpSp6);
                }
                else
                {
                    EEVKpSp6 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP7"))
                {
                    EEVKpSp7 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP7"].ToString());
                    _analogObjList.Add(EEVKpSp7);
                }
                else
                {
                    EEVKpSp7 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKPSP8"))
                {
                    EEVKpSp8 = _deviceDataService.GetAnalogObj(_activePoints["EEVKPSP8"].ToString());
                    _analogObjList.Add(EEVKpSp8);
                }
                else
                {
                    EEVKpSp8 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP1"))
                {
                    EEVKiSp1 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP1"].ToString());
                    _analogObjList.Add(EEVKiSp1);
                }
                else
                {
                    EEVKiSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP2"))
                {
                    EEVKiSp2 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP2"].ToString());
                    _analogObjList.Add(EEVKiSp2);
                }
                else
                {
                    EEVKiSp2 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP3"))
                {
                    EEVKiSp3 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP3"].ToString());
                    _analogObjList.Add(EEVKiSp3);
                }
                else
                {
                    EEVKiSp3 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP4"))
                {
                    EEVKiSp4 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP4"].ToString());
                    _analogObjList.Add(EEVKiSp4);
                }
                else
                {
                    EEVKiSp4 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP5"))
                {
                    EEVKiSp5 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP5"].ToString());
                    _analogObjList.Add(EEVKiSp5);
                }
                else
                {
                    EEVKiSp5 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP6"))
                {
                    EEVKiSp6 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP6"].ToString());
                    _analogObjList.Add(EEVKiSp6);
                }
                else
                {
                    EEVKiSp6 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP7"))
                {
                    EEVKiSp7 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP7"].ToString());
                    _analogObjList.Add(EEVKiSp7);
                }
                else
                {
                    EEVKiSp7 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKISP8"))
                {
                    EEVKiSp8 = _deviceDataService.GetAnalogObj(_activePoints["EEVKISP8"].ToString());
                    _analogObjList.Add(EEVKiSp8);
                }
                else
                {
                    EEVKiSp8 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }  
                // The KD blocks repeat the same pattern, using the EEVKDSP names for indexes 1 to
                // 8.
                if (_activePoints.ContainsKey("EEVKDSP1"))
                {
                    EEVKdSp1 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP1"].ToString());
                    _analogObjList.Add(EEVKdSp1);
                }
                else
                {
                    EEVKdSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP2"))
                {
                    EEVKdSp2 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP2"].ToString());
                    _analogObjList.Add(EEVKdSp2);
                }
                else
                {
                    EEVKdSp2 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP3"))
                {
                    EEVKdSp3 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP3"].ToString());
                    _analogObjList.Add(EEVKdSp3);
                }
                else
                {
                    EEVKdSp3 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP4"))
                {
                    EEVKdSp4 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP4"].ToString());
                    _analogObjList.Add(EEVKdSp4);
                }
                else
                {
                    EEVKdSp4 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP5"))
                {
                    EEVKdSp5 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP5"].ToString());
                    _analogObjList.Add(EEVKdSp5);
                }
                else
                {
                    EEVKdSp5 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP6"))
                {
                    EEVKdSp6 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP6"].ToString());
                    _analogObjList.Add(EEVKdSp6);
                }
                else
                {
                    EEVKdSp6 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP7"))
                {
                    EEVKdSp7 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP7"].ToString());
                    _analogObjList.Add(EEVKdSp7);
                }
                else
                {
                    EEVKdSp7 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKDSP8"))
                {
                    EEVKdSp8 = _deviceDataService.GetAnalogObj(_activePoints["EEVKDSP8"].ToString());
                    _analogObjList.Add(EEVKdSp8);
                }
                else
                {
                    EEVKdSp8 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // HGR has a single index, so only index 1 of its three values is loaded.
                if (_activePoints.ContainsKey("HGRKPSP1"))
                {
                    HGRKpSp1 = _deviceDataService.GetAnalogObj(_activePoints["HGRKPSP1"].ToString());
                    _analogObjList.Add(HGRKpSp1);
                }
                else
                {
                    HGRKpSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRKISP1"))
                {
                    HGRKiSp1 = _deviceDataService.GetAnalogObj(_activePoints["HGRKISP1"].ToString());
                    _analogObjList.Add(HGRKiSp1);
                }
                else
                {
                    HGRKiSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRKDSP1"))
                {
                    HGRKdSp1 = _deviceDataService.GetAnalogObj(_activePoints["HGRKDSP1"].ToString());
                    _analogObjList.Add(HGRKdSp1);
                }
                else
                {
                    HGRKdSp1 = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // The gain points are looked up as BSP_KPGAIN, BSP_KIGAIN, DSPKPGAIN and
                // DSPKIGAIN, which differ from the property names. Renaming a point means changing
                // it both here and in _setpoints.
                if (_activePoints.ContainsKey("BSP_KPGAIN"))
                {
                    BSPPropGn = _deviceDataService.GetAnalogObj(_activePoints["BSP_KPGAIN"].ToString());
                    _analogObjList.Add(BSPPropGn);
                }
                else
                {
                    BSPPropGn = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("BSP_KIGAIN"))
                {
                    BSPIntgGn = _deviceDataService.GetAnalogObj(_activePoints["BSP_KIGAIN"].ToString());
                    _analogObjList.Add(BSPIntgGn);
                }
                else
                {
                    BSPIntgGn = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DSPKPGAIN"))
                {
                    DSPPropGn = _deviceDataService.GetAnalogObj(_activePoints["DSPKPGAIN"].ToString());
                    _analogObjList.Add(DSPPropGn);
                }
                else
                {
                    DSPPropGn = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DSPKIGAIN"))
                {
                    DSPIntgGn = _deviceDataService.GetAnalogObj(_activePoints["DSPKIGAIN"].ToString());
                    _analogObjList.Add(DSPIntgGn);
                }
                else
                {
                    DSPIntgGn = new Model.DataObjects.AnalogObj
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                #endregion
            }
            catch (Exception ex)
            {
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// Refresh only needs a selected, connected port; unlike Save it ignores HasChanges and
        /// errors. It is re-evaluated on port change, on connect and on disconnect.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Only Yes reads; No and Cancel both return without doing anything. The read passes true
        /// as its second argument, unlike the reads started by the constructor and OnConnected. The
        /// success alert follows as soon as the awaited call returns, without checking any result.
        /// </summary>
        private async void OnRefreshExecute()
        {
            DialogResult result = MessageBox.Show("Do you want to refresh the PI Settings? This action cannot be undone.", "Refresh", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("PI Settings has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Rebuilds HasErrors on every call as a side effect, stopping at the first AnalogObj in
        /// _analogObjList whose HasError is set. Placeholders are not in that list and never count.
        /// Example: one invalid setpoint makes HasErrors true and keeps Save disabled, even with
        /// HasChanges true and the port connected.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            foreach (Model.DataObjects.AnalogObj analog in _analogObjList)
            {
                if (analog.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }
            return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// After a Yes, writes all 31 setpoint ids. When SAVEPARAMETERS is an active point, its
        /// value is passed along with true as the third argument; otherwise false and null are
        /// passed. HasChanges is not cleared here: OnReadDone clears it when a ReadDone for this
        /// class arrives with AfterWrite set.
        /// </summary>
        private async void OnSaveExecute()
        {
            DialogResult result = MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints["SAVEPARAMETERS"], true);
                else
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false, null, true);
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Keeps PortNumber in step with the selected port and makes both commands re-check, since
        /// each of them tests PortNumber and its connection.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads the setpoints when the verified port is connected, checking args.PortNumber rather
        /// than PortNumber. The matching ReadDone then marks the view as loaded. Both commands are
        /// re-evaluated after the awaited read, whether or not a read ran.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns the view to its not-loaded state. HasChanges is cleared first because the setter
        /// ignores values once _viewLoaded is false. Value-change handlers are then removed, so
        /// edits are not tracked again until the next first read completes.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, null, null);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Ignores ReadDone events tagged for other view models. The tag is this class's name,
        /// which is passed with every read and write made here.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                // On a loaded view, a read that follows a write clears pending changes; this is
                // how a completed save ends up disabling Save.
                if (_viewLoaded && args.AfterWrite)
                    HasChanges = false;

                // First completed read: the view is marked as loaded first so that the HasChanges
                // setter accepts values. Then it subscribes to value changes and clears
                // HasChanges, so the screen starts with no pending edits.
                if (!_viewLoaded)
                {
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, null, null);
                    HasChanges = false;
                }
            }
        }

        /// <summary>
        /// Asks the tools host to switch to the Home view by publishing the name of ToolMenu.Home;
        /// this instance is not disposed here.
        /// </summary>
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new Event.ChangeToolsViewArgs
            {
                ViewModelName = ToolMenu.Home.ToString()
            });
        }

        /// <summary>
        /// Handlers are removed first, so no device event reaches this instance during teardown. If
        /// edits are pending the user is asked, and on Yes the write starts on a thread-pool task
        /// that is not awaited. Dispose therefore returns before the write ends, and its ReadDone
        /// no longer reaches this instance. The state is then reset, with HasChanges cleared before
        /// _viewLoaded because of the setter's guard, and the Dashboard is disposed as well.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            if (HasChanges)
            {
                // The SAVEPARAMETERS value is passed when that point is active, and null
                // otherwise.
                if (_messageDialogService.ShowYesNoDialog($"Changes have been made.  Do you wish to save the changes?{Environment.NewLine}", "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                    Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null, true));
            }
            HasChanges = false;
            SaveToEEPROM = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, null, null);
            Dashboard.Dispose();
        }
    }
}

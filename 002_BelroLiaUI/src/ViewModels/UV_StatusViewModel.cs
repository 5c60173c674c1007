/*
 * Builds a status screen's analog and multistate readings and keeps them fresh by reading their
 * points over USB serial. The constructor turns two point-name lists into id lists through
 * CreatePointList, sharing _activePoints. LoadObjectData fetches an object for each name found
 * there, or builds a hidden placeholder when the name is absent. If the port is connected and the
 * device is in Application state, the constructor fires two start-up reads. Each ReadDone tagged
 * with this class's name either counts down _readCount or, at zero, reapplies sensor-config
 * visibility and starts a one-second timer; each tick stops the timer and issues a single poll, so
 * polls never overlap. Aggregator events track the selected port, read again on device
 * verification, stop polling on disconnect and refresh read/write visibility on sign-out.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;


namespace BelroLia.UI.ViewModels
{
    public class UV_StatusViewModel : BaseViewModel, IDisposable, IUV_StatusViewModel
    {
        /// <summary>
        /// Serial link supplied by the constructor; every read in this class goes through it,
        /// tagged with GetType().Name so that OnReadDone can pick out the ReadDone events meant for
        /// this view model.
        /// </summary>
        private readonly UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Point names read at start-up and on every timer tick, turned into _gidPointsToRead by
        /// the constructor; LoadObjectData looks each name up in _activePoints by itself, so the
        /// list order does not decide which property gets which object.
        /// </summary>
        private readonly List<string> _gidList = new List<string>

                                                 {
                                                   "OADAMPERPOS",           // Outdoor Air Damper
                                                   "NETWORKALARMSTATUS",    // Alarm
                                                   "CURRENTFANSPD",         // Fan Speed
                                                   "EFFHEATCOOLMODE",       // Mode
                                                   "EFFOCCUPANCY",          // Occupancy
                                                   "AIDAT",                 // DAT
                                                   "AIRAT",                 // RAT
                                                   "AIOAT",                 // OAT
                                                   "SPACETEMPTENANTOVRD",   // Space Temp (Tstat)
                                                   "INDOORHUMIDITY",        // Indoor Humidity
                                                   "OUTDOORHUMIDITY",       // Outside Humidity
                                                   "CO2",                   // CO2
                                                   "FILTERCHANGEHOURS",     // Filter Change Hours
                                                   "ICT",                   // ICT
                                                   "OCT",                   // OCT
                                                   "EWT",                   // EWT
                                                   "AILWT",                 // LWT
                                                   "UNITSTATE",             // Unit Status
                                                   "KEYPADONSTOPSTATUS",    // OnStop Status
                                                   "ICTSENSOR",
                                                   "OCTSENSOR",
                                                   "EWTSENSOR"
                                                 };
        /// <summary>
        /// LWTSENSOR is read at start-up and after DeviceVerified but is left out of the timer's
        /// poll, so it is not re-read while polling runs, unlike the other three sensor configs.
        /// </summary>
        private readonly List<string> _gidListReadOnce = new List<string>
                                                  {
                                                    "LWTSENSOR"
                                                  };

        #region Data Fields
        #region Analogs
        /// <summary>
        /// Each property in this region holds either an object from the device data service or,
        /// when its point name is missing from _activePoints, a hidden placeholder built by
        /// LoadObjectData; none is left null unless LoadObjectData throws part way.
        /// </summary>
        public AnalogObj OAT              { get; set; }     // Outdoor Air Temp
        public AnalogObj DAT              { get; set; }     // Discharge (Supply) Air Temp
        public AnalogObj SpaceTemp        { get; set; }     // Space Temp
        public AnalogObj FanSpeed         { get; set; }     // Fan Speed
        public AnalogObj RAT              { get; set; }     // Return  
        public AnalogObj OutdoorHumidity  { get; set; }     // Outdoor Humidity
        public AnalogObj IndoorHumidity   { get; set; }     // Space Humidity
        public AnalogObj CO2              { get; set; }     // Space CO2
        public AnalogObj OutdoorAirDamper { get; set; }     //  Outdoor Air Damper
        #endregion

        #region Multistates 
        public MultistateObj Occupancy    { get; set; }     // Occupancy
        public MultistateObj Mode         { get; set; }     // Mode Heat / Cool

        #region Configuration Flags
        public AnalogObj Alarm            { get; set; }     // Alarm
        public AnalogObj FilterChangeHours{ get; set; }     // Filter Change Hours
        public MultistateObj OnStopStatus { get; set; }     // OnStop Status
        #endregion

        #endregion

        #region IPT Analogs
        /// <summary>
        /// SetConfigVisibility overwrites the Visibility of these four from the matching *_Cfg
        /// point, once in the constructor and again each time polling is restarted.
        /// </summary>
        public AnalogObj EWT { get; set; }    // Entering Water Temp
        public AnalogObj LWT { get; set; }    // Leaving Water Temp
        public AnalogObj OCT { get; set; }    // Outside Coil Temp
        public AnalogObj ICT { get; set; }    // Inside Coil Temp
        #endregion

        #region IPT Multistates   
        public MultistateObj ICT_Cfg { get; set; }    //  ICT 
        public MultistateObj OCT_Cfg { get; set; }    //  OCT 
        public MultistateObj EWT_Cfg { get; set; }    //  EWT 
        public MultistateObj LWT_Cfg { get; set; }    //  LWT 
        #endregion

        public MultistateObj UnitStatus { get; set; } = null;

        #endregion

        #region Serial Comms
        public string PortNumber { get; set; }
        #endregion

        #region Read Tracking
        /// <summary>
        /// Static, so it is shared by every instance of this view model. The constructor sets it to
        /// 1 before its two start-up reads: the first matching ReadDone only decrements it to 0,
        /// and the second finds 0 and starts polling.
        /// </summary>
        private static int _readCount = 0;
        #endregion


        #region Polling Variables
        /// <summary>
        /// Ids of the _gidList names; an array copy of this list is passed to each start-up,
        /// verification and timer read.
        /// </summary>
        private readonly List<int> _gidPointsToRead;
        private readonly List<int> _gidReadOnce;
        /// <summary>
        /// A DispatcherTimer, so Tick runs on the dispatcher of the thread that created this view
        /// model. It is stopped on every tick and restarted only from OnReadDone.
        /// </summary>
        private DispatcherTimer pollingTimer;
        #endregion

        /// <summary>
        /// The order of steps matters: the id lists must be built before LoadObjectData, which
        /// reads _activePoints. The objects must exist before SetObjectReadWriteVisibility and
        /// SetConfigVisibility touch them. The timer must exist before any read can raise a
        /// ReadDone that tries to start it.
        /// </summary>
        public UV_StatusViewModel(IDeviceDataService deviceDataService,
                                  ISerialCommsDataService serialCommsDataService,
                                  IMessageDialogService messageDialogService,
                                  IEventAggregator eventAggregator,
                                  UsbSerialComms serialPort,
                                  string portNumber)
           : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            _usbSerialComms = serialPort;

            PortNumber = portNumber;

            // Each subscription made here is removed again in Dispose.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

            // Both calls receive _activePoints by ref, and LoadObjectData later looks up names
            // from both lists in it, LWTSENSOR included.
            _gidPointsToRead = CreatePointList(_gidList, ref _activePoints);
            _gidReadOnce = CreatePointList(_gidListReadOnce, ref _activePoints);

            LoadObjectData();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);

            // Applies whatever sensor-config values the objects hold now, before any read from
            // this view model has run.
            SetConfigVisibility();

            pollingTimer = new DispatcherTimer
            {
                // Convert To Milliseconds
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            pollingTimer.Tick += OnTimerTick;

            // Start-up reads happen only when a port is known, it is connected and the device
            // reports Application state; otherwise nothing polls until a DeviceVerified event
            // leads to a read.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() is DeviceState.Application)
            {
                // 1st Read Only
                _readCount = 1;

                // Ok Not to Await
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidReadOnce.ToArray(), false, GetType().Name));
                // Both reads are started without waiting, so either may finish first; _readCount
                // of 1 makes OnReadDone skip the first matching ReadDone and start the timer on
                // the second.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name));
            }
        }

        #region Methods

        /// <summary>
        /// For each point name found in _activePoints, fetches the object by its id, as a string,
        /// and adds it to _analogObjList or _multistateObjList. Only real points therefore receive
        /// read/write visibility from SetObjectReadWriteVisibility. A missing name gets a
        /// placeholder that is kept out of both lists. Analog placeholders have PresentValue
        /// "32767", empty units and Visibility false. Multistate placeholders have PresentValue
        /// "0", the single state "---" and Visibility false.
        /// </summary>
        private void LoadObjectData()
        {
            try
            {
                if (_activePoints.ContainsKey("OADAMPERPOS"))
                {
                    OutdoorAirDamper = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERPOS"].ToString());
                    _analogObjList.Add(OutdoorAirDamper);
                }
                else
                {
                    OutdoorAirDamper = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("NETWORKALARMSTATUS"))
                {
                    Alarm = _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString());
                    _analogObjList.Add(Alarm);
                }
                else
                {
                    // Assume No Point - Just Add a Fake AnalogObj so there IS something displayed Fake It 
                    Alarm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("CURRENTFANSPD"))
                {
                    FanSpeed = _deviceDataService.GetAnalogObj(_activePoints["CURRENTFANSPD"].ToString());
                    _analogObjList.Add(FanSpeed);
                }
                else
                {
                    FanSpeed = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("AIDAT"))
                {
                    DAT = _deviceDataService.GetAnalogObj(_activePoints["AIDAT"].ToString());
                    _analogObjList.Add(DAT);
                }
                else
                {
                    DAT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("AIRAT"))
                {
                    RAT = _deviceDataService.GetAnalogObj(_activePoints["AIRAT"].ToString());
                    _analogObjList.Add(RAT);
                }
                else
                {
                    RAT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("AIOAT"))
                {
                    OAT = _deviceDataService.GetAnalogObj(_activePoints["AIOAT"].ToString());
                    _analogObjList.Add(OAT);
                }
                else
                {
                    OAT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SPACETEMPTENANTOVRD"))
                {
                    SpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
                    _analogObjList.Add(SpaceTemp);
                }
                else
                {
                    SpaceTemp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("INDOORHUMIDITY"))
                {
                    IndoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["INDOORHUMIDITY"].ToString());
                    _analogObjList.Add(IndoorHumidity);
                }
                else
                {
                    IndoorHumidity = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("OUTDOORHUMIDITY"))
                {
                    OutdoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORHUMIDITY"].ToString());
                    _analogObjList.Add(OutdoorHumidity);
                }
                else
                {
                    OutdoorHumidity = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("CO2"))
                {
                    CO2 = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
                    _analogObjList.Add(CO2);
                }
                else
                {
                    CO2 = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("FILTERCHANGEHOURS"))
                {
                    FilterChangeHours = _deviceDataService.GetAnalogObj(_activePoints["FILTERCHANGEHOURS"].ToString());
                    _analogObjList.Add(FilterChangeHours);
                }
                else
                {
                    FilterChangeHours = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                // IPT Stuff
                if (_activePoints.ContainsKey("ICT"))
                {
                    // For the four IPT readings, a placeholder's Visibility false is still
                    // overwritten by SetConfigVisibility, which reads only the matching *_Cfg
                    // value.
                    ICT = _deviceDataService.GetAnalogObj(_activePoints["ICT"].ToString());
                    _analogObjList.Add(ICT);
                }
                else
                {
                    ICT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("OCT"))
                {
                    OCT = _deviceDataService.GetAnalogObj(_activePoints["OCT"].ToString());
                    _analogObjList.Add(OCT);
                }
                else
                {
                    OCT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("EWT"))
                {
                    EWT = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                    _analogObjList.Add(EWT);
                }
                else
                {
                    EWT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }


                if (_activePoints.ContainsKey("AILWT"))
                {
                    // The reading uses the key AILWT, while its config, LWT_Cfg, comes from
                    // LWTSENSOR in the read-once list.
                    LWT = _deviceDataService.GetAnalogObj(_activePoints["AILWT"].ToString());
                    _analogObjList.Add(LWT);
                }
                else
                {
                    LWT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }



                // Multistates

                if (_activePoints.ContainsKey("EFFHEATCOOLMODE"))
                {
                    // Multistate points follow the same pattern, with the lookup going through
                    // GetMultistateObj instead of GetAnalogObj.
                    Mode = _deviceDataService.GetMultistateObj(_activePoints["EFFHEATCOOLMODE"].ToString());
                    _multistateObjList.Add(Mode);
                }
                else
                {
                    Mode = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }


                if (_activePoints.ContainsKey("EFFOCCUPANCY"))
                {
                    Occupancy = _deviceDataService.GetMultistateObj(_activePoints["EFFOCCUPANCY"].ToString());
                    _multistateObjList.Add(Occupancy);
                }
                else
                {
                    Occupancy = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("UNITSTATE"))
                {
                    UnitStatus = _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString());
                    _multistateObjList.Add(UnitStatus);
                }
                else
                {
                    UnitStatus = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADONSTOPSTATUS"))
                {
                    OnStopStatus = _deviceDataService.GetMultistateObj(_activePoints["KEYPADONSTOPSTATUS"].ToString());
                    _multistateObjList.Add(OnStopStatus);
                }
                else
                {
                    OnStopStatus = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // IPT Stuff
                if (_activePoints.ContainsKey("ICTSENSOR"))
                {
                    ICT_Cfg = _deviceDataService.GetMultistateObj(_activePoints["ICTSENSOR"].ToString());
                    _multistateObjList.Add(ICT_Cfg);
                }
                else
                {
                    ICT_Cfg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("OCTSENSOR"))
                {
                    OCT_Cfg = _deviceDataService.GetMultistateObj(_activePoints["OCTSENSOR"].ToString());
                    _multistateObjList.Add(OCT_Cfg);
                }
                else
                {
                    OCT_Cfg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("EWTSENSOR"))
                {
                    EWT_Cfg = _deviceDataService.GetMultistateObj(_activePoints["EWTSENSOR"].ToString());
                    _multistateObjList.Add(EWT_Cfg);
                }
                else
                {
                    EWT_Cfg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("LWTSENSOR"))
                {
                    LWT_Cfg = _deviceDataService.GetMultistateObj(_activePoints["LWTSENSOR"].ToString());
                    _multistateObjList.Add(LWT_Cfg);
                }
                else
                {
                    LWT_Cfg = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }
            }

            catch(Exception ex)
            {
                // If an exception happens part way, properties after the failing point stay null.
                // SetConfigVisibility skips a null reading and hides one whose config is null.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }


        /// <summary>
        /// A sensor config value of 1 shows the matching reading and any other value hides it.
        /// int.Parse throws on non-numeric PresentValue. A null reading is skipped and a null
        /// config hides it.
        /// </summary>
        private void SetConfigVisibility()
        {
            if (ICT != null) ICT.Visibility = ICT_Cfg != null && int.Parse(ICT_Cfg.PresentValue) == 1;
            if (OCT != null) OCT.Visibility = OCT_Cfg != null && int.Parse(OCT_Cfg.PresentValue) == 1;
            if (EWT != null) EWT.Visibility = EWT_Cfg != null && int.Parse(EWT_Cfg.PresentValue) == 1;
            if (LWT != null) LWT.Visibility = LWT_Cfg != null && int.Parse(LWT_Cfg.PresentValue) == 1;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Stopping the timer first means no further tick fires while this read is outstanding.
        /// Only _gidPointsToRead is polled, and the result is discarded. The next tick comes about
        /// one second after OnReadDone restarts the timer on the matching ReadDone. A null sender
        /// skips the read and leaves the timer running.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                pollingTimer.Stop();
                _ = await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// Stops polling. Only OnReadDone can start the timer again, and only while PortNumber is
        /// connected.
        /// </summary>
        private void OnDisconnected()
        {
            pollingTimer?.Stop();
        }

        /// <summary>
        /// Events tagged with another view model's name are ignored. While _readCount is positive,
        /// each matching event only decrements it. At zero, polling restarts only if the timer
        /// exists, PortNumber is still connected, the timer is not already running and the read was
        /// not a post-write one. The IsEnabled check means that of OnConnected's two reads, only
        /// the first to report starts the timer.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                if (_readCount <= 0)
                {
                    if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled && !args.AfterWrite)
                    {
                        // Runs before each restart, so the IPT readings follow the *_Cfg values as
                        // they stand after the latest read.
                        SetConfigVisibility();
                        pollingTimer.Start();
                    }
                }
                else { _readCount--; }
            }
        }


        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // PortNumber is what OnReadDone checks for a live connection before restarting
            // polling.
            PortNumber = obj.PortNumber;
        }

        /// <summary>
        /// Checks the port carried by the event, not PortNumber. It awaits the poll list and then
        /// the read-once list in turn, and does not reset _readCount, so once the count is zero
        /// either resulting ReadDone can start polling. If that port is not connected or the device
        /// is not in Application state, it stops the timer instead.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() is DeviceState.Application)
            {
                _ = await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
                _ = await _usbSerialComms.ReadNumericValueAsync(_gidReadOnce.ToArray(), false, GetType().Name);

            }
            else
            {
                pollingTimer?.Stop();
            }
        }
        /// <summary>
        /// After the base sign-out, reapplies read/write visibility for the current user. Only
        /// fetched points are in the two lists, so placeholders are never touched.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);
        }
        #endregion

        /// <summary>
        /// Stops the timer and removes all five subscriptions made by the constructor, so later
        /// DeviceVerified, ReadDone and other events no longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            pollingTimer?.Stop();

            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
        }

    }
}

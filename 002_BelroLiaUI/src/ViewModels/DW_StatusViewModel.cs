/*
 * Backs a status tab that shows live values for a fixed set of named device points read over a USB
 * serial link. The constructor turns the name list into point ids and a lookup table, then binds
 * each property either to a data-service object or to a hidden placeholder. Polling works as a
 * handshake: each timer tick stops the timer and starts a read, and only a matching ReadDone event
 * starts the timer again. Connection, port, disconnect and sign-out events from the event
 * aggregator drive this cycle, and Dispose removes all five subscriptions.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.Views.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

using Prism.Events;

using System.Runtime.CompilerServices;
using NLog;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Viewmodel for Status Tab
    /// </summary>
    public class DW_StatusViewModel : BaseViewModel, IDisposable, IDW_StatusViewModel
    {
        #region Private Members
        /// <summary>
        /// Point ids built from _dataPoints in the constructor; every read sends this whole list as
        /// an array.
        /// </summary>
        private readonly List<int> _gidPoints;
        /// <summary>
        /// Serial link that every read in this class goes through, whether from the constructor, a
        /// timer tick or OnConnected.
        /// </summary>
        UsbSerialComms _usbSerialComms;
        /// <summary>
        /// One-second timer that only runs between a finished read and the next one; it is stopped
        /// whenever a read starts or the device goes away.
        /// </summary>
        private DispatcherTimer pollingTimer;
        /// <summary>
        /// Names of the points this tab asks for; CreatePointList resolves them into _gidPoints and
        /// _activePoints, and LoadDataPoints looks properties up by these same strings.
        /// </summary>
        private List<string> _dataPoints = new List<string> { "NETWORKALARMSTATUS", "UNITSTATE", "KEYPADUNITCMDSTATUS", "CONTROLMODE" , "KEYPADONSTOPSTATUS",
                                                      "EFFECTOCCUPANCY", "PWMECMSUPPLYFAN", "EFFDAT","EFFSPACETEMP", "EFFSPACECO2", "EFFSPACERH",
                                                      "EFFOAH", "EFFOAT", "EFFSRT", "EFFPTS", "EFFDSP", "EFFBSP",
                                                      "FILTERCHANGEHOURS", "EEV", "HGR", "DATRESETCOOLINGSOURCE", "DATRESETHEATINGSOURCE", "SUBSTATE",
                                                      "DATRESET"
        };
        #endregion

        #region Proprties
        /// <summary>
        /// Each property below holds either the data-service object for its point or a hidden
        /// placeholder, so bindings never see a missing point.
        /// </summary>
        public AnalogObj NetInAlarm { get; set; }
        public MultistateObj MSM { get; set; }
        public MultistateObj SubState { get; set; }
        public MultistateObj EffectOcc { get; set; }
        public MultistateObj UnitMode { get; set; }
        public MultistateObj ControlMode { get; set; }
        public MultistateObj OnStopStatus { get; set; }
        public AnalogObj pwmECMSuppFan { get; set; }
        public AnalogObj DAT { get; set; }
        public AnalogObj EffSpcTmp { get; set; }
        public AnalogObj CO2 { get; set; }
        public AnalogObj HumIn { get; set; }
        public AnalogObj HumOut { get; set; }
        public AnalogObj OAT { get; set; }
        public AnalogObj SRT { get; set; }
        public AnalogObj PTS { get; set; }
        public AnalogObj DSP { get; set; }
        public AnalogObj BSP { get; set; }
        public AnalogObj FilterChangeHours { get; set; }
        public AnalogObj EEVpos { get; set; }
        public AnalogObj HGR_ValvePos { get; set; }
        /// <summary>
        /// Port used by the constructor's first read and by OnReadDone's connection check;
        /// OnSelectedPortChanged replaces it.
        /// </summary>
        public string PortNumber { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceDataService"></param>
        /// <param name="serialCommsDataService"></param>
        /// <param name="messageDialogService"></param>
        public DW_StatusViewModel(IDeviceDataService deviceDataService,
                            ISerialCommsDataService serialCommsDataService,
                            IMessageDialogService messageDialogService,
                            IEventAggregator eventAggregator,
                            UsbSerialComms serialPort,
                            string portNumber)
             : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            // The serial link and port come from the caller instead of being created here.
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            #region Event Subscriptions  
            // Each of these five subscriptions is undone in Dispose; a new subscription needs a
            // matching Unsubscribe there.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
            #endregion

            // Must run before LoadDataPoints, which reads _activePoints to decide which properties
            // get real objects.
            _gidPoints = CreatePointList(_dataPoints, ref _activePoints);
            // Fills _analogObjList and _multistateObjList, so it has to come before the visibility
            // call that walks those lists.
            LoadDataPoints();

            // Only objects added by LoadDataPoints are covered; placeholders are never in the
            // lists and keep their own Visibility of false.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);

            //Timer for Polling
            pollingTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1000)
            };
            // The timer is only wired here, not started; polling begins once a read tagged with
            // this type's name raises ReadDone.
            pollingTimer.Tick += OnTimerTick;
            
            //Read point data when tab is initiated if already verified and connected
            if ((PortNumber != null) && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Handles a tab created after the device was already verified: with no
                // DeviceVerified event to come, the first read starts here on a thread-pool task
                // so the constructor does not wait for it.
                Task.Run(() =>
                {
                    // The type name is the tag OnReadDone compares against, so this read's
                    // completion can restart polling.
                    return _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
                });
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Populate Viewmodel Properties
        /// </summary>
        private void LoadDataPoints()
        {
            // One failing lookup jumps to the catch: properties set before it stay set, and those
            // after it keep their default null.
            try
            {
                // Same pattern for every point: if the name resolved, take the shared object and
                // add it to the matching list; if not, build a hidden placeholder that is not
                // added to any list.
                if(_activePoints.ContainsKey("NETWORKALARMSTATUS"))
                {
                    NetInAlarm = _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString());
                    _analogObjList.Add(NetInAlarm);
                }
                else
                {
                    // Analog placeholder: hidden, empty units, and a fixed present value of 32767.
                    NetInAlarm = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("UNITSTATE"))
                {
                    MSM = _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString());
                    _multistateObjList.Add(MSM);
                }
                else
                {
                    // Multistate placeholder: hidden, present value 0 and a single "---" state.
                    MSM = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("KEYPADUNITCMDSTATUS"))
                {
                    UnitMode = _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMDSTATUS"].ToString());
                    _multistateObjList.Add(UnitMode);
                }
                else
                {
                    UnitMode = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                if (_activePoints.ContainsKey("CONTROLMODE"))
                {
                    ControlMode = _deviceDataService.GetMultistateObj(_activePoints["CONTROLMODE"].ToString());
                    _multistateObjList.Add(ControlMode);
                }
                else
                {
                    ControlMode = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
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

                if (_activePoints.ContainsKey("EFFECTOCCUPANCY"))
                {
                    EffectOcc = _deviceDataService.GetMultistateObj(_activePoints["EFFECTOCCUPANCY"].ToString());
                    _multistateObjList.Add(EffectOcc);
                }
                else
                {
                    EffectOcc = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

                // Analog points use GetAnalogObj and go into _analogObjList; using the wrong
                // getter or list would leave the point out of the visibility pass.
                if (_activePoints.ContainsKey("PWMECMSUPPLYFAN"))
                {
                    pwmECMSuppFan = _deviceDataService.GetAnalogObj(_activePoints["PWMECMSUPPLYFAN"].ToString());
                    _analogObjList.Add(pwmECMSuppFan);
                }
                else
                {
                    pwmECMSuppFan = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDAT"))
                {
                    DAT = _deviceDataService.GetAnalogObj(_activePoints["EFFDAT"].ToString());
                    _analogObjList.Add(DAT);
                }
                else
                {
                    DAT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACETEMP"))
                {
                    EffSpcTmp = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACETEMP"].ToString());
                    _analogObjList.Add(EffSpcTmp);
                }
                else
                {
                    EffSpcTmp = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACECO2"))
                {
                    CO2 = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACECO2"].ToString());
                    _analogObjList.Add(CO2);
                }
                else
                {
                    CO2 = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSPACERH"))
                {
                    HumIn = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACERH"].ToString());
                    _analogObjList.Add(HumIn);
                }
                else
                {
                    HumIn = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFOAH"))
                {
                    HumOut = _deviceDataService.GetAnalogObj(_activePoints["EFFOAH"].ToString());
                    _analogObjList.Add(HumOut);
                }
                else
                {
                    HumOut = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFOAT"))
                {
                    OAT = _deviceDataService.GetAnalogObj(_activePoints["EFFOAT"].ToString());
                    _analogObjList.Add(OAT);
                }
                else
                {
                    OAT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFSRT"))
                {
                    SRT = _deviceDataService.GetAnalogObj(_activePoints["EFFSRT"].ToString());
                    _analogObjList.Add(SRT);
                }
                else
                {
                    SRT = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFPTS"))
                {
                    PTS = _deviceDataService.GetAnalogObj(_activePoints["EFFPTS"].ToString());
                    _analogObjList.Add(PTS);
                }
                else
                {
                    PTS = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFDSP"))
                {
                    DSP = _deviceDataService.GetAnalogObj(_activePoints["EFFDSP"].ToString());
                    _analogObjList.Add(DSP);
                }
                else
                {
                    DSP = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("EFFBSP"))
                {
                    BSP = _deviceDataService.GetAnalogObj(_activePoints["EFFBSP"].ToString());
                    _analogObjList.Add(BSP);
                }
                else
                {
                    BSP = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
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

                if (_activePoints.ContainsKey("EEV"))
                {
                    EEVpos = _deviceDataService.GetAnalogObj(_activePoints["EEV"].ToString());
                    _analogObjList.Add(EEVpos);
                }
                else
                {
                    EEVpos = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("HGR"))
                {
                    HGR_ValvePos = _deviceDataService.GetAnalogObj(_activePoints["HGR"].ToString());
                    _analogObjList.Add(HGR_ValvePos);
                }
                else
                {
                    HGR_ValvePos = new AnalogObj { PresentValue = "32767", EnglishUnits = "", Visibility = false };
                }

                // SubState is loaded last even though its name comes later in _dataPoints; lookups
                // are by name, so the order here does not matter.
                if (_activePoints.ContainsKey("SUBSTATE"))
                {
                    SubState = _deviceDataService.GetMultistateObj(_activePoints["SUBSTATE"].ToString());
                    _multistateObjList.Add(SubState);
                }
                else
                {
                    SubState = new MultistateObj { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                }

            }
            catch (Exception ex)
            {
                // Errors are reported through the base class with this type's name instead of
                // being rethrown, so construction goes on.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// OnTick timer event for polling points
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Only ticks raised by a timer are handled; a call with a null sender does nothing.
            if (sender != null)
            {
                // Stopping before the read means reads never overlap: the next tick only comes
                // after OnReadDone starts the timer again. For example, a read that takes 300 ms
                // gives a cycle of about 1.3 s, since the 1000 ms interval counts from when the
                // read finishes.
                pollingTimer.Stop();
                // Tagged with this type's name so OnReadDone can tell that the finished read
                // belongs to this tab.
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            }
        }

        /// <summary>
        /// OnDisconnected event for USB device. Disables polling timer.
        /// </summary>
        private void OnDisconnected()
        {
            // Only stops polling; a read already running is not cancelled here, and OnReadDone
            // will not restart the timer while the port reports disconnected.
            if (pollingTimer != null)
            {
                pollingTimer.Stop();
            }
        }

        /// <summary>
        /// OnReadDone event for USB device.
        /// Enables polling timer.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // Restarts polling only when all of these hold: the read was tagged by this view
            // model, the timer exists, the current port is connected, the timer is not already
            // running (so a second event cannot start it twice), and the read did not follow a
            // write.
            if ((args.ViewModel == GetType().Name) && (pollingTimer != null) && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled && !args.AfterWrite)
            {
                // Starting here gives a full one-second pause before the next tick triggers a
                // read.
                pollingTimer.Start();
            }
        }

        /// <summary>
        /// OnSelectedPortChanged event from DeviceSetup tab
        /// </summary>
        /// <param name="obj"></param>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            // Only the stored port changes; no read is started and the timer is left as it was.
            PortNumber = obj.PortNumber;
        }

        /// <summary>
        /// OnConnected event from DeviceSetup Tab
        /// Starts read from USB device if the device is in application mode.
        /// </summary>
        /// <param name="port"></param>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Checks the port carried by the event rather than PortNumber, which may not have been
            // updated yet.
            if (_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                //After connecting USB device and after firmware has been verified read points
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false,GetType().Name);
            }
            else
            {
                // If the device is not connected or not in application mode, polling stops until a
                // later verification succeeds.
                if (pollingTimer != null)
                {
                    pollingTimer.Stop();
                }
            }
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// OnSignOut event override to handle Read/Write visibility.
        /// </summary>
        protected override void OnSignOut()
        {
            // The base handler runs first, so the visibility pass below uses whatever CurrentUser
            // holds after it.
            base.OnSignOut();
            // The same call as in the constructor, repeated so read/write visibility matches the
            // user now signed in.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, null);
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// Manual Dispose to handle Event Aggregator unsubcriptions.
        /// </summary>
        public void Dispose()
        {
            // Stopped first, so no tick can start a read while the subscriptions are being
            // removed.
            if (pollingTimer != null)
            {
                pollingTimer.Stop();
            }
            // Each handler subscribed in the constructor is removed here, so a disposed instance
            // no longer reacts to device, port, read or sign-out events.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
        }
        #endregion


    }
}

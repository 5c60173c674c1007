/*
 * Edits a weekly schedule held on a device: seven weekdays plus a holiday group each have two
 * occupied and two unoccupied times, and every time is stored as a separate hour point and minute
 * point. The constructor maps point names to ids, fetches an AnalogObj per point and starts a
 * read; each ReadDone tagged with this class name rebuilds decimal-hour setpoints through
 * UpdateTime. Each setpoint setter runs ConvertTime, which writes hour and minute back into the
 * points and returns a display string, and flags HasChanges once the view is loaded. Save, or
 * Dispose after a prompt, writes the point ids.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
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
    public class SchedulingViewModel : BaseViewModel, IDisposable
    {
        #region Fields
        /// <summary>
        /// Serial link supplied by the caller and used for every read and write in this class. Read
        /// results reach this view model through OnReadDone, which filters ReadDone events by this
        /// class's type name.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Point ids for the 64 schedule names in _dataPoints just below: eight groups (MON to SUN
        /// plus HOL), each with OCC and UNOCC, HR and MIN, for periods 1 and 2. Only the list
        /// returned by the first CreatePointList call is kept here, and every read, refresh and
        /// write hands it over as an array.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        //Point lists
        private List<string> _dataPoints = new List<string>()
        {
         "MONOCCHR1", "MONOCCMIN1", "MONUNOCCHR1", "MONUNOCCMIN1", "MONOCCHR2",
         "MONOCCMIN2", "MONUNOCCHR2", "MONUNOCCMIN2", "TUEOCCHR1", "TUEOCCMIN1",
         "TUEUNOCCHR1", "TUEUNOCCMIN1", "TUEOCCHR2", "TUEOCCMIN2", "TUEUNOCCHR2",
         "TUEUNOCCMIN2", "WEDOCCHR1", "WEDOCCMIN1", "WEDUNOCCHR1", "WEDUNOCCMIN1",
         "WEDOCCHR2", "WEDOCCMIN2", "WEDUNOCCHR2", "WEDUNOCCMIN2", "THROCCHR1",
         "THROCCMIN1", "THRUNOCCHR1", "THRUNOCCMIN1", "THROCCHR2", "THROCCMIN2",
         "THRUNOCCHR2", "THRUNOCCMIN2", "FRIOCCHR1", "FRIOCCMIN1", "FRIUNOCCHR1",
         "FRIUNOCCMIN1", "FRIOCCHR2", "FRIOCCMIN2", "FRIUNOCCHR2", "FRIUNOCCMIN2",
         "SATOCCHR1", "SATOCCMIN1", "SATUNOCCHR1", "SATUNOCCMIN1", "SATOCCHR2",
         "SATOCCMIN2", "SATUNOCCHR2", "SATUNOCCMIN2", "SUNOCCHR1", "SUNOCCMIN1",
         "SUNUNOCCHR1", "SUNUNOCCMIN1", "SUNOCCHR2", "SUNOCCMIN2", "SUNUNOCCHR2",
         "SUNUNOCCMIN2", "HOLOCCHR1", "HOLOCCMIN1", "HOLUNOCCHR1", "HOLUNOCCMIN1",
         "HOLOCCHR2", "HOLOCCMIN2", "HOLUNOCCHR2", "HOLUNOCCMIN2",

        };
        /// <summary>
        /// Kept apart from the schedule names. The constructor only wants its id, which becomes
        /// _saveParams and is passed to WriteNumericValueAsync instead of being read or written as
        /// a schedule value.
        /// </summary>
        private List<string> _parameters = new List<string>()
        {
            "SAVEPARAMETERS"
        };
        #endregion

        /// <summary>
        /// Order matters here. The point dictionary must be filled before LoadData looks names up.
        /// SaveCommand must exist before anything assigns HasChanges, because that setter casts it.
        /// LoadData must run before any setpoint setter, because ConvertTime writes into the hour
        /// and minute AnalogObj properties that LoadData assigns. The initial read is only started
        /// here; the setpoints stay at their default 0 and the time strings at null until
        /// OnReadDone handles a result.
        /// </summary>
        public SchedulingViewModel(IDeviceDataService deviceDataService,
            ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService,
            IEventAggregator eventAggregator,
            UsbSerialComms serialPort,
            string portNumber) :
            base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            //Command
            BackToHome = new DelegateCommand(ExecuteBackToHome);

            // PortNumber may be null. Both command guards and the connected read at the end of the
            // constructor test it for null first, and OnSelectedPortChanged replaces it later.
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            // Stores this screen's name in the static Utilities.CurrentScreen. The same
            // GetType().Name string also tags every read and write in this class, so that
            // OnReadDone can pick out its own results.
            Utilities.CurrentScreen = GetType().Name;

            // Four subscriptions, each undone in Dispose with the same handler. OnReadDone turns
            // read results into setpoints, so it is subscribed before the read at the end of the
            // constructor is started.
            _eventAggregator.GetEvent<Event.DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<Event.PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<Event.ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<Event.DisconnectEvent>().Subscribe(OnDisconnected);

            // CreatePointList returns the ids and records name-to-id pairs in _activePoints, which
            // is passed by ref. LoadData and the SAVEPARAMETERS lookup both test that dictionary
            // with ContainsKey. Any name missing from it gets a placeholder object instead of a
            // device point.
            _gidPointsToWrite = CreatePointList(_dataPoints, ref _activePoints);
            // This second call only feeds _activePoints; the list it returns is not kept.
            CreatePointList(_parameters, ref _activePoints);

            // A missing SAVEPARAMETERS key leaves _saveParams at 0. OnSaveExecute and Dispose both
            // branch on that 0 to pick which WriteNumericValueAsync arguments to pass.
            if (_activePoints.ContainsKey("SAVEPARAMETERS"))
            {
                _saveParams = _activePoints["SAVEPARAMETERS"];
            }
            else
            {
                _saveParams = 0;
            }

            // Both commands are re-queried from the port, connect and disconnect handlers; only
            // Save is also re-queried from the HasChanges setter. OnSaveCanExecute recomputes
            // HasErrors each time it is asked.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);
            // Each schedule edge of each day gets one command with an object parameter. Every
            // handler converts the value to double and rounds it to two decimals of an hour before
            // assigning the matching setpoint. The Unocc1, Occ2 and Unocc2 handlers first apply
            // the ordering checks shown in their bodies; the Occ1 handlers apply none.
            iSunOcc1 = new DelegateCommand<object>(SunOcc1Changed);
            iSunUnocc1 = new DelegateCommand<object>(SunUnocc1Changed);
            iSunOcc2 = new DelegateCommand<object>(SunOcc2Changed);
            iSunUnocc2 = new DelegateCommand<object>(SunUnocc2Changed);
            iMonOcc1 = new DelegateCommand<object>(MonOcc1Changed);
            iMonUnocc1 = new DelegateCommand<object>(MonUnocc1Changed);
            iMonOcc2 = new DelegateCommand<object>(MonOcc2Changed);
            iMonUnocc2 = new DelegateCommand<object>(MonUnocc2Changed);
            iTueOcc1 = new DelegateCommand<object>(TueOcc1Changed);
            iTueUnocc1 = new DelegateCommand<object>(TueUnocc1Changed);
            iTueOcc2 = new DelegateCommand<object>(TueOcc2Changed);
            iTueUnocc2 = new DelegateCommand<object>(TueUnocc2Changed);
            iWedOcc1 = new DelegateCommand<object>(WedOcc1Changed);
            iWedUnocc1 = new DelegateCommand<object>(WedUnocc1Changed);
            iWedOcc2 = new DelegateCommand<object>(WedOcc2Changed);
            iWedUnocc2 = new DelegateCommand<object>(WedUnocc2Changed);
            iThuOcc1 = new DelegateCommand<object>(ThuOcc1Changed);
            iThuUnocc1 = new DelegateCommand<object>(ThuUnocc1Changed);
            iThuOcc2 = new DelegateCommand<object>(ThuOcc2Changed);
            iThuUnocc2 = new DelegateCommand<object>(ThuUnocc2Changed);
            iFriOcc1 = new DelegateCommand<object>(FriOcc1Changed);
            iFriUnocc1 = new DelegateCommand<object>(FriUnocc1Changed);
            iFriOcc2 = new DelegateCommand<object>(FriOcc2Changed);
            iFriUnocc2 = new DelegateCommand<object>(FriUnocc2Changed);
            iSatOcc1 = new DelegateCommand<object>(SatOcc1Changed);
            iSatUnocc1 = new DelegateCommand<object>(SatUnocc1Changed);
            iSatOcc2 = new DelegateCommand<object>(SatOcc2Changed);
            iSatUnocc2 = new DelegateCommand<object>(SatUnocc2Changed);
            iHolOcc1 = new DelegateCommand<object>(HolOcc1Changed);
            iHolUnocc1 = new DelegateCommand<object>(HolUnocc1Changed);
            iHolOcc2 = new DelegateCommand<object>(HolOcc2Changed);
            iHolUnocc2 = new DelegateCommand<object>(HolUnocc2Changed);

            // Fetches an AnalogObj for every name found and adds it to _analogObjList.
            // Placeholders for absent names stay out of that list, so the visibility call below,
            // the error scan in OnSaveCanExecute and the value-changed subscriptions only ever see
            // real points.
            LoadData();
            // Hands CurrentUser and the loaded point list to the base-class setup. It runs after
            // LoadData because the list is empty before that.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, null, null);

            //Read from Control if already connected
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Reads only when a port is known, it is connected and the device reports the
                // Application state. Task.Run keeps the constructor from waiting on the serial
                // read. The second argument is false here, unlike the true passed by
                // OnRefreshExecute. The values reach the setpoints later, through OnReadDone
                // rather than through a return value.
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }

        #region Command Methods

        /// <summary>
        /// Occ1 is never checked against the other Sunday edges. Example: a value of 7.499 rounds
        /// to 7.5, which the setter's ConvertTime stores as hour 7 and minute 30.
        /// </summary>
        private void SunOcc1Changed(object value)
        {
            SunOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);

        }

        /// <summary>
        /// The guard reads the Unocc1 setpoint as it currently stands, not the incoming value. When
        /// Unocc1 has reached or passed Occ2 while Occ1 is still before Occ2, Unocc1 is pulled back
        /// to a quarter hour before Occ2 and the argument is ignored. Example: Occ1 8, Occ2 17 and
        /// Unocc1 currently 17.5 give Unocc1 16.75, stored as hour 16 and minute 45.
        /// </summary>
        private void SunUnocc1Changed(object value)
        {
            if (SunUnocc1Setpoint >= SunOcc2Setpoint && SunOcc1Setpoint < SunOcc2Setpoint)
                SunUnocc1Setpoint = SunOcc2Setpoint - .25f;
            else
                SunUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Two cases force Occ2 to a quarter hour after Unocc1 and discard the argument. In the
        /// first, Unocc1 is already past Occ2 while Unocc2 is at or after Unocc1. In the second,
        /// Occ2 equals Occ1 while Unocc2 is after Unocc1. Example: Unocc1 12, Occ2 11 and Unocc2 18
        /// give Occ2 12.25, hour 12 and minute 15. Both cases read only the current setpoints.
        /// </summary>
        private void SunOcc2Changed(object value)
        {
            if ((SunUnocc1Setpoint > SunOcc2Setpoint && SunUnocc2Setpoint >= SunUnocc1Setpoint) || (SunOcc2Setpoint == SunOcc1Setpoint && SunUnocc2Setpoint > SunUnocc1Setpoint))
                SunOcc2Setpoint = SunUnocc1Setpoint + .25f;
            else
                SunOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Pulls Unocc2 back to a quarter hour before Occ1 when Unocc2 is at or after Occ1 while
        /// Occ2 is before Occ1. Example: Occ1 8, Occ2 5 and Unocc2 9 give Unocc2 7.75, hour 7 and
        /// minute 45. Otherwise the rounded argument is taken.
        /// </summary>
        private void SunUnocc2Changed(object value)
        {
            if (SunUnocc2Setpoint >= SunOcc1Setpoint && SunOcc2Setpoint < SunOcc1Setpoint)
                SunUnocc2Setpoint = SunOcc1Setpoint - .25f;
            else
                SunUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2); ;
        }

        /// <summary>
        /// Same unguarded rounding as Sunday. Example: 6.256 becomes 6.26, and ConvertTime stores
        /// hour 6 and minute 16, because 0.26 × 60 = 15.6 is printed with F0.
        /// </summary>
        private void MonOcc1Changed(object value)
        {
            MonOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Monday copy of the Unocc1 guard, where equality counts. Example: Occ1 7, Occ2 13 and
        /// Unocc1 currently 13 give Unocc1 12.75, hour 12 and minute 45.
        /// </summary>
        private void MonUnocc1Changed(object value)
        {
            if (MonUnocc1Setpoint >= MonOcc2Setpoint && MonOcc1Setpoint < MonOcc2Setpoint)
                MonUnocc1Setpoint = MonOcc2Setpoint - .25f;
            else
                MonUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Second case, traced. Occ1 and Occ2 are both 9, Unocc1 is 11 and Unocc2 is 15. Occ2
        /// equals Occ1 and Unocc2 is after Unocc1, so Occ2 becomes 11.25 (hour 11, minute 15)
        /// whatever value was passed in.
        /// </summary>
        private void MonOcc2Changed(object value)
        {
            if ((MonUnocc1Setpoint > MonOcc2Setpoint && MonUnocc2Setpoint >= MonUnocc1Setpoint) || (MonOcc2Setpoint == MonOcc1Setpoint && MonUnocc2Setpoint > MonUnocc1Setpoint))
                MonOcc2Setpoint = MonUnocc1Setpoint + .25f;
            else
                MonOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// With Occ1 6 and Occ2 14 the guard is off, so the rounded argument is taken and no other
        /// bound is applied. Example: 17.666 becomes 17.67, stored as hour 17 and minute 40.
        /// </summary>
        private void MonUnocc2Changed(object value)
        {
            if (MonUnocc2Setpoint >= MonOcc1Setpoint && MonOcc2Setpoint < MonOcc1Setpoint)
                MonUnocc2Setpoint = MonOcc1Setpoint - .25f;
            else
                MonUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Tuesday Occ1: 5.004 rounds to 5, hour 5 and minute 0. Like the other Occ1 handlers, it
        /// never looks at the remaining Tuesday setpoints.
        /// </summary>
        private void TueOcc1Changed(object value)
        {
            TueOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);

        }
        /// <summary>
        /// Tuesday Unocc1 guard. Example: Occ1 6.5, Occ2 12 and Unocc1 currently 14 give 11.75
        /// (11:45). With Occ1 not before Occ2, for instance both at 12, the guard is off and the
        /// rounded argument is used.
        /// </summary>
        private void TueUnocc1Changed(object value)
        {
            if (TueUnocc1Setpoint >= TueOcc2Setpoint && TueOcc1Setpoint < TueOcc2Setpoint)
                TueUnocc1Setpoint = TueOcc2Setpoint - .25f;
            else
                TueUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// First case, traced: Unocc1 10, Occ2 9.5 and Unocc2 10 (equal counts) give Occ2 10.25,
        /// hour 10 and minute 15.
        /// </summary>
        private void TueOcc2Changed(object value)
        {
            if ((TueUnocc1Setpoint > TueOcc2Setpoint && TueUnocc2Setpoint >= TueUnocc1Setpoint) || (TueOcc2Setpoint == TueOcc1Setpoint && TueUnocc2Setpoint > TueUnocc1Setpoint))
                TueOcc2Setpoint = TueUnocc1Setpoint + .25f;
            else
                TueOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Unocc2 equal to Occ1 already triggers the pull-back. Example: Occ1 9, Occ2 4 and Unocc2
        /// 9 give Unocc2 8.75.
        /// </summary>
        private void TueUnocc2Changed(object value)
        {
            if (TueUnocc2Setpoint >= TueOcc1Setpoint && TueOcc2Setpoint < TueOcc1Setpoint)
                TueUnocc2Setpoint = TueOcc1Setpoint - .25f;
            else
                TueUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        private void WedOcc1Changed(object value)
        {
            WedOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Wednesday Unocc1: Occ1 7.25, Occ2 16.5 and Unocc1 currently 20 give 16.25, hour 16 and
        /// minute 15.
        /// </summary>
        private void WedUnocc1Changed(object value)
        {
            if (WedUnocc1Setpoint >= WedOcc2Setpoint && WedOcc1Setpoint < WedOcc2Setpoint)
                WedUnocc1Setpoint = WedOcc2Setpoint - .25f;
            else
                WedUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Both cases can hold at once. Example: Occ1 and Occ2 both 0, Unocc1 17 and Unocc2 23.99.
        /// Occ2 then becomes 17.25, so a second period still starting at 0 lands a quarter hour
        /// after Unocc1.
        /// </summary>
        private void WedOcc2Changed(object value)
        {
            if ((WedUnocc1Setpoint > WedOcc2Setpoint && WedUnocc2Setpoint >= WedUnocc1Setpoint) || (WedOcc2Setpoint == WedOcc1Setpoint && WedUnocc2Setpoint > WedUnocc1Setpoint))
                WedOcc2Setpoint = WedUnocc1Setpoint + .25f;
            else
                WedOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Both conditions must hold. With Unocc2 10, Occ1 8 and Occ2 9 the guard is off, because
        /// Occ2 is not before Occ1, and the rounded argument is stored.
        /// </summary>
        private void WedUnocc2Changed(object value)
        {
            if (WedUnocc2Setpoint >= WedOcc1Setpoint && WedOcc2Setpoint < WedOcc1Setpoint)
                WedUnocc2Setpoint = WedOcc1Setpoint - .25f;
            else
                WedUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Rounding keeps hundredths of an hour. Example: 8.126 becomes 8.13, and its minute part
        /// 0.13 × 60 = 7.8 is printed as "8".
        /// </summary>
        private void ThuOcc1Changed(object value)
        {
            ThuOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Same guard as the other days; the unindented assignment still belongs to the else
        /// branch. Example: Occ1 9, Occ2 18.25 and Unocc1 currently 19 give 18.0, hour 18 and
        /// minute 0.
        /// </summary>
        private void ThuUnocc1Changed(object value)
        {
            if (ThuUnocc1Setpoint >= ThuOcc2Setpoint && ThuOcc1Setpoint < ThuOcc2Setpoint)
                ThuUnocc1Setpoint = ThuOcc2Setpoint - .25f;
            else
            ThuUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Example where neither case holds: Occ1 8, Unocc1 14, Occ2 13 and Unocc2 12. The first
        /// case fails because Unocc2 is before Unocc1; the second fails because Occ2 differs from
        /// Occ1. The incoming value is used.
        /// </summary>
        private void ThuOcc2Changed(object value)
        {
            if ((ThuUnocc1Setpoint > ThuOcc2Setpoint && ThuUnocc2Setpoint >= ThuUnocc1Setpoint) || (ThuOcc2Setpoint == ThuOcc1Setpoint && ThuUnocc2Setpoint > ThuUnocc1Setpoint))
                ThuOcc2Setpoint = ThuUnocc1Setpoint + .25f;
            else
                ThuOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Thursday Unocc2: Occ1 10.5, Occ2 3 and Unocc2 12 give 10.25, hour 10 and minute 15.
        /// </summary>
        private void ThuUnocc2Changed(object value)
        {
            if (ThuUnocc2Setpoint >= ThuOcc1Setpoint && ThuOcc2Setpoint < ThuOcc1Setpoint)
                ThuUnocc2Setpoint = ThuOcc1Setpoint - .25f;
            else
                ThuUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Friday Occ1: 12.5 passes through unchanged, and the setter's ConvertTime turns it into
        /// hour 12, minute 30 and the FriOcc1Time text.
        /// </summary>
        private void FriOcc1Changed(object value)
        {
            FriOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Friday Unocc1: Occ1 8, Occ2 12.5 and Unocc1 currently 12.5 give 12.25, hour 12 and
        /// minute 15.
        /// </summary>
        private void FriUnocc1Changed(object value)
        {
            if (FriUnocc1Setpoint >= FriOcc2Setpoint && FriOcc1Setpoint < FriOcc2Setpoint)
                FriUnocc1Setpoint = FriOcc2Setpoint - .25f;
            else
                FriUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// First case near the end of the day: Occ2 23, Unocc1 23.5 and Unocc2 23.99 give Occ2
        /// 23.75, hour 23 and minute 45.
        /// </summary>
        private void FriOcc2Changed(object value)
        {
            if ((FriUnocc1Setpoint > FriOcc2Setpoint && FriUnocc2Setpoint >= FriUnocc1Setpoint) || (FriOcc2Setpoint == FriOcc1Setpoint && FriUnocc2Setpoint > FriUnocc1Setpoint))
                FriOcc2Setpoint = FriUnocc1Setpoint + .25f;
            else
                FriOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Friday Unocc2: Occ1 7, Occ2 6.75 and Unocc2 7 meet both conditions, so Unocc2 becomes
        /// 6.75, the same value Occ2 holds.
        /// </summary>
        private void FriUnocc2Changed(object value)
        {
            if (FriUnocc2Setpoint >= FriOcc1Setpoint && FriOcc2Setpoint < FriOcc1Setpoint)
                FriUnocc2Setpoint = FriOcc1Setpoint - .25f;
            else
                FriUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Saturday Occ1 is only rounded here. The other place that changes it is SatBool, which
        /// moves it to 20 when the second period is switched on while Occ1 sits at 22 or later.
        /// </summary>
        private void SatOcc1Changed(object value)
        {
            SatOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Saturday Unocc1: Occ1 10, Occ2 15 and Unocc1 currently 16 give 14.75, hour 14 and minute
        /// 45.
        /// </summary>
        private void SatUnocc1Changed(object value)
        {
            if (SatUnocc1Setpoint >= SatOcc2Setpoint && SatOcc1Setpoint < SatOcc2Setpoint)
                SatUnocc1Setpoint = SatOcc2Setpoint - .25f;
            else
                SatUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Second case: Occ1 and Occ2 both 6, Unocc1 8 and Unocc2 20 give Occ2 8.25, hour 8 and
        /// minute 15.
        /// </summary>
        private void SatOcc2Changed(object value)
        {
            if ((SatUnocc1Setpoint > SatOcc2Setpoint && SatUnocc2Setpoint >= SatUnocc1Setpoint) || (SatOcc2Setpoint == SatOcc1Setpoint && SatUnocc2Setpoint > SatUnocc1Setpoint))
                SatOcc2Setpoint = SatUnocc1Setpoint + .25f;
            else
                SatOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Saturday Unocc2: Occ1 12, Occ2 11.5 and Unocc2 13 give 11.75, hour 11 and minute 45.
        /// </summary>
        private void SatUnocc2Changed(object value)
        {
            if (SatUnocc2Setpoint >= SatOcc1Setpoint && SatOcc2Setpoint < SatOcc1Setpoint)
                SatUnocc2Setpoint = SatOcc1Setpoint - .25f;
            else
                SatUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// The holiday group gets the same handlers as the weekdays. Example: 0.25 becomes hour 0
        /// and minute 15.
        /// </summary>
        private void HolOcc1Changed(object value)
        {
            HolOcc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// Holiday Unocc1: Occ1 5, Occ2 9 and Unocc1 currently 9.5 give 8.75, hour 8 and minute 45.
        /// </summary>
        private void HolUnocc1Changed(object value)
        {
            if (HolUnocc1Setpoint >= HolOcc2Setpoint && HolOcc1Setpoint < HolOcc2Setpoint)
                HolUnocc1Setpoint = HolOcc2Setpoint - .25f;
            else
                HolUnocc1Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }

        /// <summary>
        /// First case: Unocc1 16, Occ2 15.75 and Unocc2 21 give Occ2 16.25, hour 16 and minute 15.
        /// </summary>
        private void HolOcc2Changed(object value)
        {
            if ((HolUnocc1Setpoint > HolOcc2Setpoint && HolUnocc2Setpoint >= HolUnocc1Setpoint) || (HolOcc2Setpoint == HolOcc1Setpoint && HolUnocc2Setpoint > HolUnocc1Setpoint))
                HolOcc2Setpoint = HolUnocc1Setpoint + .25f;
            else
                HolOcc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        /// <summary>
        /// Holiday Unocc2: Occ1 11, Occ2 2 and Unocc2 11.25 give 10.75, hour 10 and minute 45.
        /// </summary>
        private void HolUnocc2Changed(object value)
        {
            if (HolUnocc2Setpoint >= HolOcc1Setpoint && HolOcc2Setpoint < HolOcc1Setpoint)
                HolUnocc2Setpoint = HolOcc1Setpoint - .25f;
            else
                HolUnocc2Setpoint = (float)Math.Round(Convert.ToDouble(value), 2);
        }
        #endregion

        #region Private Data Load Metheros
        /// <summary>
        /// Gives each of the 64 names its property. A name present in _activePoints gets the device
        /// data service's object, keyed by the id's string form, and is added to _analogObjList. An
        /// absent name gets a hidden placeholder whose PresentValue is "0". UpdateTime parses that
        /// to 0, and the first-load checks in OnReadDone treat it as an unused second period.
        /// </summary>
        private void LoadData()
        {
            // One try covers every block. An exception from any lookup ends the method at that
            // point and is reported through ShowDataPointExceptionMessage with this class name.
            try
            {
                // LoadData method initializes various analog objects and populates them with data from the device.

                const string defaultPresentValue = "0";
                // SunOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("SUNOCCHR1"))
                {
                    // The dictionary value is an int id, and GetAnalogObj receives its string
                    // form. Adding the object to _analogObjList is what makes it take part in
                    // visibility, error checks and value-changed tracking.
                    SunOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["SUNOCCHR1"].ToString());
                    _analogObjList.Add(SunOcc1Hour);
                }
                else
                {
                    // Initialize with default values if the required data point doesn't exist.
                    SunOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SunOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("SUNOCCMIN1"))
                {
                    SunOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["SUNOCCMIN1"].ToString());
                    _analogObjList.Add(SunOcc1Min);
                }
                else
                {
                    // Minute placeholders differ from hour placeholders only in EnglishUnits.
                    // Their "0" adds 0/60 = 0 hours in UpdateTime.
                    SunOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SunOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("SUNOCCHR2"))
                {
                    SunOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["SUNOCCHR2"].ToString());
                    _analogObjList.Add(SunOcc2Hour);
                }
                else
                {
                    SunOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SunOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("SUNOCCMIN2"))
                {
                    SunOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["SUNOCCMIN2"].ToString());
                    _analogObjList.Add(SunOcc2Min);
                }
                else
                {
                    SunOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SunUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("SUNUNOCCHR1"))
                {
                    SunUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["SUNUNOCCHR1"].ToString());
                    _analogObjList.Add(SunUnocc1Hour);
                }
                else
                {
                    SunUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SunUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("SUNUNOCCMIN1"))
                {
                    SunUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["SUNUNOCCMIN1"].ToString());
                    _analogObjList.Add(SunUnocc1Min);
                }
                else
                {
                    SunUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SunUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("SUNUNOCCHR2"))
                {
                    SunUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["SUNUNOCCHR2"].ToString());
                    _analogObjList.Add(SunUnocc2Hour);
                }
                else
                {
                    SunUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SunUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("SUNUNOCCMIN2"))
                {
                    SunUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["SUNUNOCCMIN2"].ToString());
                    _analogObjList.Add(SunUnocc2Min);
                }
                else
                {
                    SunUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // MonOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("MONOCCHR1"))
                {
                    // Monday blocks follow the same lookup-or-placeholder pattern; the point names
                    // start with MON.
                    MonOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["MONOCCHR1"].ToString());
                    _analogObjList.Add(MonOcc1Hour);
                }
                else
                {
                    MonOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // MonOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("MONOCCMIN1"))
                {
                    MonOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["MONOCCMIN1"].ToString());
                    _analogObjList.Add(MonOcc1Min);
                }
                else
                {
                    MonOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // MonOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("MONOCCHR2"))
                {
                    MonOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["MONOCCHR2"].ToString());
                    _analogObjList.Add(MonOcc2Hour);
                }
                else
                {
                    MonOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // MonOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("MONOCCMIN2"))
                {
                    MonOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["MONOCCMIN2"].ToString());
                    _analogObjList.Add(MonOcc2Min);
                }
                else
                {
                    MonOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // MonUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("MONUNOCCHR1"))
                {
                    MonUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["MONUNOCCHR1"].ToString());
                    _analogObjList.Add(MonUnocc1Hour);
                }
                else
                {
                    MonUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // MonUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("MONUNOCCMIN1"))
                {
                    MonUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["MONUNOCCMIN1"].ToString());
                    _analogObjList.Add(MonUnocc1Min);
                }
                else
                {
                    MonUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // MonUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("MONUNOCCHR2"))
                {
                    MonUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["MONUNOCCHR2"].ToString());
                    _analogObjList.Add(MonUnocc2Hour);
                }
                else
                {
                    MonUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // MonUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("MONUNOCCMIN2"))
                {
                    MonUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["MONUNOCCMIN2"].ToString());
                    _analogObjList.Add(MonUnocc2Min);
                }
                else
                {
                    MonUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // TueOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("TUEOCCHR1"))
                {
                    // Tuesday blocks read the TUE names.
                    TueOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["TUEOCCHR1"].ToString());
                    _analogObjList.Add(TueOcc1Hour);
                }
                else
                {
                    TueOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // TueOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("TUEOCCMIN1"))
                {
                    TueOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["TUEOCCMIN1"].ToString());
                    _analogObjList.Add(TueOcc1Min);
                }
                else
                {
                    TueOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // TueOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("TUEOCCHR2"))
                {
                    TueOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["TUEOCCHR2"].ToString());
                    _analogObjList.Add(TueOcc2Hour);
                }
                else
                {
                    TueOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // TueOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("TUEOCCMIN2"))
                {
                    TueOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["TUEOCCMIN2"].ToString());
                    _analogObjList.Add(TueOcc2Min);
                }
                else
                {
                    TueOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // TueUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("TUEUNOCCHR1"))
                {
                    TueUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["TUEUNOCCHR1"].ToString());
                    _analogObjList.Add(TueUnocc1Hour);
                }
                else
                {
                    TueUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // TueUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("TUEUNOCCMIN1"))
                {
                    TueUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["TUEUNOCCMIN1"].ToString());
                    _analogObjList.Add(TueUnocc1Min);
                }
                else
                {
                    TueUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // TueUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("TUEUNOCCHR2"))
                {
                    TueUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["TUEUNOCCHR2"].ToString());
                    _analogObjList.Add(TueUnocc2Hour);
                }
                else
                {
                    TueUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // TueUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("TUEUNOCCMIN2"))
                {
                    TueUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["TUEUNOCCMIN2"].ToString());
                    _analogObjList.Add(TueUnocc2Min);
                }
                else
                {
                    TueUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // WedOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("WEDOCCHR1"))
                {
                    // Wednesday blocks read the WED names.
                    WedOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["WEDOCCHR1"].ToString());
                    _analogObjList.Add(WedOcc1Hour);
                }
                else
                {
                    WedOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // WedOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("WEDOCCMIN1"))
                {
                    WedOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["WEDOCCMIN1"].ToString());
                    _analogObjList.Add(WedOcc1Min);
                }
                else
                {
                    WedOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // WedOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("WEDOCCHR2"))
                {
                    WedOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["WEDOCCHR2"].ToString());
                    _analogObjList.Add(WedOcc2Hour);
                }
                else
                {
                    WedOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // WedOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("WEDOCCMIN2"))
                {
                    WedOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["WEDOCCMIN2"].ToString());
                    _analogObjList.Add(WedOcc2Min);
                }
                else
                {
                    WedOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // WedUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("WEDUNOCCHR1"))
                {
                    WedUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["WEDUNOCCHR1"].ToString());
                    _analogObjList.Add(WedUnocc1Hour);
                }
                else
                {
                    WedUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // WedUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("WEDUNOCCMIN1"))
                {
                    WedUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["WEDUNOCCMIN1"].ToString());
                    _analogObjList.Add(WedUnocc1Min);
                }
                else
                {
                    WedUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // WedUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("WEDUNOCCHR2"))
                {
                    WedUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["WEDUNOCCHR2"].ToString());
                    _analogObjList.Add(WedUnocc2Hour);
                }
                else
                {
                    WedUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // WedUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("WEDUNOCCMIN2"))
                {
                    WedUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["WEDUNOCCMIN2"].ToString());
                    _analogObjList.Add(WedUnocc2Min);
                }
                else
                {
                    WedUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // ThuOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("THROCCHR1"))
                {
                    // Thursday point names use THR, while the properties they fill use Thu.
                    ThuOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["THROCCHR1"].ToString());
                    _analogObjList.Add(ThuOcc1Hour);
                }
                else
                {
                    ThuOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // ThuOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("THROCCMIN1"))
                {
                    ThuOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["THROCCMIN1"].ToString());
                    _analogObjList.Add(ThuOcc1Min);
                }
                else
                {
                    ThuOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // ThuOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("THROCCHR2"))
                {
                    ThuOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["THROCCHR2"].ToString());
                    _analogObjList.Add(ThuOcc2Hour);
                }
                else
                {
                    ThuOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // ThuOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("THROCCMIN2"))
                {
                    ThuOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["THROCCMIN2"].ToString());
                    _analogObjList.Add(ThuOcc2Min);
                }
                else
                {
                    ThuOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // Repeat the same pattern for ThuUnocc1Hour, ThuUnocc1Min, ThuUnocc2Hour, and ThuUnocc2Min.
                if (_activePoints.ContainsKey("THRUNOCCHR1"))
                {
                    // THRUNOCCHR1 fills ThuUnocc1Hour; a missing point gets an hour placeholder.
                    ThuUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["THRUNOCCHR1"].ToString());
                    _analogObjList.Add(ThuUnocc1Hour);
                }
                else
                {
                    ThuUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                if (_activePoints.ContainsKey("THRUNOCCMIN1"))
                {
                    ThuUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["THRUNOCCMIN1"].ToString());
                    _analogObjList.Add(ThuUnocc1Min);
                }
                else
                {
                    ThuUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                if (_activePoints.ContainsKey("THRUNOCCHR2"))
                {
                    ThuUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["THRUNOCCHR2"].ToString());
                    _analogObjList.Add(ThuUnocc2Hour);
                }
                else
                {
                    ThuUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                if (_activePoints.ContainsKey("THRUNOCCMIN2"))
                {
                    ThuUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["THRUNOCCMIN2"].ToString());
                    _analogObjList.Add(ThuUnocc2Min);
                }
                else
                {
                    ThuUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // FriOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("FRIOCCHR1"))
                {
                    // Friday blocks read the FRI names.
                    FriOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["FRIOCCHR1"].ToString());
                    _analogObjList.Add(FriOcc1Hour);
                }
                else
                {
                    FriOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // FriOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("FRIOCCMIN1"))
                {
                    FriOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["FRIOCCMIN1"].ToString());
                    _analogObjList.Add(FriOcc1Min);
                }
                else
                {
                    FriOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // FriOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("FRIOCCHR2"))
                {
                    FriOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["FRIOCCHR2"].ToString());
                    _analogObjList.Add(FriOcc2Hour);
                }
                else
                {
                    FriOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // FriOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("FRIOCCMIN2"))
                {
                    FriOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["FRIOCCMIN2"].ToString());
                    _analogObjList.Add(FriOcc2Min);
                }
                else
                {
                    FriOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // Repeat the same pattern for FriUnocc1Hour, FriUnocc1Min, FriUnocc2Hour, and FriUnocc2Min.
                if (_activePoints.ContainsKey("FRIUNOCCHR1"))
                {
                    FriUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["FRIUNOCCHR1"].ToString());
                    _analogObjList.Add(FriUnocc1Hour);
                }
                else
                {
                    FriUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                if (_activePoints.ContainsKey("FRIUNOCCMIN1"))
                {
                    FriUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["FRIUNOCCMIN1"].ToString());
                    _analogObjList.Add(FriUnocc1Min);
                }
                else
                {
                    FriUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                if (_activePoints.ContainsKey("FRIUNOCCHR2"))
                {
                    FriUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["FRIUNOCCHR2"].ToString());
                    _analogObjList.Add(FriUnocc2Hour);
                }
                else
                {
                    FriUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                if (_activePoints.ContainsKey("FRIUNOCCMIN2"))
                {
                    FriUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["FRIUNOCCMIN2"].ToString());
                    _analogObjList.Add(FriUnocc2Min);
                }
                else
                {
                    FriUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SatOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("SATOCCHR1"))
                {
                    // Saturday blocks read the SAT names.
                    SatOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["SATOCCHR1"].ToString());
                    _analogObjList.Add(SatOcc1Hour);
                }
                else
                {
                    SatOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SatOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("SATOCCMIN1"))
                {
                    SatOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["SATOCCMIN1"].ToString());
                    _analogObjList.Add(SatOcc1Min);
                }
                else
                {
                    SatOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SatOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("SATOCCHR2"))
                {
                    SatOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["SATOCCHR2"].ToString());
                    _analogObjList.Add(SatOcc2Hour);
                }
                else
                {
                    SatOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SatOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("SATOCCMIN2"))
                {
                    SatOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["SATOCCMIN2"].ToString());
                    _analogObjList.Add(SatOcc2Min);
                }
                else
                {
                    SatOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SatUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("SATUNOCCHR1"))
                {
                    SatUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["SATUNOCCHR1"].ToString());
                    _analogObjList.Add(SatUnocc1Hour);
                }
                else
                {
                    SatUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SatUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("SATUNOCCMIN1"))
                {
                    SatUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["SATUNOCCMIN1"].ToString());
                    _analogObjList.Add(SatUnocc1Min);
                }
                else
                {
                    SatUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // SatUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("SATUNOCCHR2"))
                {
                    SatUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["SATUNOCCHR2"].ToString());
                    _analogObjList.Add(SatUnocc2Hour);
                }
                else
                {
                    SatUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // SatUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("SATUNOCCMIN2"))
                {
                    SatUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["SATUNOCCMIN2"].ToString());
                    _analogObjList.Add(SatUnocc2Min);
                }
                else
                {
                    SatUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // HolOcc1Hour analog object initialization.
                if (_activePoints.ContainsKey("HOLOCCHR1"))
                {
                    // Holiday blocks read the HOL names and fill the Hol properties.
                    HolOcc1Hour = _deviceDataService.GetAnalogObj(_activePoints["HOLOCCHR1"].ToString());
                    _analogObjList.Add(HolOcc1Hour);
                }
                else
                {
                    HolOcc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // HolOcc1Min analog object initialization.
                if (_activePoints.ContainsKey("HOLOCCMIN1"))
                {
                    HolOcc1Min = _deviceDataService.GetAnalogObj(_activePoints["HOLOCCMIN1"].ToString());
                    _analogObjList.Add(HolOcc1Min);
                }
                else
                {
                    HolOcc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // HolOcc2Hour analog object initialization.
                if (_activePoints.ContainsKey("HOLOCCHR2"))
                {
                    HolOcc2Hour = _deviceDataService.GetAnalogObj(_activePoints["HOLOCCHR2"].ToString());
                    _analogObjList.Add(HolOcc2Hour);
                }
                else
                {
                    HolOcc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // HolOcc2Min analog object initialization.
                if (_activePoints.ContainsKey("HOLOCCMIN2"))
                {
                    HolOcc2Min = _deviceDataService.GetAnalogObj(_activePoints["HOLOCCMIN2"].ToString());
                    _analogObjList.Add(HolOcc2Min);
                }
                else
                {
                    HolOcc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // HolUnocc1Hour analog object initialization.
                if (_activePoints.ContainsKey("HOLUNOCCHR1"))
                {
                    HolUnocc1Hour = _deviceDataService.GetAnalogObj(_activePoints["HOLUNOCCHR1"].ToString());
                    _analogObjList.Add(HolUnocc1Hour);
                }
                else
                {
                    HolUnocc1Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // HolUnocc1Min analog object initialization.
                if (_activePoints.ContainsKey("HOLUNOCCMIN1"))
                {
                    HolUnocc1Min = _deviceDataService.GetAnalogObj(_activePoints["HOLUNOCCMIN1"].ToString());
                    _analogObjList.Add(HolUnocc1Min);
                }
                else
                {
                    HolUnocc1Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }

                // HolUnocc2Hour analog object initialization.
                if (_activePoints.ContainsKey("HOLUNOCCHR2"))
                {
                    HolUnocc2Hour = _deviceDataService.GetAnalogObj(_activePoints["HOLUNOCCHR2"].ToString());
                    _analogObjList.Add(HolUnocc2Hour);
                }
                else
                {
                    HolUnocc2Hour = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "hour", Visibility = false };
                }

                // HolUnocc2Min analog object initialization.
                if (_activePoints.ContainsKey("HOLUNOCCMIN2"))
                {
                    HolUnocc2Min = _deviceDataService.GetAnalogObj(_activePoints["HOLUNOCCMIN2"].ToString());
                    _analogObjList.Add(HolUnocc2Min);
                }
                else
                {
                    HolUnocc2Min = new AnalogObj { PresentValue = defaultPresentValue, EnglishUnits = "minute", Visibility = false };
                }
            }
            catch (Exception ex)
            {
                // Reports the failure with this class name; properties already assigned before the
                // exception keep their objects.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }
        #endregion
        #region OnCommand Methods

        /// <summary>
        /// Enabled when a port is chosen and the comms data service reports it connected. Unlike
        /// the constructor's read, this guard does not check the device state.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// async void, so the caller, whether the command or OnReadDone, does not wait for it.
        /// After the awaited read, every day whose two second-period setpoints are both 0 has its
        /// Bool switched off.
        /// </summary>
        private async void OnRefreshExecute()
        {
            // Passes true as the second argument, where the connect-time reads pass false. The
            // checks below use whatever setpoints are held once this task completes.
            await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
            // Switching a Bool off runs its setter, which writes 0 to both second-period setpoints
            // again and rewrites their hour and minute points to "0". It also assigns HasChanges
            // true, which only takes effect while _viewLoaded is true. Days with any non-zero
            // second-period setpoint keep their current Bool.
            if (SunUnocc2Setpoint == 0f && SunOcc2Setpoint == 0f)
            {
                SunBool = false;
            }
            if (MonUnocc2Setpoint == 0f && MonOcc2Setpoint == 0f)
            {
                MonBool = false;
            }
            if (TueUnocc2Setpoint == 0f && TueOcc2Setpoint == 0f)
            {
                TueBool = false;
            }
            if (WedUnocc2Setpoint == 0f && WedOcc2Setpoint == 0f)
            {
                WedBool = false;
            }
            if (ThuUnocc2Setpoint == 0f && ThuOcc2Setpoint == 0f)
            {
                ThuBool = false;
            }
            if (FriUnocc2Setpoint == 0f && FriOcc2Setpoint == 0f)
            {
                FriBool = false;
            }
            if (SatUnocc2Setpoint == 0f && SatOcc2Setpoint == 0f)
            {
                SatBool = false;
            }
            if (HolUnocc2Setpoint == 0f && HolOcc2Setpoint == 0f)
            {
                HolBool = false;
            }

        }

        /// <summary>
        /// Runs whenever the command's CanExecute is queried, and rewrites HasErrors each time as a
        /// side effect.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            // Only real points are in _analogObjList, so placeholders never block Save. The loop
            // stops at the first point that reports HasError.
            foreach (AnalogObj analogObj in _analogObjList)
            {
                if (analogObj.HasError)
                {
                    HasErrors = true;
                    break;
                }
            }

            //Save button is enabled if no point has errors,
            //HasChanges is true and the port is connected.
            return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Asks with a WinForms MessageBox; only Yes writes, and No or Cancel leaves values and
        /// HasChanges as they are. The write covers every id in _gidPointsToWrite, not just the
        /// edited ones.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // A _saveParams of 0 means no SAVEPARAMETERS id was found, and the write passes
                // false and null. Otherwise it passes true and the id.
                if (_saveParams == 0)
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(),
                    GetType().Name, false, null, true);
                }
                else
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(),
                        GetType().Name, true, _saveParams, true);
                }
                // Runs after the awaited write returns. HasChanges is not cleared here; in this
                // class it is reset by OnReadDone's after-write branch, OnDisconnected or Dispose.
                ShowChangesSaved();
            }
        }
        #endregion
        #region Event Subscriber methods

        //Event for PortSelectedEvent
        private void OnSelectedPortChanged(Event.PortSelectedEventArgs obj)
        {
            // A port change re-evaluates both commands, since each tests PortNumber for null and
            // for a live connection.
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        //Event for Connect Event
        private async void OnConnected(Event.DeviceVerifiedEventArgs args)
        {
            // Tests the port carried by the event, not PortNumber. A read is awaited only when
            // that port is connected; the command states are refreshed either way.
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
            }
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        //Event for Disconnect Event
        private void OnDisconnected()
        {
            // HasChanges is cleared first because its setter ignores changes once _viewLoaded is
            // false. With _viewLoaded false, the next matching ReadDone goes through the
            // first-load branch again and calls SubscribeValueChanged, so the matching unsubscribe
            // is done here.
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, null, null);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Ignores events for other view models by comparing the name that tagged the read with
        /// this type's name. A loaded view getting an after-write result reloads setpoints and
        /// clears HasChanges. An unloaded view runs the full first-load sequence. A loaded view
        /// getting a result without AfterWrite changes nothing.
        /// </summary>
        private void OnReadDone(Event.ReadDoneEventArgs args)
        {
            //Check if the args match the requirements
            if (args.ViewModel == GetType().Name)
            {
                //Check if this is a read after a write
                if (_viewLoaded && args.AfterWrite)
                {
                    // UpdateTime goes through the setpoint setters, which flag HasChanges while
                    // the view is loaded. The reset right after undoes that, so values just read
                    // are not counted as edits.
                    UpdateTime();
                    HasChanges = false;
                }
                //Check if this is the first time the event is running
                if (!_viewLoaded)
                {
                    // UpdateTime runs before _viewLoaded becomes true, so the setters fill
                    // setpoints and time strings without touching HasChanges.
                    UpdateTime();
                    _viewLoaded = true;
                    // Value-changed tracking starts only after the first load; OnDisconnected and
                    // Dispose hold the matching unsubscribe.
                    SubscribeValueChanged(_analogObjList, null, null);
                    HasChanges = false;
                    // A second period counts as unused when its four points all read exactly "0",
                    // the same text the placeholders carry. Example: Sunday Occ2 at hour "7",
                    // minute "0" makes SunBool true. _viewLoaded is already true and the
                    // HasChanges reset comes before these assignments, so each Bool assignment
                    // leaves HasChanges set.
                    if (SunUnocc2Hour.PresentValue == "0" && SunUnocc2Min.PresentValue == "0" && SunOcc2Hour.PresentValue == "0" && SunOcc2Min.PresentValue == "0")
                    {
                        SunBool = false;
                    }
                    else
                    {
                        SunBool = true;
                    }
                    if (MonUnocc2Hour.PresentValue == "0" && MonUnocc2Min.PresentValue == "0" && MonOcc2Hour.PresentValue == "0" && MonOcc2Min.PresentValue == "0")
                    {
                        MonBool = false;
                    }
                    else
                    {
                        MonBool = true;
                    }
                    if (TueUnocc2Hour.PresentValue == "0" && TueUnocc2Min.PresentValue == "0" && TueOcc2Hour.PresentValue == "0" && TueOcc2Min.PresentValue == "0")
                    {
                        TueBool = false;
                    }
                    else
                    {
                        TueBool = true;
                    }
                    if (WedUnocc2Hour.PresentValue == "0" && WedUnocc2Min.PresentValue == "0" && WedOcc2Hour.PresentValue == "0" && WedOcc2Min.PresentValue == "0")
                    {
                        WedBool = false;
                    }
                    else
                    {
                        WedBool = true;
                    }
                    if (ThuUnocc2Hour.PresentValue == "0" && ThuUnocc2Min.PresentValue == "0" && ThuOcc2Hour.PresentValue == "0" && ThuOcc2Min.PresentValue == "0")
                    {
                        ThuBool = false;
                    }
                    else
                    {
                        ThuBool = true;
                    }
                    if (FriUnocc2Hour.PresentValue == "0" && FriUnocc2Min.PresentValue == "0" && FriOcc2Hour.PresentValue == "0" && FriOcc2Min.PresentValue == "0")
                    {
                        FriBool = false;
                    }
                    else
                    {
                        FriBool = true;
                    }
                    if (SatUnocc2Hour.PresentValue == "0" && SatUnocc2Min.PresentValue == "0" && SatOcc2Hour.PresentValue == "0" && SatOcc2Min.PresentValue == "0")
                    {
                        SatBool = false;
                    }
                    else
                    {
                        SatBool = true;
                    }
                    if (HolUnocc2Hour.PresentValue == "0" && HolUnocc2Min.PresentValue == "0" && HolOcc2Hour.PresentValue == "0" && HolOcc2Min.PresentValue == "0")
                    {
                        HolBool = false;
                    }
                    else
                    {
                        HolBool = true;
                    }
                    // Starts a refresh read without waiting for it, passing true as its second
                    // argument. A later matching ReadDone with AfterWrite set and the view loaded
                    // runs UpdateTime and clears HasChanges.
                    OnRefreshExecute();
                }
            }
        }
        #endregion

        #region Private Helper Metheods

        /// <summary>
        /// Splits a decimal-hour setpoint into the hour and minute objects passed in and returns
        /// the time as a short time string. Placeholders are written the same way as real points.
        /// Example: 7.75 gives hour "7" and minute "45". Example: 23.99 gives 0.99 × 60 = 59.4,
        /// printed as "59", so 23:59.
        /// </summary>
        private string ConvertTime(float setpoint, AnalogObj dataHour, AnalogObj dataMin)
        {
            // Casting to uint truncates, so 9.9 gives hour 9 and the 0.9 fraction goes to the
            // minute part.
            uint ahours = (uint)setpoint;
            dataHour.PresentValue = ahours.ToString();
            // F0 rounds the minute count to a whole number. Example: a setpoint of 7.33 yields
            // 19.8, printed as "20", which matches the 20 minutes UpdateTime turned into 0.33.
            dataMin.PresentValue = ((setpoint - ahours) * 60).ToString("F0");

            // The two strings are joined as hour:minute and parsed with the en-US culture.
            // ToShortTimeString then formats the result with the current culture, so the display
            // text can differ from the joined string.
            return DateTime.Parse(dataHour.PresentValue + ":" + dataMin.PresentValue, CultureInfo.GetCultureInfo("en-US")).ToShortTimeString();
        }

        /// <summary>
        /// Inverse of ConvertTime for all 32 setpoints: the hour plus minutes divided by 60,
        /// rounded to two decimals. Example: hour "7" and minute "20" give 7 + 0.33 = 7.33. Each
        /// assignment goes through the setter, so the hour and minute points are rewritten from the
        /// setpoint and the time string is refreshed.
        /// </summary>
        private void UpdateTime()
        {
            // The order of these assignments does not matter, because the setters apply no cross
            // checks; only the command handlers do.
            SunOcc1Setpoint = float.Parse(SunOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(SunOcc1Min.PresentValue) / 60, 2);
            SunUnocc1Setpoint = float.Parse(SunUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(SunUnocc1Min.PresentValue) / 60, 2);
            SunOcc2Setpoint = float.Parse(SunOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(SunOcc2Min.PresentValue) / 60, 2);
            SunUnocc2Setpoint = float.Parse(SunUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(SunUnocc2Min.PresentValue) / 60, 2);
            MonOcc1Setpoint = float.Parse(MonOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(MonOcc1Min.PresentValue) / 60, 2);
            MonUnocc1Setpoint = float.Parse(MonUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(MonUnocc1Min.PresentValue) / 60, 2);
            MonOcc2Setpoint = float.Parse(MonOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(MonOcc2Min.PresentValue) / 60, 2);
            MonUnocc2Setpoint = float.Parse(MonUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(MonUnocc2Min.PresentValue) / 60, 2);
            TueOcc1Setpoint = float.Parse(TueOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(TueOcc1Min.PresentValue) / 60, 2);
            TueUnocc1Setpoint = float.Parse(TueUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(TueUnocc1Min.PresentValue) / 60, 2);
            TueOcc2Setpoint = float.Parse(TueOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(TueOcc2Min.PresentValue) / 60, 2);
            TueUnocc2Setpoint = float.Parse(TueUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(TueUnocc2Min.PresentValue) / 60, 2);
            WedOcc1Setpoint = float.Parse(WedOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(WedOcc1Min.PresentValue) / 60, 2);
            WedUnocc1Setpoint = float.Parse(WedUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(WedUnocc1Min.PresentValue) / 60, 2);
            WedOcc2Setpoint = float.Parse(WedOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(WedOcc2Min.PresentValue) / 60, 2);
            WedUnocc2Setpoint = float.Parse(WedUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(WedUnocc2Min.PresentValue) / 60, 2);
            ThuOcc1Setpoint = float.Parse(ThuOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(ThuOcc1Min.PresentValue) / 60, 2);
            ThuUnocc1Setpoint = float.Parse(ThuUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(ThuUnocc1Min.PresentValue) / 60, 2);
            ThuOcc2Setpoint = float.Parse(ThuOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(ThuOcc2Min.PresentValue) / 60, 2);
            ThuUnocc2Setpoint = float.Parse(ThuUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(ThuUnocc2Min.PresentValue) / 60, 2);
            FriOcc1Setpoint = float.Parse(FriOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(FriOcc1Min.PresentValue) / 60, 2);
            FriUnocc1Setpoint = float.Parse(FriUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(FriUnocc1Min.PresentValue) / 60, 2);
            FriOcc2Setpoint = float.Parse(FriOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(FriOcc2Min.PresentValue) / 60, 2);
            FriUnocc2Setpoint = float.Parse(FriUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(FriUnocc2Min.PresentValue) / 60, 2);
            SatOcc1Setpoint = float.Parse(SatOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(SatOcc1Min.PresentValue) / 60, 2);
            SatUnocc1Setpoint = float.Parse(SatUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(SatUnocc1Min.PresentValue) / 60, 2);
            SatOcc2Setpoint = float.Parse(SatOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(SatOcc2Min.PresentValue) / 60, 2);
            SatUnocc2Setpoint = float.Parse(SatUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(SatUnocc2Min.PresentValue) / 60, 2);
            // Holiday uses the same formula. A placeholder's "0" strings give exactly 0 here.
            HolOcc1Setpoint = float.Parse(HolOcc1Hour.PresentValue) + (float)Math.Round(double.Parse(HolOcc1Min.PresentValue) / 60, 2);
            HolUnocc1Setpoint = float.Parse(HolUnocc1Hour.PresentValue) + (float)Math.Round(double.Parse(HolUnocc1Min.PresentValue) / 60, 2);
            HolOcc2Setpoint = float.Parse(HolOcc2Hour.PresentValue) + (float)Math.Round(double.Parse(HolOcc2Min.PresentValue) / 60, 2);
            HolUnocc2Setpoint = float.Parse(HolUnocc2Hour.PresentValue) + (float)Math.Round(double.Parse(HolUnocc2Min.PresentValue) / 60, 2);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Enabled through OnSaveCanExecute. It is re-queried by the HasChanges setter as well as
        /// the port and connection handlers.
        /// </summary>
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// Overrides the base flag with a gate. The stored value changes only when it differs and
        /// _viewLoaded is true, so assignments made before the first matching ReadDone, or after a
        /// disconnect, are dropped. CanExecuteChanged on SaveCommand is raised on every assignment,
        /// changed or not.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (_hasChanges != value)
                {
                    if (_viewLoaded == true)
                    {
                        _hasChanges = value;
                        OnPropertyChanged(nameof(HasChanges));
                    }
                }
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }
        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Null until set by the constructor argument or OnSelectedPortChanged; both command guards
        /// check it for null.
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// False until the first matching ReadDone is handled, and false again after OnDisconnected
        /// or Dispose. It gates HasChanges and picks the branch in OnReadDone.
        /// </summary>
        private bool _viewLoaded;
        /// <summary>
        /// Id of the SAVEPARAMETERS point, or 0 when that name was not in _activePoints.
        /// </summary>
        private int _saveParams;

        /// <summary>  Represents the setpoint value for Sunday Occupancy 1. </summary>
        private float _sunOcc1;
        /// <summary>
        /// Pattern shared by all 32 setpoint properties. The backing float holds decimal hours, and
        /// a different value is stored and, once the view is loaded, sets HasChanges. ConvertTime
        /// and the notification run even when the value is unchanged, so reassigning the same
        /// number still rewrites the hour and minute points and the time string.
        /// </summary>
        public float SunOcc1Setpoint
        {
            get
            { return _sunOcc1; }
            set
            {
                //Check if the _sunOcc1 and the value being set is different
                if (_sunOcc1 != value)
                {
                    _sunOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                // Needs SunOcc1Hour and SunOcc1Min to be assigned; LoadData assigns them with
                // either the fetched object or a placeholder.
                SunOcc1Time = ConvertTime(_sunOcc1, SunOcc1Hour, SunOcc1Min);
                OnPropertyChanged(nameof(SunOcc1Setpoint));
            }
        }

        private float _sunUnocc1;
        /// <summary>
        /// Besides its command handler and UpdateTime, SunBool can move this to 22 when the second
        /// period is switched on while Unocc1 sits at 23 or later.
        /// </summary>
        public float SunUnocc1Setpoint
        {
            get
            { return _sunUnocc1; }
            set
            {
                //Check if the _sunUnocc1 and the value being set is different
                if (_sunUnocc1 != value)
                {
                    _sunUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SunUnocc1Time = ConvertTime(_sunUnocc1, SunUnocc1Hour, SunUnocc1Min);
                OnPropertyChanged(nameof(SunUnocc1Setpoint));
            }
        }

        private string _sunOcc1Time;
        /// <summary>
        /// Display text produced by ConvertTime in the matching setpoint setter, which is the only
        /// place in this class that assigns it. The setter just stores and notifies, and every Time
        /// property below works the same way.
        /// </summary>
        public string SunOcc1Time
        {
            get
            { return _sunOcc1Time; }
            set
            {
                _sunOcc1Time = value;
                OnPropertyChanged(nameof(SunOcc1Time));
            }
        }

        private string _sunUnocc1Time;
        public string SunUnocc1Time
        {
            get
            { return _sunUnocc1Time; }
            set
            {
                _sunUnocc1Time = value;
                OnPropertyChanged(nameof(SunUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Sunday Occupancy 2. </summary>
        private float _sunOcc2;
        /// <summary>
        /// SunBool assigns this directly: 0 when switched off, and 23 when switched on from a
        /// second period that was 0 to 0.
        /// </summary>
        public float SunOcc2Setpoint
        {
            get
            { return _sunOcc2; }
            set
            {
                //Check if the _sunOcc2 and the value being set is different
                if (_sunOcc2 != value)
                {
                    _sunOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SunOcc2Time = ConvertTime(_sunOcc2, SunOcc2Hour, SunOcc2Min);
                OnPropertyChanged(nameof(SunOcc2Setpoint));
            }
        }

        private float _sunUnocc2;
        /// <summary>
        /// When SunBool switches the second period on from 0 to 0, this becomes 23.99, which
        /// ConvertTime shows as 23:59.
        /// </summary>
        public float SunUnocc2Setpoint
        {
            get
            { return _sunUnocc2; }
            set
            {
                //Check if the _sunUnocc2 and the value being set is different
                if (_sunUnocc2 != value)
                {
                    _sunUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SunUnocc2Time = ConvertTime(_sunUnocc2, SunUnocc2Hour, SunUnocc2Min);
                OnPropertyChanged(nameof(SunUnocc2Setpoint));
            }
        }

        private string _sunOcc2Time;
        public string SunOcc2Time
        {
            get
            { return _sunOcc2Time; }
            set
            {
                _sunOcc2Time = value;
                OnPropertyChanged(nameof(SunOcc2Time));
            }
        }

        private string _sunUnocc2Time;
        public string SunUnocc2Time
        {
            get
            { return _sunUnocc2Time; }
            set
            {
                _sunUnocc2Time = value;
                OnPropertyChanged(nameof(SunUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Monday Occupancy 1. </summary>
        private float _monOcc1;
        /// <summary>
        /// MonBool moves this to 20 when the second period turns on while Monday Occ1 is at 22 or
        /// later.
        /// </summary>
        public float MonOcc1Setpoint
        {
            get
            { return _monOcc1; }
            set
            {
                //Check if the _monOcc1 and the value being set is different
                if (_monOcc1 != value)
                {
                    _monOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                MonOcc1Time = ConvertTime(_monOcc1, MonOcc1Hour, MonOcc1Min);
                OnPropertyChanged(nameof(MonOcc1Setpoint));
            }
        }

        private float _monUnocc1;
        public float MonUnocc1Setpoint
        {
            get
            { return _monUnocc1; }
            set
            {
                //Check if the _monUnocc1 and the value being set is different
                if (_monUnocc1 != value)
                {
                    _monUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                MonUnocc1Time = ConvertTime(_monUnocc1, MonUnocc1Hour, MonUnocc1Min);
                OnPropertyChanged(nameof(MonUnocc1Setpoint));
            }
        }

        private string _monOcc1Time;
        public string MonOcc1Time
        {
            get
            { return _monOcc1Time; }
            set
            {
                _monOcc1Time = value;
                OnPropertyChanged(nameof(MonOcc1Time));
            }
        }

        private string _monUnocc1Time;
        public string MonUnocc1Time
        {
            get
            { return _monUnocc1Time; }
            set
            {
                _monUnocc1Time = value;
                OnPropertyChanged(nameof(MonUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Monday Occupancy 2. </summary>
        private float _monOcc2;
        /// <summary>
        /// MonBool also assigns this directly, bypassing the guard in MonOcc2Changed.
        /// </summary>
        public float MonOcc2Setpoint
        {
            get
            { return _monOcc2; }
            set
            {
                //Check if the _monOcc2 and the value being set is different
                if (_monOcc2 != value)
                {
                    _monOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                MonOcc2Time = ConvertTime(_monOcc2, MonOcc2Hour, MonOcc2Min);
                OnPropertyChanged(nameof(MonOcc2Setpoint));
            }
        }

        private float _monUnocc2;
        /// <summary>
        /// MonBool writes 0 here when switched off, before it zeroes Monday Occ2.
        /// </summary>
        public float MonUnocc2Setpoint
        {
            get
            { return _monUnocc2; }
            set
            {
                //Check if the _monUnocc2 and the value being set is different
                if (_monUnocc2 != value)
                {
                    _monUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                MonUnocc2Time = ConvertTime(_monUnocc2, MonUnocc2Hour, MonUnocc2Min);
                OnPropertyChanged(nameof(MonUnocc2Setpoint));
            }
        }
        private string _monOcc2Time;
        public string MonOcc2Time
        {
            get
            { return _monOcc2Time; }
            set
            {
                _monOcc2Time = value;
                OnPropertyChanged(nameof(MonOcc2Time));
            }
        }

        private string _monUnocc2Time;
        public string MonUnocc2Time
        {
            get
            { return _monUnocc2Time; }
            set
            {
                _monUnocc2Time = value;
                OnPropertyChanged(nameof(MonUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Tuesday Occupancy 1. </summary>
        private float _tueOcc1;
        /// <summary>
        /// Tuesday Occ1 gets the same setter pattern; its points are TueOcc1Hour and TueOcc1Min.
        /// </summary>
        public float TueOcc1Setpoint
        {
            get
            { return _tueOcc1; }
            set
            {
                //Check if the _tueOcc1 and the value being set is different
                if (_tueOcc1 != value)
                {
                    _tueOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                TueOcc1Time = ConvertTime(_tueOcc1, TueOcc1Hour, TueOcc1Min);
                OnPropertyChanged(nameof(TueOcc1Setpoint));
            }
        }

        private float _tueUnocc1;
        public float TueUnocc1Setpoint
        {
            get
            { return _tueUnocc1; }
            set
            {
                //Check if the _tueUnocc1 and the value being set is different
                if (_tueUnocc1 != value)
                {
                    _tueUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                TueUnocc1Time = ConvertTime(_tueUnocc1, TueUnocc1Hour, TueUnocc1Min);
                OnPropertyChanged(nameof(TueUnocc1Setpoint));
            }
        }

        private string _tueOcc1Time;
        public string TueOcc1Time
        {
            get
            { return _tueOcc1Time; }
            set
            {
                _tueOcc1Time = value;
                OnPropertyChanged(nameof(TueOcc1Time));
            }
        }

        private string _tueUnocc1Time;
        public string TueUnocc1Time
        {
            get
            { return _tueUnocc1Time; }
            set
            {
                _tueUnocc1Time = value;
                OnPropertyChanged(nameof(TueUnocc1Time));
            }
        }


        /// <summary> Represents the setpoint value for Tuesday Occupancy 2. </summary>
        private float _tueOcc2;
        /// <summary>
        /// TueBool assigns 23 here when the second period is switched on from 0 to 0.
        /// </summary>
        public float TueOcc2Setpoint
        {
            get
            { return _tueOcc2; }
            set
            {
                //Check if the _tueOcc2 and the value being set is different
                if (_tueOcc2 != value)
                {
                    _tueOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                TueOcc2Time = ConvertTime(_tueOcc2, TueOcc2Hour, TueOcc2Min);
                OnPropertyChanged(nameof(TueOcc2Setpoint));
            }
        }

        private float _tueUnocc2;
        public float TueUnocc2Setpoint
        {
            get
            { return _tueUnocc2; }
            set
            {
                //Check if the _tueUnocc2 and the value being set is different
                if (_tueUnocc2 != value)
                {
                    _tueUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                TueUnocc2Time = ConvertTime(_tueUnocc2, TueUnocc2Hour, TueUnocc2Min);
                OnPropertyChanged(nameof(TueUnocc2Setpoint));
            }
        }

        private string _tueOcc2Time;
        public string TueOcc2Time
        {
            get
            { return _tueOcc2Time; }
            set
            {
                _tueOcc2Time = value;
                OnPropertyChanged(nameof(TueOcc2Time));
            }
        }

        private string _tueUnocc2Time;
        public string TueUnocc2Time
        {
            get
            { return _tueUnocc2Time; }
            set
            {
                _tueUnocc2Time = value;
                OnPropertyChanged(nameof(TueUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Wednesday Occupancy 1. </summary>
        private float _wedOcc1;
        /// <summary>
        /// Wednesday Occ1: UpdateTime assigns it from WedOcc1Hour and WedOcc1Min after each
        /// matching read.
        /// </summary>
        public float WedOcc1Setpoint
        {
            get
            { return _wedOcc1; }
            set
            {
                //Check if the _wedOcc1 and the value being set is different
                if (_wedOcc1 != value)
                {
                    _wedOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                WedOcc1Time = ConvertTime(_wedOcc1, WedOcc1Hour, WedOcc1Min);
                OnPropertyChanged(nameof(WedOcc1Setpoint));
            }
        }

        private float _wedUnocc1;
        public float WedUnocc1Setpoint
        {
            get
            { return _wedUnocc1; }
            set
            {
                //Check if the _wedUnocc1 and the value being set is different
                if (_wedUnocc1 != value)
                {
                    _wedUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                WedUnocc1Time = ConvertTime(_wedUnocc1, WedUnocc1Hour, WedUnocc1Min);
                OnPropertyChanged(nameof(WedUnocc1Setpoint));
            }
        }

        private string _wedOcc1Time;
        public string WedOcc1Time
        {
            get
            { return _wedOcc1Time; }
            set
            {
                _wedOcc1Time = value;
                OnPropertyChanged(nameof(WedOcc1Time));
            }
        }

        private string _wedUnocc1Time;
        public string WedUnocc1Time
        {
            get
            { return _wedUnocc1Time; }
            set
            {
                _wedUnocc1Time = value;
                OnPropertyChanged(nameof(WedUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Wednesday Occupancy 2. </summary>
        private float _wedOcc2;
        /// <summary>
        /// WedBool assigns 0 here when switched off and 23 when switched on from an unused second
        /// period.
        /// </summary>
        public float WedOcc2Setpoint
        {
            get
            { return _wedOcc2; }
            set
            {
                //Check if the _wedOcc2 and the value being set is different
                if (_wedOcc2 != value)
                {
                    _wedOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                WedOcc2Time = ConvertTime(_wedOcc2, WedOcc2Hour, WedOcc2Min);
                OnPropertyChanged(nameof(WedOcc2Setpoint));
            }
        }

        private float _wedUnocc2;
        public float WedUnocc2Setpoint
        {
            get
            { return _wedUnocc2; }
            set
            {
                //Check if the _wedUnocc2 and the value being set is different
                if (_wedUnocc2 != value)
                {
                    _wedUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                WedUnocc2Time = ConvertTime(_wedUnocc2, WedUnocc2Hour, WedUnocc2Min);
                OnPropertyChanged(nameof(WedUnocc2Setpoint));
            }
        }

        private string _wedOcc2Time;
        public string WedOcc2Time
        {
            get
            { return _wedOcc2Time; }
            set
            {
                _wedOcc2Time = value;
                OnPropertyChanged(nameof(WedOcc2Time));
            }
        }

        private string _wedUnocc2Time;
        public string WedUnocc2Time
        {
            get
            { return _wedUnocc2Time; }
            set
            {
                _wedUnocc2Time = value;
                OnPropertyChanged(nameof(WedUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Thursday Occupancy 1. </summary>
        private float _thuOcc1;
        /// <summary>
        /// Thursday Occ1 writes to the points loaded from the THR names.
        /// </summary>
        public float ThuOcc1Setpoint
        {
            get
            { return _thuOcc1; }
            set
            {
                //Check if the _thuOcc1 and the value being set is different
                if (_thuOcc1 != value)
                {
                    _thuOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                ThuOcc1Time = ConvertTime(_thuOcc1, ThuOcc1Hour, ThuOcc1Min);
                OnPropertyChanged(nameof(ThuOcc1Setpoint));
            }
        }

        private float _thuUnocc1;
        public float ThuUnocc1Setpoint
        {
            get
            { return _thuUnocc1; }
            set
            {
                //Check if the _thuUnocc1 and the value being set is different
                if (_thuUnocc1 != value)
                {
                    _thuUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                ThuUnocc1Time = ConvertTime(_thuUnocc1, ThuUnocc1Hour, ThuUnocc1Min);
                OnPropertyChanged(nameof(ThuUnocc1Setpoint));
            }
        }

        private string _thuOcc1Time;
        public string ThuOcc1Time
        {
            get
            { return _thuOcc1Time; }
            set
            {
                _thuOcc1Time = value;
                OnPropertyChanged(nameof(ThuOcc1Time));
            }
        }

        private string _thuUnocc1Time;
        public string ThuUnocc1Time
        {
            get
            { return _thuUnocc1Time; }
            set
            {
                _thuUnocc1Time = value;
                OnPropertyChanged(nameof(ThuUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Thursday Occupancy 2. </summary>
        private float _thuOcc2;
        /// <summary>
        /// ThuBool sets this to 0 or 23 directly, so the Occ2 guard in ThuOcc2Changed does not run
        /// for those values.
        /// </summary>
        public float ThuOcc2Setpoint
        {
            get
            { return _thuOcc2; }
            set
            {
                //Check if the _thuOcc2 and the value being set is different
                if (_thuOcc2 != value)
                {
                    _thuOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                ThuOcc2Time = ConvertTime(_thuOcc2, ThuOcc2Hour, ThuOcc2Min);
                OnPropertyChanged(nameof(ThuOcc2Setpoint));
            }
        }

        private float _thuUnocc2;
        public float ThuUnocc2Setpoint
        {
            get
            { return _thuUnocc2; }
            set
            {
                //Check if the _thuUnocc2 and the value being set is different
                if (_thuUnocc2 != value)
                {
                    _thuUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                ThuUnocc2Time = ConvertTime(_thuUnocc2, ThuUnocc2Hour, ThuUnocc2Min);
                OnPropertyChanged(nameof(ThuUnocc2Setpoint));
            }
        }

        private string _thuOcc2Time;
        public string ThuOcc2Time
        {
            get
            { return _thuOcc2Time; }
            set
            {
                _thuOcc2Time = value;
                OnPropertyChanged(nameof(ThuOcc2Time));
            }
        }

        private string _thuUnocc2Time;
        public string ThuUnocc2Time
        {
            get
            { return _thuUnocc2Time; }
            set
            {
                _thuUnocc2Time = value;
                OnPropertyChanged(nameof(ThuUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Friday Occupancy 1. </summary>
        private float _friOcc1;
        /// <summary>
        /// Friday Occ1 follows the same pattern; FriBool can move it to 20.
        /// </summary>
        public float FriOcc1Setpoint
        {
            get
            { return _friOcc1; }
            set
            {
                //Check if the _friOcc1 and the value being set is different
                if (_friOcc1 != value)
                {
                    _friOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                FriOcc1Time = ConvertTime(_friOcc1, FriOcc1Hour, FriOcc1Min);
                OnPropertyChanged(nameof(FriOcc1Setpoint));
            }
        }

        private float _friUnocc1;
        public float FriUnocc1Setpoint
        {
            get
            { return _friUnocc1; }
            set
            {
                //Check if the _friUnocc1 and the value being set is different
                if (_friUnocc1 != value)
                {
                    _friUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                FriUnocc1Time = ConvertTime(_friUnocc1, FriUnocc1Hour, FriUnocc1Min);
                OnPropertyChanged(nameof(FriUnocc1Setpoint));
            }
        }

        private string _friOcc1Time;
        public string FriOcc1Time
        {
            get
            { return _friOcc1Time; }
            set
            {
                _friOcc1Time = value;
                OnPropertyChanged(nameof(FriOcc1Time));
            }
        }

        private string _friUnocc1Time;
        public string FriUnocc1Time
        {
            get
            { return _friUnocc1Time; }
            set
            {
                _friUnocc1Time = value;
                OnPropertyChanged(nameof(FriUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Friday Occupancy 2. </summary>
        private float _friOcc2;
        /// <summary>
        /// Friday Occ2 is one of the two values OnRefreshExecute tests against 0 before switching
        /// FriBool off.
        /// </summary>
        public float FriOcc2Setpoint
        {
            get
            { return _friOcc2; }
            set
            {
                //Check if the _friOcc2 and the value being set is different
                if (_friOcc2 != value)
                {
                    _friOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                FriOcc2Time = ConvertTime(_friOcc2, FriOcc2Hour, FriOcc2Min);
                OnPropertyChanged(nameof(FriOcc2Setpoint));
            }
        }

        private float _friUnocc2;
        public float FriUnocc2Setpoint
        {
            get
            { return _friUnocc2; }
            set
            {
                //Check if the _friUnocc2 and the value being set is different
                if (_friUnocc2 != value)
                {
                    _friUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                FriUnocc2Time = ConvertTime(_friUnocc2, FriUnocc2Hour, FriUnocc2Min);
                OnPropertyChanged(nameof(FriUnocc2Setpoint));
            }
        }

        private string _friOcc2Time;
        public string FriOcc2Time
        {
            get
            { return _friOcc2Time; }
            set
            {
                _friOcc2Time = value;
                OnPropertyChanged(nameof(FriOcc2Time));
            }
        }


        private string _friUnocc2Time;
        public string FriUnocc2Time
        {
            get
            { return _friUnocc2Time; }
            set
            {
                _friUnocc2Time = value;
                OnPropertyChanged(nameof(FriUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Saturday Occupancy 1. </summary>
        private float _satOcc1;
        /// <summary>
        /// Saturday Occ1 follows the same pattern; SatBool can move it to 20.
        /// </summary>
        public float SatOcc1Setpoint
        {
            get
            { return _satOcc1; }
            set
            {
                //Check if the _satOcc1 and the value being set is different
                if (_satOcc1 != value)
                {
                    _satOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SatOcc1Time = ConvertTime(_satOcc1, SatOcc1Hour, SatOcc1Min);
                OnPropertyChanged(nameof(SatOcc1Setpoint));
            }
        }

        private float _satUnocc1;
        public float SatUnocc1Setpoint
        {
            get
            { return _satUnocc1; }
            set
            {
                //Check if the _satUnocc1 and the value being set is different
                if (_satUnocc1 != value)
                {
                    _satUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SatUnocc1Time = ConvertTime(_satUnocc1, SatUnocc1Hour, SatUnocc1Min);
                OnPropertyChanged(nameof(SatUnocc1Setpoint));
            }
        }

        private string _satOcc1Time;
        public string SatOcc1Time
        {
            get
            { return _satOcc1Time; }
            set
            {
                _satOcc1Time = value;
                OnPropertyChanged(nameof(SatOcc1Time));
            }
        }

        private string _satUnocc1Time;
        public string SatUnocc1Time
        {
            get
            { return _satUnocc1Time; }
            set
            {
                _satUnocc1Time = value;
                OnPropertyChanged(nameof(SatUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Saturday Occupancy 2. </summary>
        private float _satOcc2;
        /// <summary>
        /// SatBool assigns this directly when toggled, and OnReadDone's first load decides SatBool
        /// from its hour and minute points.
        /// </summary>
        public float SatOcc2Setpoint
        {
            get
            { return _satOcc2; }
            set
            {
                //Check if the _satOcc2 and the value being set is different
                if (_satOcc2 != value)
                {
                    _satOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SatOcc2Time = ConvertTime(_satOcc2, SatOcc2Hour, SatOcc2Min);
                OnPropertyChanged(nameof(SatOcc2Setpoint));
            }
        }

        private float _satUnocc2;
        public float SatUnocc2Setpoint
        {
            get
            { return _satUnocc2; }
            set
            {
                //Check if the _satUnocc2 and the value being set is different
                if (_satUnocc2 != value)
                {
                    _satUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                SatUnocc2Time = ConvertTime(_satUnocc2, SatUnocc2Hour, SatUnocc2Min);
                OnPropertyChanged(nameof(SatUnocc2Setpoint));
            }
        }

        private string _satOcc2Time;
        public string SatOcc2Time
        {
            get
            { return _satOcc2Time; }
            set
            {
                _satOcc2Time = value;
                OnPropertyChanged(nameof(SatOcc2Time));
            }
        }


        private string _satUnocc2Time;
        public string SatUnocc2Time
        {
            get
            { return _satUnocc2Time; }
            set
            {
                _satUnocc2Time = value;
                OnPropertyChanged(nameof(SatUnocc2Time));
            }
        }

        /// <summary> Represents the setpoint value for Holiday Occupancy 1. </summary>
        private float _holOcc1;
        /// <summary>
        /// Holiday Occ1 writes to the HOL points, or to placeholders when those names were not
        /// found.
        /// </summary>
        public float HolOcc1Setpoint
        {
            get
            { return _holOcc1; }
            set
            {
                //Check if the _holOcc1 and the value being set is different
                if (_holOcc1 != value)
                {
                    _holOcc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                HolOcc1Time = ConvertTime(_holOcc1, HolOcc1Hour, HolOcc1Min);
                OnPropertyChanged(nameof(HolOcc1Setpoint));
            }
        }

        private float _holUnocc1;
        public float HolUnocc1Setpoint
        {
            get
            { return _holUnocc1; }
            set
            {
                //Check if the _holUnocc1 and the value being set is different
                if (_holUnocc1 != value)
                {
                    _holUnocc1 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                HolUnocc1Time = ConvertTime(_holUnocc1, HolUnocc1Hour, HolUnocc1Min);
                OnPropertyChanged(nameof(HolUnocc1Setpoint));
            }
        }

        private string _holOcc1Time;
        public string HolOcc1Time
        {
            get
            { return _holOcc1Time; }
            set
            {
                _holOcc1Time = value;
                OnPropertyChanged(nameof(HolOcc1Time));
            }
        }

        private string _holUnocc1Time;
        public string HolUnocc1Time
        {
            get
            { return _holUnocc1Time; }
            set
            {
                _holUnocc1Time = value;
                OnPropertyChanged(nameof(HolUnocc1Time));
            }
        }

        /// <summary> Represents the setpoint value for Holiday Occupancy 2. </summary>
        private float _holOcc2;
        /// <summary>
        /// HolBool assigns 0 or 23 here; with Unocc2 it decides whether OnRefreshExecute switches
        /// the holiday second period off.
        /// </summary>
        public float HolOcc2Setpoint
        {
            get
            { return _holOcc2; }
            set
            {
                //Check if the _holOcc2 and the value being set is different
                if (_holOcc2 != value)
                {
                    _holOcc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                HolOcc2Time = ConvertTime(_holOcc2, HolOcc2Hour, HolOcc2Min);
                OnPropertyChanged(nameof(HolOcc2Setpoint));
            }
        }

        private float _holUnocc2;
        public float HolUnocc2Setpoint
        {
            get
            { return _holUnocc2; }
            set
            {
                //Check if the _holUnocc2 and the value being set is different
                if (_holUnocc2 != value)
                {
                    _holUnocc2 = value;
                    //Check if the property has changed from and if _viewLoaded is true
                    if (_viewLoaded == true)
                    {
                        //Set HasChanges to true.  This will fire the SaveCanExecute
                        HasChanges = true;
                    }
                }
                HolUnocc2Time = ConvertTime(_holUnocc2, HolUnocc2Hour, HolUnocc2Min);
                OnPropertyChanged(nameof(HolUnocc2Setpoint));
            }
        }

        private string _holOcc2Time;
        public string HolOcc2Time
        {
            get
            { return _holOcc2Time; }
            set
            {
                _holOcc2Time = value;
                OnPropertyChanged(nameof(HolOcc2Time));
            }
        }

        private string _holUnocc2Time;
        public string HolUnocc2Time
        {
            get
            { return _holUnocc2Time; }
            set
            {
                _holUnocc2Time = value;
                OnPropertyChanged(nameof(HolUnocc2Time));
            }
        }

        private bool _sunBool;
        /// <summary>
        /// Switches Sunday's second period. False writes 0 to Unocc2 and then Occ2. True, when both
        /// are 0, sets Unocc2 23.99 and Occ2 23 and moves period-1 edges: Unocc1 at 23 or later
        /// becomes 22, and Occ1 at 22 or later becomes 20. Example: Occ1 8 and Unocc1 23.5 give 8,
        /// 22, 23 and 23.99. HasChanges is assigned true on every set, even when the value is the
        /// same.
        /// </summary>
        public bool SunBool
        {
            get
            { return _sunBool; }
            set
            {
                _sunBool = value;
                OnPropertyChanged(nameof(SunBool));
                if (_sunBool == false)
                {
                    SunUnocc2Setpoint = 0f;
                    SunOcc2Setpoint = 0f;
                }
                // Setting true while a non-zero second period exists keeps the existing times; the
                // defaults apply only when both are exactly 0.
                if (_sunBool == true && SunUnocc2Setpoint == 0 && SunOcc2Setpoint == 0)
                {
                    SunUnocc2Setpoint = 23.99f;
                    SunOcc2Setpoint = 23f;

                    // These checks run after the second period is placed at 23. Example: Occ1 22.5
                    // and Unocc1 23.25 end up 20 and 22, ahead of Occ2 23 and Unocc2 23.99.
                    if (SunUnocc1Setpoint >= 23)
                        SunUnocc1Setpoint = 22f;

                    if (SunOcc1Setpoint >= 22)
                        SunOcc1Setpoint = 20f;
                }
                // Assigned after the setpoint updates. It takes effect only while _viewLoaded is
                // true, which is why OnReadDone's first load leaves HasChanges set after assigning
                // the Bools.
                HasChanges = true;
            }
        }
        private bool _monBool;
        /// <summary>
        /// Monday switch with the same rules as SunBool. Example: switching on from 0 to 0 with
        /// Occ1 7 and Unocc1 18 only places Occ2 at 23 and Unocc2 at 23.99.
        /// </summary>
        public bool MonBool
        {
            get
            { return _monBool; }
            set
            {
                _monBool = value;
                OnPropertyChanged(nameof(MonBool));
                if (_monBool == false)
                {
                    MonUnocc2Setpoint = 0f;
                    MonOcc2Setpoint = 0f;
                }
                if (_monBool == true && MonUnocc2Setpoint == 0 && MonOcc2Setpoint == 0)
                {
                    MonUnocc2Setpoint = 23.99f;
                    MonOcc2Setpoint = 23f;
                    
                    if (MonUnocc1Setpoint >= 23)
                        MonUnocc1Setpoint = 22f;

                    if (MonOcc1Setpoint >= 22)
                        MonOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _tueBool;
        /// <summary>
        /// Tuesday switch. Switching off zeroes Unocc2 and Occ2 through their setters, which
        /// rewrite TueUnocc2Hour, TueUnocc2Min, TueOcc2Hour and TueOcc2Min to "0".
        /// </summary>
        public bool TueBool
        {
            get
            { return _tueBool; }
            set
            {
                _tueBool = value;
                OnPropertyChanged(nameof(TueBool));
                if (_tueBool == false)
                {
                    TueUnocc2Setpoint = 0f;
                    TueOcc2Setpoint = 0f;
                }
                if (_tueBool == true && TueUnocc2Setpoint == 0 && TueOcc2Setpoint == 0)
                {
                    TueUnocc2Setpoint = 23.99f;
                    TueOcc2Setpoint = 23f;

                    if (TueUnocc1Setpoint >= 23)
                        TueUnocc1Setpoint = 22f;

                    if (TueOcc1Setpoint >= 22)
                        TueOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _wedBool;
        /// <summary>
        /// Wednesday switch. Example: Unocc1 23.5 and Occ1 21 on switch-on give Unocc1 22, while
        /// Occ1 stays 21 because it is below 22.
        /// </summary>
        public bool WedBool
        {
            get
            { return _wedBool; }
            set
            {
                _wedBool = value;
                OnPropertyChanged(nameof(WedBool));
                if (_wedBool == false)
                {
                    WedUnocc2Setpoint = 0f;
                    WedOcc2Setpoint = 0f;
                }
                if (_wedBool == true && WedUnocc2Setpoint == 0 && WedOcc2Setpoint == 0)
                {
                    WedUnocc2Setpoint = 23.99f;
                    WedOcc2Setpoint = 23f;
                    if (WedUnocc1Setpoint >= 23)
                        WedUnocc1Setpoint = 22f;

                    if (WedOcc1Setpoint >= 22)
                        WedOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _thuBool;
        /// <summary>
        /// Thursday switch. Example: Occ1 22 and Unocc1 22.5 on switch-on give Occ1 20, while
        /// Unocc1 stays 22.5 because it is below 23.
        /// </summary>
        public bool ThuBool
        {
            get
            { return _thuBool; }
            set
            {
                _thuBool = value;
                OnPropertyChanged(nameof(ThuBool));
                if (_thuBool == false)
                {
                    ThuUnocc2Setpoint = 0f;
                    ThuOcc2Setpoint = 0f;
                }
                if (_thuBool == true && ThuUnocc2Setpoint == 0 && ThuOcc2Setpoint == 0)
                {
                    ThuUnocc2Setpoint = 23.99f;
                    ThuOcc2Setpoint = 23f;
                    if (ThuUnocc1Setpoint >= 23)
                        ThuUnocc1Setpoint = 22f;

                    if (ThuOcc1Setpoint >= 22)
                        ThuOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _friBool;
        /// <summary>
        /// Friday switch. Switching on when Occ2 is already 18 keeps every time as it is, because
        /// the defaults need both second-period setpoints at 0.
        /// </summary>
        public bool FriBool
        {
            get
            { return _friBool; }
            set
            {
                _friBool = value;
                OnPropertyChanged(nameof(FriBool));
                if (_friBool == false)
                {
                    FriUnocc2Setpoint = 0f;
                    FriOcc2Setpoint = 0f;
                }
                if (_friBool == true && FriUnocc2Setpoint == 0 && FriOcc2Setpoint == 0)
                {
                    FriUnocc2Setpoint = 23.99f;
                    FriOcc2Setpoint = 23f;
                    if (FriUnocc1Setpoint >= 23)
                        FriUnocc1Setpoint = 22f;

                    if (FriOcc1Setpoint >= 22)
                        FriOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _satBool;
        /// <summary>
        /// Saturday switch. Switching it off during OnRefreshExecute, when both setpoints are
        /// already 0, still rewrites the points and assigns HasChanges.
        /// </summary>
        public bool SatBool
        {
            get
            { return _satBool; }
            set
            {
                _satBool = value;
                OnPropertyChanged(nameof(SatBool));
                if (_satBool == false)
                {
                    SatUnocc2Setpoint = 0f;
                    SatOcc2Setpoint = 0f;
                }
                if (_satBool == true && SatUnocc2Setpoint == 0 && SatOcc2Setpoint == 0)
                {
                    SatUnocc2Setpoint = 23.99f;
                    SatOcc2Setpoint = 23f;

                    if (SatUnocc1Setpoint >= 23)
                        SatUnocc1Setpoint = 22f;

                    if (SatOcc1Setpoint >= 22)
                        SatOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        private bool _holBool;
        /// <summary>
        /// Holiday switch, driven the same way by OnReadDone's "0" checks and OnRefreshExecute's
        /// zero checks.
        /// </summary>
        public bool HolBool
        {
            get
            { return _holBool; }
            set
            {
                _holBool = value;
                OnPropertyChanged(nameof(HolBool));
                if (_holBool == false)
                {
                    HolUnocc2Setpoint = 0f;
                    HolOcc2Setpoint = 0f;
                }
                if (_holBool == true && HolUnocc2Setpoint == 0 && HolOcc2Setpoint == 0)
                {
                    HolUnocc2Setpoint = 23.99f;
                    HolOcc2Setpoint = 23f;

                    if (HolUnocc1Setpoint >= 23)
                        HolUnocc1Setpoint = 22f;

                    if (HolOcc1Setpoint >= 22)
                        HolOcc1Setpoint = 20f;
                }
                HasChanges = true;
            }
        }
        public DW_StatusViewModel Dashboard { get; }

        /// <summary>
        /// Hour and minute points for each schedule edge, set once by LoadData to either the
        /// fetched object or a hidden placeholder. ConvertTime writes their PresentValue as
        /// strings, UpdateTime parses it back, and OnReadDone compares the second-period ones with
        /// "0".
        /// </summary>
        public AnalogObj SunOcc1Hour { get; set; }
        public AnalogObj SunOcc1Min { get; set; }
        public AnalogObj SunOcc2Hour { get; set; }
        public AnalogObj SunOcc2Min { get; set; }
        public AnalogObj SunUnocc1Hour { get; set; }
        public AnalogObj SunUnocc1Min { get; set; }
        public AnalogObj SunUnocc2Hour { get; set; }
        public AnalogObj SunUnocc2Min { get; set; }
        public AnalogObj MonOcc1Hour { get; set; }
        public AnalogObj MonOcc1Min { get; set; }
        public AnalogObj MonOcc2Hour { get; set; }
        public AnalogObj MonOcc2Min { get; set; }
        public AnalogObj MonUnocc1Hour { get; set; }
        public AnalogObj MonUnocc1Min { get; set; }
        public AnalogObj MonUnocc2Hour { get; set; }
        public AnalogObj MonUnocc2Min { get; set; }
        public AnalogObj TueOcc1Hour { get; set; }
        public AnalogObj TueOcc1Min { get; set; }
        public AnalogObj TueOcc2Hour { get; set; }
        public AnalogObj TueOcc2Min { get; set; }
        public AnalogObj TueUnocc1Hour { get; set; }
        public AnalogObj TueUnocc1Min { get; set; }
        public AnalogObj TueUnocc2Hour { get; set; }
        public AnalogObj TueUnocc2Min { get; set; }
        public AnalogObj WedOcc1Hour { get; set; }
        public AnalogObj WedOcc1Min { get; set; }
        public AnalogObj WedOcc2Hour { get; set; }
        public AnalogObj WedOcc2Min { get; set; }
        public AnalogObj WedUnocc1Hour { get; set; }
        public AnalogObj WedUnocc1Min { get; set; }
        public AnalogObj WedUnocc2Hour { get; set; }
        public AnalogObj WedUnocc2Min { get; set; }
        /// <summary>
        /// Thursday properties pair with the THR point names.
        /// </summary>
        public AnalogObj ThuOcc1Hour { get; set; }
        public AnalogObj ThuOcc1Min { get; set; }
        public AnalogObj ThuOcc2Hour { get; set; }
        public AnalogObj ThuOcc2Min { get; set; }
        public AnalogObj ThuUnocc1Hour { get; set; }
        public AnalogObj ThuUnocc1Min { get; set; }
        public AnalogObj ThuUnocc2Hour { get; set; }
        public AnalogObj ThuUnocc2Min { get; set; }
        public AnalogObj FriOcc1Hour { get; set; }
        public AnalogObj FriOcc1Min { get; set; }
        public AnalogObj FriOcc2Hour { get; set; }
        public AnalogObj FriOcc2Min { get; set; }
        public AnalogObj FriUnocc1Hour { get; set; }
        public AnalogObj FriUnocc1Min { get; set; }
        public AnalogObj FriUnocc2Hour { get; set; }
        public AnalogObj FriUnocc2Min { get; set; }
        public AnalogObj SatOcc1Hour { get; set; }
        public AnalogObj SatOcc1Min { get; set; }
        public AnalogObj SatOcc2Hour { get; set; }
        public AnalogObj SatOcc2Min { get; set; }
        public AnalogObj SatUnocc1Hour { get; set; }
        public AnalogObj SatUnocc1Min { get; set; }
        public AnalogObj SatUnocc2Hour { get; set; }
        public AnalogObj SatUnocc2Min { get; set; }
        public AnalogObj HolOcc1Hour { get; set; }
        public AnalogObj HolOcc1Min { get; set; }
        public AnalogObj HolOcc2Hour { get; set; }
        public AnalogObj HolOcc2Min { get; set; }
        public AnalogObj HolUnocc1Hour { get; set; }
        public AnalogObj HolUnocc1Min { get; set; }
        public AnalogObj HolUnocc2Hour { get; set; }
        public AnalogObj HolUnocc2Min { get; set; }

        /// <summary>
        /// Runs ExecuteBackToHome; save prompts are left to Dispose.
        /// </summary>
        public ICommand BackToHome { get; private set; }
        /// <summary>
        /// One handler command per schedule edge and day, all created in the constructor and taking
        /// an object argument.
        /// </summary>
        public ICommand iSunOcc1 { get; private set; }
        public ICommand iSunUnocc1 { get; private set; }
        public ICommand iSunOcc2 { get; private set; }
        public ICommand iSunUnocc2 { get; private set; }
        public ICommand iMonOcc1 { get; private set; }
        public ICommand iMonUnocc1 { get; private set; }
        public ICommand iMonOcc2 { get; private set; }
        public ICommand iMonUnocc2 { get; private set; }
        public ICommand iTueOcc1 { get; private set; }
        public ICommand iTueUnocc1 { get; private set; }
        public ICommand iTueOcc2 { get; private set; }
        public ICommand iTueUnocc2 { get; private set; }
        public ICommand iWedOcc1 { get; private set; }
        public ICommand iWedUnocc1 { get; private set; }
        public ICommand iWedOcc2 { get; private set; }
        public ICommand iWedUnocc2 { get; private set; }
        public ICommand iThuOcc1 { get; private set; }
        public ICommand iThuUnocc1 { get; private set; }
        public ICommand iThuOcc2 { get; private set; }
        public ICommand iThuUnocc2 { get; private set; }
        public ICommand iFriOcc1 { get; private set; }
        public ICommand iFriUnocc1 { get; private set; }
        public ICommand iFriOcc2 { get; private set; }
        public ICommand iFriUnocc2 { get; private set; }
        public ICommand iSatOcc1 { get; private set; }
        public ICommand iSatUnocc1 { get; private set; }
        public ICommand iSatOcc2 { get; private set; }
        public ICommand iSatUnocc2 { get; private set; }
        public ICommand iHolOcc1 { get; private set; }
        public ICommand iHolUnocc1 { get; private set; }
        public ICommand iHolOcc2 { get; private set; }
        public ICommand iHolUnocc2 { get; private set; }

        #endregion

        #region Dispose
        /// <summary>
        /// Tears down in a set order: unsubscribe first, then offer to save pending changes, then
        /// reset state. The prompt uses IMessageDialogService with Yes and No, unlike the
        /// MessageBox in OnSaveExecute.
        /// </summary>
        public void Dispose()
        {
            //Unsubscribe from events
            _eventAggregator.GetEvent<Event.DeviceVerified>().Unsubscribe(OnConnected);
            // With these handlers removed, no further port, read or connection events reach this
            // instance while it is torn down.
            _eventAggregator.GetEvent<Event.PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<Event.ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<Event.DisconnectEvent>().Unsubscribe(OnDisconnected);

            // Asks only when HasChanges is true. Answering No skips the write, and the reset below
            // still runs.
            if (HasChanges == true)
            {
                if (_messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine,
                "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    if (_saveParams == 0)
                    {
                        // Task.Run starts the write and Dispose does not wait for it, so it may
                        // still be running after Dispose returns. The branch on _saveParams
                        // matches OnSaveExecute.
                        Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false, null, true));
                    }
                    else
                    {
                        Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _saveParams, true));
                    }
                }
            }
            // HasChanges is cleared while _viewLoaded is still true; swapping these two lines
            // would make the setter ignore the reset.
            HasChanges = false;
            SaveToEEPROM = false;
            _viewLoaded = false;
            // Pairs with the SubscribeValueChanged call in OnReadDone's first-load branch.
            UnsubscribeValueChanged(_analogObjList, null, null);
        }
        #endregion

        #region Private Command Methods

        /// <summary>
        /// Publishes ChangeToolsView with the Home menu entry's name; whichever subscriber handles
        /// that event switches the view.
        /// </summary>
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<Event.ChangeToolsView>().Publish(new Event.ChangeToolsViewArgs()
            {
                ViewModelName = ToolMenu.Home.ToString()
            });
        }
        #endregion


    }
}

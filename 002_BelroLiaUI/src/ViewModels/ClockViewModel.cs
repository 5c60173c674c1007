/*
 * Edits a device's clock setpoint and daylight-saving window through points that are read from and
 * written to the device over a USB serial link. The constructor resolves the point names to
 * addresses, loads the point objects, and starts a read when a device is connected in application
 * mode. A ReadDone for this screen then copies the read date into DateSetpoint, marks the view
 * loaded and starts value-change subscriptions. _viewLoaded gates change tracking throughout, so
 * values that arrive before the first read completes never count as edits. Save and Refresh write
 * or reread the same point list, and Dispose offers to save pending edits before it unsubscribes.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prism.Events;

namespace BelroLia.UI.ViewModels
{
    public class ClockViewModel : BaseViewModel, IDisposable
    {
        #region Vars
        /// <summary>
        /// Serial connection supplied by the creator; every read and write made by this screen goes
        /// through it.
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// Address list returned by CreatePointList for _datPoints; the same array is passed to
        /// every read and write of this screen.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// False until the first ReadDone for this screen is handled, and set back to false on
        /// disconnect and dispose. While it is false, HasChanges cannot change and date edits are
        /// not tracked.
        /// </summary>
        private bool _viewLoaded;
        private DateTime _dateSetpoint;
        /// <summary>
        /// Point names used to build the read/write list; in LoadData, a name that is absent from
        /// _activePoints yields a hidden placeholder instead of a device object.
        /// </summary>
        private List<string> _datPoints = new List<string>
            {
                "SETYEAR",
                "SETMONTH",
                "SETDATE",
                "SETHOUR",
                "SETMINUTE",
                "DSTENABLE",
                "BEGINMONTH",
                "BEGINWEEK",
                "ENDMONTH",
                "ENDWEEK"
            };

        /// <summary>
        /// Kept apart from _datPoints so the save register is added to _activePoints but stays out
        /// of the list of points that are read and written.
        /// </summary>
        private List<string> _parameters = new List<string>
        {
            "SAVEPARAMETERS"
        };
        /// <summary>
        /// this is a refernce to the save parameters register
        /// </summary>
        private int _saveParameters;
        #endregion

        #region Properties
        public ICommand SaveCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        /// <summary>
        /// The stored flag only changes while the view is loaded, so code that must clear it has to
        /// do so before setting _viewLoaded to false. Save's can-execute state is rechecked on
        /// every set, even when the value is unchanged.
        /// </summary>
        public override bool HasChanges
        {
            get => _hasChanges;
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
        public string PortNumber { get; set; }
        /// <summary>
        /// After load, a new date marks the screen as changed and pushes year, month and day into
        /// their point objects; before load only the field is stored. PropertyChanged is raised
        /// even when the value is equal.
        /// </summary>
        public DateTime DateSetpoint
        {
            get => _dateSetpoint;
            set
            {
                if (_dateSetpoint != value)
                {
                    _dateSetpoint = value;
                    if (_viewLoaded)
                    {
                        HasChanges = true;
                        ConvertDate();
                    }

                }
                OnPropertyChanged("DateSetpoint");
            }
        }
        public AnalogObj SetYear { get; set; }
        public MultistateObj SetMonth { get; set; }
        public AnalogObj SetDate { get; set; }
        public AnalogObj SetHour { get; set; }
        public AnalogObj SetMinute { get; set; }
        public MultistateObj DSTEnable { get; set; }
        public MultistateObj BeginMonth { get; set; }
        public MultistateObj BeginWeek { get; set; }
        public MultistateObj EndMonth { get; set; }
        public MultistateObj EndWeek { get; set; }
        public ICommand BackToHome { get; private set; }
        #endregion

        public ClockViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            BackToHome = new DelegateCommand(ExecuteBackToHome);
            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            Utilities.CurrentScreen = GetType().Name;
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

            // CreatePointList adds name-to-address entries to _activePoints and returns the
            // addresses. The second call only adds SAVEPARAMETERS to the dictionary, and its
            // returned list is discarded.
            _gidPointsToWrite = CreatePointList(_datPoints, ref _activePoints);
            CreatePointList(_parameters, ref _activePoints);
            // 0 stands for no save register; OnSaveExecute and Dispose check it to choose how the
            // write is called.
            _saveParameters = _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : 0;

            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // LoadData must run before UpdateDate, which reads SetMonth, SetDate and SetYear. With
            // placeholders the text "0/0/0" fails to parse, so DateSetpoint keeps its default.
            // Visibility is then set for the current user over the objects that LoadData
            // collected.
            LoadData();
            UpdateDate();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList);
            // The initial read runs on a thread-pool task without being awaited, so the
            // constructor returns at once. The screen counts as loaded only when a ReadDone naming
            // this view model arrives.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) 
                && _deviceDataService.GetDeviceState() == DeviceState.Application)
                Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
        }

        /// <summary>
        /// A name present in _activePoints gets its object from the device data service and joins
        /// the analog or multistate list used for visibility, validation and change subscriptions.
        /// An absent name gets a hidden placeholder with value "0", and multistate placeholders get
        /// a single "--" state. An exception stops the loading and is reported through
        /// ShowDataPointExceptionMessage.
        /// </summary>
        private void LoadData()
        {
            try
            {
                if (_activePoints.ContainsKey("SETYEAR"))
                {
                    SetYear = _deviceDataService.GetAnalogObj(_activePoints["SETYEAR"].ToString());
                    _analogObjList.Add(SetYear);
                }
                else
                {
                    SetYear = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SETMONTH"))
                {
                    SetMonth = _deviceDataService.GetMultistateObj(_activePoints["SETMONTH"].ToString());
                    _multistateObjList.Add(SetMonth);
                }
                else
                {
                    SetMonth = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }

                if (_activePoints.ContainsKey("SETDATE"))
                {
                    SetDate = _deviceDataService.GetAnalogObj(_activePoints["SETDATE"].ToString());
                    _analogObjList.Add(SetDate);
                }
                else
                {
                    SetDate = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SETHOUR"))
                {
                    SetHour = _deviceDataService.GetAnalogObj(_activePoints["SETHOUR"].ToString());
                    _analogObjList.Add(SetHour);
                }
                else
                {
                    SetHour = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("SETMINUTE"))
                {
                    SetMinute = _deviceDataService.GetAnalogObj(_activePoints["SETMINUTE"].ToString());
                    _analogObjList.Add(SetMinute);
                }
                else
                {
                    SetMinute = new AnalogObj { PresentValue = "0", EnglishUnits = "", Visibility = false };
                }

                if (_activePoints.ContainsKey("DSTENABLE"))
                {
                    DSTEnable = _deviceDataService.GetMultistateObj(_activePoints["DSTENABLE"].ToString());
                    _multistateObjList.Add(DSTEnable);
                }
                else
                {
                    DSTEnable = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }

                if (_activePoints.ContainsKey("BEGINMONTH"))
                {
                    BeginMonth = _deviceDataService.GetMultistateObj(_activePoints["BEGINMONTH"].ToString());
                    _multistateObjList.Add(BeginMonth);
                }
                else
                {
                    BeginMonth = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }

                if (_activePoints.ContainsKey("BEGINWEEK"))
                {
                    BeginWeek = _deviceDataService.GetMultistateObj(_activePoints["BEGINWEEK"].ToString());
                    _multistateObjList.Add(BeginWeek);
                }
                else
                {
                    BeginWeek = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }

                if (_activePoints.ContainsKey("ENDMONTH"))
                {
                    EndMonth = _deviceDataService.GetMultistateObj(_activePoints["ENDMONTH"].ToString());
                    _multistateObjList.Add(EndMonth);
                }
                else
                {
                    EndMonth = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }

                if (_activePoints.ContainsKey("ENDWEEK"))
                {
                    EndWeek = _deviceDataService.GetMultistateObj(_activePoints["ENDWEEK"].ToString());
                    _multistateObjList.Add(EndWeek);
                }
                else
                {
                    EndWeek = new MultistateObj { PresentValue = "0", States = new List<string> {"--"}, Visibility = false };
                }


            }
            catch (Exception ex)
            {
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// Refresh is available whenever the selected port is connected, whether or not edits are
        /// pending.
        /// </summary>
        private bool OnRefreshCanExecute() => PortNumber != null && _commsDataService.IsConnected(PortNumber);

        private async void OnRefreshExecute()
        {
            // Only Yes proceeds; No, Cancel or closing the box do nothing. This read is passed
            // true, unlike the false used by the constructor and OnConnected, and the success
            // alert is shown once the read call completes.
            if (MessageBox.Show("Do you want to refresh the Set Clock ? This action cannot be undone.", "Refresh",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Set Clock has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }
        /// <summary>
        /// This check has a side effect: an analog object at address "620" that reports an error
        /// has its value reset to its default instead of blocking the save. The first other object
        /// in error sets HasErrors and stops the scan. Save needs a port, pending changes, no
        /// errors and a live connection, and an exception is shown and yields false.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            HasErrors = false;
            try
            {
                foreach (AnalogObj obj in _analogObjList)
                {
                    
                    if (obj.HasError)
                    {
                        if(obj.Address == "620")
                        {
                            obj.PresentValue = obj.DefaultValue;
                        }
                        else
                        {
                            HasErrors = true;
                            break;
                        }
                    }
                }
                return PortNumber != null && HasChanges && !HasErrors && _commsDataService.IsConnected(PortNumber);
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowAlertDialog($"{ex}", "ClockViewModel Error", MessageIcon.Error);
            }
            return false;
        }
        /// <summary>
        /// When there is no save register (_saveParameters is 0), the shorter write overload is
        /// used; otherwise true and the register address are passed along with the points. The
        /// saved notice appears after the write call finishes.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (_saveParameters == 0)
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name);
                }
                else
                {
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _saveParameters);
                }
                ShowChangesSaved();
            }
        }

        /// <summary>
        /// Both commands depend on PortNumber, so their can-execute state is rechecked after it
        /// changes.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The read runs only if the verified port, args.PortNumber, is connected; the commands are
        /// rechecked in either case.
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
        /// HasChanges is cleared while _viewLoaded is still true, because the setter ignores
        /// changes once it is false. Clearing the subscriptions and the loaded flag makes the next
        /// ReadDone for this screen take the first-load branch again.
        /// </summary>
        private void OnDisconnected()
        {
            HasChanges = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only events that carry this class's name are handled, which is the name passed to every
        /// read and write here. After a write on a loaded screen, the date is rebuilt from the
        /// points and the flag is cleared. On first load, UpdateDate runs before _viewLoaded is
        /// set, so the parsed date does not count as an edit, and value subscriptions start only
        /// after that.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            if (args.ViewModel == GetType().Name)
            {
                if (_viewLoaded && args.AfterWrite)
                {
                    UpdateDate();
                    HasChanges = false;
                }

                if (!_viewLoaded)
                {
                    UpdateDate();
                    _viewLoaded = true;
                    SubscribeValueChanged(_analogObjList, _multistateObjList);
                    HasChanges = false;
                }
            }
        }
        private void ExecuteBackToHome()
        {
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
        }

        #region Utilities
        /// <summary>
        /// "%M" and "%d" give numbers without leading zeros: for 5 March 2024 the values become
        /// "3", "2024" and "5", which matches the month/day/year text that UpdateDate parses back.
        /// Hour and minute are not touched here.
        /// </summary>
        private void ConvertDate()
        {
            SetMonth.PresentValue = DateSetpoint.ToString("%M");
            SetYear.PresentValue = DateSetpoint.ToString("yyyy");
            SetDate.PresentValue = DateSetpoint.ToString("%d");
        }

        private void UpdateDate()
        {
            // Parsed as month/day/year with the invariant culture, e.g. "3/5/2024"; a failed parse
            // or a "0" placeholder leaves DateSetpoint unchanged.
            if (DateTime.TryParse($"{SetMonth.PresentValue}/{SetDate.PresentValue}/{SetYear.PresentValue}", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                DateSetpoint = result;
            }
        }
        #endregion

        /// <summary>
        /// Event subscriptions are dropped first, so no further ReadDone or port event reaches this
        /// instance while it is being torn down.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

            if (HasChanges)
            {
                var dialogResult = _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine, "Save Changes", MessageIcon.Question);
                if (dialogResult == MessageDialogResult.Yes)
                {
                    // Started and not awaited, so the write can still be running after the view is
                    // gone; SAVEPARAMETERS is passed as in the Save command.
                    Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), (GetType().Name), true, _saveParameters == 0 ? null : _saveParameters));
                }
            }

            // HasChanges is cleared before _viewLoaded, so the setter still accepts the change.
            HasChanges = false;
            SaveToEEPROM = false;
            _viewLoaded = false;
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);

        }


    }






}

/*
 * Shows a device's alarm status, its alarm history and its server alarm points, and lets a
 * connected user clear the alarms or the history. The constructor turns a list of point names into
 * GIDs and loads the matching analog and multistate objects. For Unit_Vent devices it also loads
 * the client/server configuration and the nine server alarm points. It then starts one read of the
 * alarm table and one read of the numeric points. Two dispatcher timers keep polling afterwards: a
 * tick stops its timer and issues a read, and the matching completion event (AlarmTableReadEvent
 * or ReadDone) starts the timer again. DeviceVerified, DisconnectEvent and SignOutEvent handlers
 * start reads, stop polling or reapply read/write visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BelroLia.DataAccess;
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Commands;
using Prism.Events;
using Application = System.Windows.Forms.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using System.Linq;

namespace BelroLia.UI.ViewModels;

/// <summary>
/// Dispose stops both timers, removes the DeviceVerified, ReadDone, AlarmTableReadEvent and
/// DisconnectEvent subscriptions, and disposes Dashboard if it implements IDisposable.
/// </summary>
public class AlarmsViewModel : BaseViewModel, IDisposable
{
    /// <summary>
    /// The same serial connection object is passed to the dashboard view model, so both view models
    /// issue reads over one port.
    /// </summary>
    private UsbSerialComms _usbSerialComms;
    public ICommand ClearCommand { get; private set; }
    public ICommand ClearHistoryCommand { get; private set; }

    /// <summary>
    /// Point names that CreatePointList resolves into GIDs. The constructor appends the UV-only
    /// names from _dataPointsUVOnly before the list is resolved.
    /// </summary>
    private List<string> _dataPoints = new List<string>
        {
            "NETWORKALARMSTATUS",
            "NETWORKRESETALARMS",
            "CONTROLBOARDSTATUS",
            "CLEARALARMHISTORY",
            "CONFIGERROR",
            "CONFIGALARM",
            "MODBUSALARMSTATUS",
            "CLIENTSERVERCONFIG",
            "MODBUSA2LALARMSTATUS"
        };
        
    /// <summary>
    /// Built once in the constructor and sent as an array on every numeric read, in the
    /// constructor, in OnConnected and in OnTimerTick.
    /// </summary>
    private readonly List<int> _gidPoints;
    /// <summary>
    /// Paces reads of the alarm table. It is stopped on each tick and started again only in
    /// ReadAlarmTableDone.
    /// </summary>
    private DispatcherTimer alarmPollingTimer;
    /// <summary>
    /// Paces reads of the numeric points. It is stopped on each tick and started again only in
    /// OnReadDone.
    /// </summary>
    private DispatcherTimer pollingTimer;
    public string PortNumber { get; set; }
    /// <summary>
    /// DW_StatusViewModel for DOAS_WSHP devices and UV_StatusViewModel for every other device name.
    /// It is set once in the constructor.
    /// </summary>
    public BaseViewModel Dashboard { get; }


    private ObservableCollection<AlarmObj> _historyAlarmList = new ObservableCollection<AlarmObj>();

    /// <summary>
    /// LoadDataPoints and ReadAlarmTableDone replace the whole collection, so the setter raises
    /// PropertyChanged and the bound view picks up the new instance.
    /// </summary>
    public ObservableCollection<AlarmObj> HistoryAlarmsList
    {
        get
        {
            return _historyAlarmList;
        }
        set
        {
            _historyAlarmList = value;
            OnPropertyChanged(nameof(HistoryAlarmsList));
        }
    }

    public DataTable AlarmDataTable { get; set; }
    public AnalogObj ActiveAlarmStatus { get; set; }
    public AnalogObj ControlAlarm { get; set; }
    public MultistateObj AlarmClear { get; set; }
    public MultistateObj ClearAlarmHistory { get; set; }
    public MultistateObj ActiveConfigAlarm { get; set; }
    public MultistateObj ModbusAlarmStatus { get; set; }
    public MultistateObj ModbusA2LAlarmStatus { get; set; }
    public MultistateObj ServerClientConfiguration { get; set; }
    /// <summary>
    /// ServerAlarm2 to ServerAlarm10 are read from the device only on Unit_Vent. Unlike the other
    /// multistate points, they are not added to _multistateObjList, so SetObjectReadWriteVisibility
    /// does not touch them.
    /// </summary>
    public MultistateObj ServerAlarm2 { get; set; }
    public MultistateObj ServerAlarm3 { get; set; }
    public MultistateObj ServerAlarm4 { get; set; }
    public MultistateObj ServerAlarm5 { get; set; }
    public MultistateObj ServerAlarm6 { get; set; }
    public MultistateObj ServerAlarm7 { get; set; }
    public MultistateObj ServerAlarm8 { get; set; }
    public MultistateObj ServerAlarm9 { get; set; }
    public MultistateObj ServerAlarm10 { get; set; }

    /// <summary>
    /// The order of steps matters here. The point list must be resolved before LoadDataPoints looks
    /// names up in _activePoints, and LoadDataPoints must fill _multistateObjList before
    /// SetObjectReadWriteVisibility applies the current user's rights to it.
    /// </summary>
    public AlarmsViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
        IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort,
        string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
    {
        _usbSerialComms = serialPort;
        PortNumber = portNumber;

        Utilities.CurrentScreen = GetType().Name;

        // The first four subscriptions are removed again in Dispose.
        _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
        _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
        _eventAggregator.GetEvent<AlarmTableReadEvent>().Subscribe(ReadAlarmTableDone);
        _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
        _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
        ClearCommand = new DelegateCommand(OnClearExecute, OnClearCanExecute);
        ClearHistoryCommand = new DelegateCommand(OnClearHistoryExecute, OnCanClearHistoryExecute);

        // The enum names are used both as entries in the point list and as _activePoints keys
        // through ToString(). Each member name must therefore match the device point name exactly.
        var uvOnlyPoints = Enum.GetNames(typeof(_dataPointsUVOnly));
        foreach (var point in uvOnlyPoints)
        {
            _dataPoints.Add(point);
        }

        // _activePoints is passed by ref. LoadDataPoints later looks up each point name in it and
        // passes the stored value, as a string, to the device data service.
        _gidPoints = CreatePointList(_dataPoints, ref _activePoints);
        LoadDataPoints();
        // Only the multistate list is passed; the two null arguments mean no other object lists
        // are given to the visibility check.
        SetObjectReadWriteVisibility(CurrentUser, null, _multistateObjList, null);
        
        // The dashboard shares every service and the port with this view model. Only the concrete
        // type depends on the device name.
        if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
        {
            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                eventAggregator, serialPort, portNumber);
        }
        else
        {
            Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService,
                eventAggregator, serialPort, portNumber);
        }
        // The first reads start only with a known, connected port and the device in Application
        // state. They run on the thread pool without being awaited, so the constructor returns at
        // once and any exception from these tasks is not observed here.
        if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
        {
            // The two reads are separate tasks, so the alarm table read and the numeric read may
            // overlap.
            Task.Run(() => _usbSerialComms.ReadAlarmValuesAsync());
            Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name));
        }


        // The timers are created but not started here. The first Start comes from
        // ReadAlarmTableDone or OnReadDone once a read completes, and both handlers null-check the
        // timer.
        alarmPollingTimer = new DispatcherTimer();
        // Five seconds elapse between a completed alarm table read and the next one, because the
        // timer restarts only after completion.
        alarmPollingTimer.Interval = TimeSpan.FromMilliseconds(5000);
        alarmPollingTimer.Tick += OnAlarmTimerTick;

        pollingTimer = new DispatcherTimer();
        // The numeric points are polled every two seconds, counted from each matching ReadDone,
        // not on a fixed clock.
        pollingTimer.Interval = TimeSpan.FromMilliseconds(2000);
        pollingTimer.Tick += OnTimerTick;
    }

    /// <summary>
    /// These member names double as device point names. They are added to _dataPoints and used as
    /// _activePoints keys in LoadDataPoints.
    /// </summary>
    private enum _dataPointsUVOnly
    {
        SERVERALARM2,
        SERVERALARM3,
        SERVERALARM4,
        SERVERALARM5,
        SERVERALARM6,
        SERVERALARM7,
        SERVERALARM8,
        SERVERALARM9,
        SERVERALARM10
    };

    /// <summary>
    /// Expects ServerClientConfiguration and all nine server alarm objects to be assigned already,
    /// so LoadDataPoints calls it only after all of them are set. For example, with the
    /// configuration at "1", ServerAlarm3 = "2" is shown and ServerAlarm4 = "0" is hidden. With any
    /// other configuration value, all nine are hidden.
    /// </summary>
    private void SetServerAlarmVisibility()
    {
        if (ServerClientConfiguration.PresentValue == "1")
        {
            ServerAlarm2.Visibility = ServerAlarm2.PresentValue != "0";
            ServerAlarm3.Visibility = ServerAlarm3.PresentValue != "0";
            ServerAlarm4.Visibility = ServerAlarm4.PresentValue != "0";
            ServerAlarm5.Visibility = ServerAlarm5.PresentValue != "0";
            ServerAlarm6.Visibility = ServerAlarm6.PresentValue != "0";
            ServerAlarm7.Visibility = ServerAlarm7.PresentValue != "0";
            ServerAlarm8.Visibility = ServerAlarm8.PresentValue != "0";
            ServerAlarm9.Visibility = ServerAlarm9.PresentValue != "0";
            ServerAlarm10.Visibility = ServerAlarm10.PresentValue != "0";
        }
        else
        {
            // A configuration value other than "1" hides every server alarm, whatever its own
            // value.
            ServerAlarm2.Visibility = false;
            ServerAlarm3.Visibility = false;
            ServerAlarm4.Visibility = false;
            ServerAlarm5.Visibility = false;
            ServerAlarm6.Visibility = false;
            ServerAlarm7.Visibility = false;
            ServerAlarm8.Visibility = false;
            ServerAlarm9.Visibility = false;
            ServerAlarm10.Visibility = false;
        }
    }

    /// <summary>
    /// Each point follows one pattern. If its name resolved to an entry in _activePoints, the
    /// device object is fetched; otherwise a hidden placeholder with value "0" stands in, so
    /// bindings never see a missing point. Any exception ends loading at that point, and the
    /// remaining properties keep their earlier values.
    /// </summary>
    private void LoadDataPoints()
    {
        try
        {
            // Alarm history comes from whatever the device data service holds at construction.
            // ReadAlarmTableDone replaces it after each table read.
            HistoryAlarmsList = _deviceDataService.GetAlarms();

            //if UV - use a different point
            string configAlarmPoint = _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent
                ? "CONFIGALARM"
                : "CONFIGERROR";

            // Analog points get an empty-unit placeholder when missing. They are not added to
            // _multistateObjList.
            if (_activePoints.ContainsKey("NETWORKALARMSTATUS"))
            {
                ActiveAlarmStatus = _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString());
            }
            else
            {
                ActiveAlarmStatus = new AnalogObj()
                {
                    PresentValue = "0",
                    EnglishUnits = "",
                    Visibility = false
                };
            }

            if (_activePoints.ContainsKey("CONTROLBOARDSTATUS"))
            {
                ControlAlarm = _deviceDataService.GetAnalogObj(_activePoints["CONTROLBOARDSTATUS"].ToString());
            }
            else
            {
                ControlAlarm = new AnalogObj()
                {
                    PresentValue = "0",
                    EnglishUnits = "",
                    Visibility = false
                };
            }

            if (_activePoints.ContainsKey("NETWORKRESETALARMS"))
            {
                AlarmClear = _deviceDataService.GetMultistateObj(_activePoints["NETWORKRESETALARMS"].ToString());
                // Only device-backed multistate objects join _multistateObjList. Placeholders stay
                // out of the read/write visibility pass.
                _multistateObjList.Add(AlarmClear);
            }
            else
            {
                // The single "---" state gives a bound state selector something to show for a
                // point this device does not have.
                AlarmClear = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            if (_activePoints.ContainsKey("CLEARALARMHISTORY"))
            {
                ClearAlarmHistory =
                    _deviceDataService.GetMultistateObj(_activePoints["CLEARALARMHISTORY"].ToString());
                _multistateObjList.Add(ClearAlarmHistory);
            }
            else
            {
                ClearAlarmHistory = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            // Unit_Vent reads CONFIGALARM and every other device reads CONFIGERROR. Both names are
            // in _dataPoints, so either one may have resolved.
            if (_activePoints.ContainsKey(configAlarmPoint))
            {
                ActiveConfigAlarm =
                    _deviceDataService.GetMultistateObj(_activePoints[configAlarmPoint].ToString());
                _multistateObjList.Add(ActiveConfigAlarm);
            }
            else
            {
                ActiveConfigAlarm = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            if (_activePoints.ContainsKey("MODBUSA2LALARMSTATUS"))
            {
                ModbusA2LAlarmStatus =
                    _deviceDataService.GetMultistateObj(_activePoints["MODBUSA2LALARMSTATUS"].ToString());
                _multistateObjList.Add(ModbusA2LAlarmStatus);
            }
            else
            {
                ModbusA2LAlarmStatus = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            //BACnet-Modbus Server Alarm

            if (_activePoints.ContainsKey("MODBUSALARMSTATUS"))
            {
                ModbusAlarmStatus =
                    _deviceDataService.GetMultistateObj(_activePoints["MODBUSALARMSTATUS"].ToString());
                _multistateObjList.Add(ModbusAlarmStatus);
            }
            else
            {
                ModbusAlarmStatus = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            // On any device other than Unit_Vent this point stays a placeholder even if its name
            // resolved. SetServerAlarmVisibility would then hide all server alarms.
            if (_activePoints.ContainsKey("CLIENTSERVERCONFIG") &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerClientConfiguration =
                    _deviceDataService.GetMultistateObj(_activePoints["CLIENTSERVERCONFIG"].ToString());
                _multistateObjList.Add(ServerClientConfiguration);
            }
            else
            {
                ServerClientConfiguration = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            

            // Each server alarm needs both a resolved name and a Unit_Vent device. Otherwise the
            // placeholder is used, and its Visibility is already false.
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM2.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm2 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM2.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm2 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM3.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm3 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM3.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm3 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM4.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm4 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM4.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm4 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM5.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm5 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM5.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm5 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM6.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm6 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM6.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm6 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM7.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm7 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM7.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm7 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM8.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm8 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM8.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm8 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM9.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm9 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM9.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm9 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }
            if (_activePoints.ContainsKey(_dataPointsUVOnly.SERVERALARM10.ToString()) &&
                _deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                ServerAlarm10 =
                    _deviceDataService.GetMultistateObj(_activePoints[_dataPointsUVOnly.SERVERALARM10.ToString()]
                        .ToString());
            }
            else
            {
                ServerAlarm10 = new MultistateObj()
                {
                    PresentValue = "0",
                    States = new List<string>() { "---" },
                    Visibility = false
                };
            }

            //server alarms (1-10) are only visible on UV
            if (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent)
            {
                // Runs only on Unit_Vent. On other devices the server alarm placeholders keep
                // Visibility false without calling it.
                SetServerAlarmVisibility();
            }
        }
        catch (Exception ex)
        {
            // The exception message is shown with this class name in the title, and the
            // constructor then carries on.
            _messageDialogService.ShowAlertDialog(ex.Message, GetType().Name + " - Exception Error Loading Alarm List",
                MessageIcon.Error);
        }
    }

    public void UpdateVisibility()
    {
    }

    /// <summary>
    /// The command is enabled only for a known, connected port. OnConnected and OnDisconnect raise
    /// CanExecuteChanged so the button state follows the connection.
    /// </summary>
    private bool OnClearCanExecute()
    {
        return PortNumber != null && _commsDataService.IsConnected(PortNumber);
    }

    /// <summary>
    /// async void because it runs as a command handler. Only Yes proceeds; No and Cancel both leave
    /// the device untouched.
    /// </summary>
    private async void OnClearExecute()
    {
        DialogResult result = MessageBox.Show("Do you want to clear the alarm? This action cannot be undone.",
            "Clear Alarms", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);

        if (result == DialogResult.Yes)
        {
            // Both device types write GID 115.
            int gid = _deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP ? 115 : 115;
            // The new value is set on the shared object before the write, and the write call
            // itself receives only the GID.
            AlarmClear.PresentValue = "1";
            await _usbSerialComms.WriteNumericValueAsync(new[] { gid }, GetType().Name);

            // This message appears after the awaited write returns.
            _messageDialogService.ShowAlertDialog("Alarms have been successfully clear the alarms!", "Success",
                MessageIcon.Information);
        }
    }

    private bool OnCanClearHistoryExecute()
    {
        return PortNumber != null && _commsDataService.IsConnected(PortNumber);
    }

    /// <summary>
    /// async void command handler, using the application's own yes/no dialog rather than the
    /// Windows Forms box used by OnClearExecute.
    /// </summary>
    private async void OnClearHistoryExecute()
    {
        MessageDialogResult result = _messageDialogService.ShowYesNoDialog(Environment.NewLine +
            "WARNING!" + Environment.NewLine + Environment.NewLine +
            "This will permanently delete all alarm history." + Environment.NewLine +
             "Are you sure you want to proceed?", "Clear History", MessageIcon.Exclamation);

            if (result == MessageDialogResult.Yes)
        {
            // The history-clear GID depends on the device: 172 for DOAS_WSHP and 762 for every
            // other device name.
            int gid = _deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP ? 172 : 762;
            // As with clearing alarms, the value "1" is placed on the object before the GID-only
            // write call.
            ClearAlarmHistory.PresentValue = "1";
            await _usbSerialComms.WriteNumericValueAsync(new[] { gid }, GetType().Name);

            _messageDialogService.ShowAlertDialog("Alarms have been successfully clear the history alarms!",
                "Success", MessageIcon.Information);
        }
    }

    /// <summary>
    /// The alarm table read is awaited before the numeric read starts, so the two reads do not
    /// overlap here. Each condition is re-checked separately, because the connection can change
    /// during the first await.
    /// </summary>
    private async void OnConnected(DeviceVerifiedEventArgs args)
    {
        // Reads start only when the verified port is connected and the device is in Application
        // state.
        if(_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
        {
            await _usbSerialComms.ReadAlarmValuesAsync();
        }
        else
        {
            // When the device is not ready, polling stops. It resumes only after a later completed
            // read restarts the timer.
            alarmPollingTimer?.Stop();
        }
        
        if(_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
        {
            // This read's ReadDone event carries this class name, which lets OnReadDone start the
            // numeric timer.
            await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
        }
        else
        {
            pollingTimer?.Stop();
        }
        ((DelegateCommand)ClearCommand).RaiseCanExecuteChanged();
        ((DelegateCommand)ClearHistoryCommand).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Stops both polling loops. The clear commands are re-evaluated because they depend on the
    /// connection.
    /// </summary>
    private void OnDisconnect()
    {
        alarmPollingTimer?.Stop();
        pollingTimer?.Stop();
        ((DelegateCommand)ClearCommand).RaiseCanExecuteChanged();
        ((DelegateCommand)ClearHistoryCommand).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Completion handler for the alarm table read. It refreshes the history from the data service
    /// and then re-arms the five-second timer.
    /// </summary>
    private void ReadAlarmTableDone()
    {
        HistoryAlarmsList = _deviceDataService.GetAlarms();

        // Start is skipped when the port is disconnected or the timer is already running, so
        // repeated events do not restart an active countdown.
        if (alarmPollingTimer != null && _commsDataService.IsConnected(PortNumber) && !alarmPollingTimer.IsEnabled)
        {
            alarmPollingTimer.Start();
        }
    }

    private void OnReadDone(ReadDoneEventArgs args)
    {
        // ReadDone is shared. Only events tagged with this class name restart this timer, and
        // events from other view models, such as the dashboard, are ignored.
        if(args.ViewModel == GetType().Name && pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled)
        {
            pollingTimer.Start();
        }
    }

    /// <summary>
    /// async void event handler for the dispatcher timer.
    /// </summary>
    private async void OnAlarmTimerTick(Object sender, EventArgs e)
    {
        if (sender != null)
        {
            // Stopping before the read means no second tick fires while a read is in progress. The
            // timer restarts only through ReadAlarmTableDone.
            alarmPollingTimer.Stop();
            await _usbSerialComms.ReadAlarmValuesAsync();
        }
    }

    /// <summary>
    /// After the base sign-out handling, the multistate points are re-evaluated for the now current
    /// user.
    /// </summary>
    protected override void OnSignOut()
    {
        base.OnSignOut();
        SetObjectReadWriteVisibility(CurrentUser, null, _multistateObjList, null);
    }

    /// <summary>
    /// Mirrors OnAlarmTimerTick for the numeric points. It stops the timer, reads, and waits for
    /// OnReadDone to start the timer again.
    /// </summary>
    async void OnTimerTick(Object sender, EventArgs e)
    {
        if (sender != null)
        {
            pollingTimer.Stop();
            // Tagging the read with this class name ties its ReadDone event back to this view
            // model.
            await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
        }
    }

    /// <summary>
    /// The timers are stopped first so that no tick fires a read after the event handlers are gone.
    /// </summary>
    public void Dispose()
    {
        if (alarmPollingTimer != null) alarmPollingTimer.Stop();
        if (pollingTimer != null) pollingTimer.Stop();
        _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
        _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
        _eventAggregator.GetEvent<AlarmTableReadEvent>().Unsubscribe(ReadAlarmTableDone);
        _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnect);
        (Dashboard as IDisposable)?.Dispose();
    }
}

/*
 * Drives a manual-override screen for a unit on a USB serial link. It reads a fixed set of config
 * and status points, lets the user toggle fourteen binary outputs and move six analog or fan
 * outputs, and returns those outputs when the screen closes. Point names become gids through
 * CreatePointList and _activePoints, and LoadData binds each name to a device data object or to a
 * hidden placeholder. Every read and write is tagged with the class name, and OnReadDone reacts
 * only to reads with that tag. The first such read maps each BOx_CONFIG value to an override gid
 * and writes the start-up overrides; later reads refresh the toggle states and restart a
 * one-second poll, until Dispose unsubscribes, stops the poll and, while the port is connected,
 * writes the overrides back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Commands;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;

using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Events;
using BelroLia.Model.DataObjects;

#pragma warning disable CS1591

namespace BelroLia.UI.ViewModels
{
  /// <summary>
  /// Dispose is the place in this class that stops the poll, writes the overrides back and
  /// publishes the end of manual override mode, so whatever owns this view model has to call it
  /// when the screen closes.
  /// </summary>
  public class UV_StartupViewModel : BaseViewModel, IDisposable
  {
    #region Private Fields

    /// <summary>
    /// The port object passed to the constructor. Every read and write here goes through it and
    /// passes GetType().Name, which comes back as ReadDone's ViewModel and is what OnReadDone
    /// matches against.
    /// </summary>
    private UsbSerialComms _usbSerialComms;

    /// <summary>
    /// Gids for _readOncePointNames. Despite the name they are read at construction and again on
    /// every DeviceVerified event, not just once.
    /// </summary>
    private readonly List<int> _gidPointsToReadOnce;
    /// <summary>
    /// Gids for _statusPointNames. They are read after the first config read and then on every
    /// polling tick, so everything the screen shows live comes from this list.
    /// </summary>
    private readonly List<int> _statusGids;
    /// <summary>
    /// Gids for the _overrides names. A BOx_CONFIG present value n selects element n - 1 of this
    /// list in LoadOverrideData, so config 0 means no override and config 1 picks the first
    /// element.
    /// </summary>
    private readonly List<int> _boConfigToOvrdGid;

    /// <summary>
    /// False until the first ReadDone that carries this view model's name, and set false again by
    /// Dispose. It gates three things in OnReadDone: starting the poll, refreshing the toggle
    /// states, and the one-time override setup.
    /// </summary>
    private bool _viewLoaded;
    /// <summary>
    /// The NETWORKAPPLICATIONMODE present value as it was on the first ReadDone, before
    /// SetOverrideAtStart overwrites it. ResetOverrides writes it back; it stays null if no
    /// matching read ever completed.
    /// </summary>
    private string _netApplicationMode;
    /// <summary>
    /// One-second timer that is never left running during a read: OnTimerTick stops it before
    /// reading and OnReadDone starts it again when the read reports back.
    /// </summary>
    private DispatcherTimer pollingTimer;

    /// <summary>
    /// Backing fields for the BOx_Override properties. UpdateOverrideStates fills them with the
    /// present value of each output's mapped override point; an output with no mapping keeps
    /// whatever it last had, 0 at first.
    /// </summary>
    private int _bo1_Override;
    private int _bo2_Override;
    private int _bo3_Override;
    private int _bo4_Override;
    private int _bo5_Override;
    private int _bo6_Override;
    private int _bo7_Override;
    private int _bo8_Override;
    private int _bo9_Override;
    private int _bo10_Override;
    private int _bo11_Override;
    private int _bo12_Override;
    private int _bo13_Override;
    private int _bo14_Override;

    /// <summary>
    /// Slot i holds the override gid for output BO(i+1), and 0 means that output has no override
    /// point. LoadOverrideData fills the slots; the Execute methods, SetOverrideAtStart,
    /// ResetOverrides and UpdateOverrideStates read them.
    /// </summary>
    private int[] _overrideGids = new int[14];

    /// <summary>
    /// Eighteen override names. Their order is the meaning of a BOx_CONFIG value, because the value
    /// minus one indexes the gid list built from these names, so inserting or reordering an entry
    /// changes which output a config maps to.
    /// </summary>
    private readonly List<string> _overrides = new List<string>()
    {
      "FANLOWSPDOVRD",
      "FANMEDSPDOVRD",
      "FANHIGHSPDOVRD",
      "REVERSINGVALVEOVRD",
      "FAULTOUTPUTOVRD",
      "OUTDOORFANOVRD",
      "EXHAUSTFANOVRD",
      "PUMPOVRD",
      "ELECTRICHEAT1_OVRD",
      "ELECTRICHEAT2_OVRD",
      "ELECTRICHEAT3_OVRD",
      "COMP1_OVRD",
      "COMP2_OVRD",
      "DRAINPANHEATEROVRD",
      "HOTWATEREOC_OVRD",
      "COLDWATEREOC_OVRD",
      "ECM_ENABLEOVRD",
      "AUXHEATOVRD"
    };

    /// <summary>
    /// Fifteen names read as one batch: the network application mode and the fourteen binary output
    /// configs. The configs decide the override mapping, so this batch has to finish before the
    /// mapping is built.
    /// </summary>
    private readonly List<string> _readOncePointNames = new List<string>()
    {
      "NETWORKAPPLICATIONMODE",
      "BO1_CONFIG",
      "BO2_CONFIG",
      "BO3_CONFIG",
      "BO4_CONFIG",
      "BO5_CONFIG",
      "BO6_CONFIG",
      "BO7_CONFIG",
      "BO8_CONFIG",
      "BO9_CONFIG",
      "BO10_CONFIG",
      "BO11_CONFIG",
      "BO12_CONFIG",
      "BO13_CONFIG",
      "BO14_CONFIG"
    };

    /// <summary>
    /// Thirty-five names polled every tick: fifteen analog inputs, the fourteen binary output
    /// states and the six analog and fan override points, so the slider objects are refreshed by
    /// polling as well.
    /// </summary>
    private readonly List<string> _statusPointNames = new List<string>()
    {
      "AIDAT",
      "AIRAT",
      "AIOAT",
      "OCT",
      "AILWT",
      "ICT",
      "CONDENSATEOVERFLOW",
      "CO2",
      "SETPOINTADJUST",
      "REMOTESENSORMODECOUNTS",
      "REMOTESENSORFANSPDCOUNTS",
      "SPACETEMPTENANTOVRD",
      "INDOORHUMIDITY",
      "OUTDOORHUMIDITY",
      "LINEVOLTAGE",
      "BO1",
      "BO2",
      "BO3",
      "BO4",
      "BO5",
      "BO6",
      "BO7",
      "BO8",
      "BO9",
      "BO10",
      "BO11",
      "BO12",
      "BO13",
      "BO14",
      "OADAMPEROVRD",
      "FBDAMPEROVRD",
      "COOLINGVALVEOVRD",
      "HEATINGVALVEOVRD",
      "ECMSUPPLYFANOVRD",
      "ECMCONDENSERFANOVRD"
    };

    /// <summary>
    /// Points that get entries in _activePoints but are never read by this class. ResetSysCommand
    /// looks up KEYPADUNITCMD through _activePoints.
    /// </summary>
    private readonly List<string> _statusPoints = new List<string>()
    {
      "UNITSTATE",
      "KEYPADUNITCMD",
      "FACTORYCONFIGSTRING"
    };
    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Order matters here: the point lists and LoadData must be in place before any read is queued,
    /// because the ReadDone handlers use the data objects and gid lists that these steps create.
    /// </summary>
    public UV_StartupViewModel(IDeviceDataService deviceDataService,
                               ISerialCommsDataService serialCommsDataService,
                               IMessageDialogService messageDialogService,
                               IEventAggregator eventAggregator,
                               UsbSerialComms serialPort,
                               string portNumber)
                               : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
    {
      _usbSerialComms = serialPort;
      PortNumber = portNumber;
      // Records this screen's type name in shared state, the same name used to tag reads and
      // writes.
      Utilities.CurrentScreen = GetType().Name;
      
      // Dispose unsubscribes exactly these four handlers. If another subscription is added here,
      // it needs a matching Unsubscribe there, or the handler outlives the screen.
      _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
      _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
      _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
      _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

      // Button Commands
      BO1_Command = new DelegateCommand(ExecuteBO1_Override, CanExecuteBO1_Override);
      // BO1_Command above and these thirteen follow one pattern: each Execute method toggles one
      // override point, and each CanExecute method enables the button only while that output's
      // config is not 0. CanExecute is asked again only when RaiseOverrideCanExecuteChanged runs.
      BO2_Command = new DelegateCommand(ExecuteBO2_Override, CanExecuteBO2_Override);
      BO3_Command = new DelegateCommand(ExecuteBO3_Override, CanExecuteBO3_Override);
      BO4_Command = new DelegateCommand(ExecuteBO4_Override, CanExecuteBO4_Override);
      BO5_Command = new DelegateCommand(ExecuteBO5_Override, CanExecuteBO5_Override);
      BO6_Command = new DelegateCommand(ExecuteBO6_Override, CanExecuteBO6_Override);
      BO7_Command = new DelegateCommand(ExecuteBO7_Override, CanExecuteBO7_Override);
      BO8_Command = new DelegateCommand(ExecuteBO8_Override, CanExecuteBO8_Override);
      BO9_Command = new DelegateCommand(ExecuteBO9_Override, CanExecuteBO9_Override);
      BO10_Command = new DelegateCommand(ExecuteBO10_Override, CanExecuteBO10_Override);
      BO11_Command = new DelegateCommand(ExecuteBO11_Override, CanExecuteBO11_Override);
      BO12_Command = new DelegateCommand(ExecuteBO12_Override, CanExecuteBO12_Override);
      BO13_Command = new DelegateCommand(ExecuteBO13_Override, CanExecuteBO13_Override);
      BO14_Command = new DelegateCommand(ExecuteBO14_Override, CanExecuteBO14_Override);

      //Slider Command
      AO1_SliderChanged = new DelegateCommand<object>(OnAnalogOut1Changed);
      // AO1_SliderChanged above and these five each store the slider value on their analog object
      // and write its address at once, with no throttling, so every value the slider reports
      // becomes a serial write.
      AO2_SliderChanged = new DelegateCommand<object>(OnAnalogOut2Changed);
      AO3_SliderChanged = new DelegateCommand<object>(OnAnalogOut3Changed);
      AO4_SliderChanged = new DelegateCommand<object>(OnAnalogOut4Changed);
      PWM1_SliderChanged = new DelegateCommand<object>(OnPwm1Changed);
      PWM2_SliderChanged = new DelegateCommand<object>(OnPwm2Changed);

      // Each call returns the gids for one list of names and receives _activePoints by ref.
      // LoadData and LoadOverrideData test names with ContainsKey on _activePoints, so all four
      // calls must come before LoadData.
      _boConfigToOvrdGid = CreatePointList(_overrides, ref _activePoints);
      _gidPointsToReadOnce = CreatePointList(_readOncePointNames, ref _activePoints);
      _statusGids = CreatePointList(_statusPointNames, ref _activePoints);
      // The list this call returns is not kept; only what the call does to _activePoints through
      // ref carries on.
      CreatePointList(_statusPoints, ref _activePoints);
      // Builds the data objects from what the data service already holds. No read has been queued
      // yet, so until the reads complete the objects show those earlier values or the
      // placeholders.
      LoadData();

      // Tells other subscribers that manual override mode has begun; Dispose publishes the
      // matching false.
      _eventAggregator.GetEvent<ManualOverrideEvent>().Publish(new ManualOverrideEventArgs { IsInManualOverrideMode = true });

      // Created here but not started. OnReadDone starts it only after the view is loaded, so no
      // polling tick can fire before the override mapping exists.
      pollingTimer = new DispatcherTimer()
      {
        Interval = TimeSpan.FromMilliseconds(1000)
      };
      pollingTimer.Tick += OnTimerTick;

      if (PortNumber != null)
      {
        // The initial reads are only queued when the port is open and the unit is in its
        // Application state. Otherwise nothing here starts a read. OnConnected later reads the
        // config points, then the status points on a first load, and polling starts from a
        // ReadDone that matches this screen.
        if (_commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
        {
          // The config/mode read runs first and the status read follows once it completes. Their
          // ReadDone events mark the view loaded and start polling.
          Task.Run(async () =>
          {
            // Both awaits run on a thread-pool thread, so the constructor returns before either
            // read completes, and the status read is not sent until the config read has finished.
            await _usbSerialComms.ReadNumericValueAsync(_gidPointsToReadOnce.ToArray(), false, GetType().Name);
            await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
          });
        }
      }

      // The dashboard gets the same services, port and event aggregator as this screen. Its type
      // name differs, so OnReadDone here ignores the ReadDone events it triggers.
      if(_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
      {

        Dashboard = new DW_StatusViewModel(deviceDataService,
                                           serialCommsDataService,
                                           messageDialogService,
                                           eventAggregator,
                                           serialPort,
                                           portNumber);
        
      }
      else
      {
        Dashboard = new UV_StatusViewModel(deviceDataService,
                                           serialCommsDataService,
                                           messageDialogService,
                                           eventAggregator,
                                           serialPort,
                                           portNumber);
      }

      

    }

    #endregion Public Constructors
   

    #region Public Properties

    /// <summary>
    /// Bound toggle state for output BO1. It is set in this class only by UpdateOverrideStates
    /// after each loaded ReadDone, never by the button itself; the button changes the data service
    /// value and the next read updates this property. BO2_Override to BO14_Override below work the
    /// same way.
    /// </summary>
    public int BO1_Override
    {
      get => _bo1_Override;
      set
      {
        _bo1_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO2_Override
    {
      get => _bo2_Override;
      set
      {
        _bo2_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO3_Override
    {
      get => _bo3_Override;
      set
      {
        _bo3_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO4_Override
    {
      get => _bo4_Override;
      set
      {
        _bo4_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO5_Override
    {
      get => _bo5_Override;
      set
      {
        _bo5_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO6_Override
    {
      get => _bo6_Override;
      set
      {
        _bo6_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO7_Override
    {
      get => _bo7_Override;
      set
      {
        _bo7_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO8_Override
    {
      get => _bo8_Override;
      set
      {
        _bo8_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO9_Override
    {
      get => _bo9_Override;
      set
      {
        _bo9_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO10_Override
    {
      get => _bo10_Override;
      set
      {
        _bo10_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO11_Override
    {
      get => _bo11_Override;
      set
      {
        _bo11_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO12_Override
    {
      get => _bo12_Override;
      set
      {
        _bo12_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO13_Override
    {
      get => _bo13_Override;
      set
      {
        _bo13_Override = value;
        OnPropertyChanged();
      }
    }

    public int BO14_Override
    {
      get => _bo14_Override;
      set
      {
        _bo14_Override = value;
        OnPropertyChanged();
      }
    }



    #region Data Objects

    /// <summary>
    /// A public field, unlike the data objects below. LoadData sets it, OnReadDone copies its
    /// present value into _netApplicationMode, SetOverrideAtStart writes "4" to it and
    /// ResetOverrides writes the saved value back.
    /// </summary>
    public MultistateObj NetApplMode;

    /// <summary>
    /// Live states of the fourteen binary outputs, refreshed by the polling read. A name missing
    /// from _activePoints gets a hidden placeholder with present value "0" instead.
    /// </summary>
    public MultistateObj BinaryOutput1 { get; set; }

    public MultistateObj BinaryOutput2 { get; set; }

    public MultistateObj BinaryOutput3 { get; set; }

    public MultistateObj BinaryOutput4 { get; set; }

    public MultistateObj BinaryOutput5 { get; set; }

    public MultistateObj BinaryOutput6 { get; set; }

    public MultistateObj BinaryOutput7 { get; set; }

    public MultistateObj BinaryOutput8 { get; set; }

    public MultistateObj BinaryOutput9 { get; set; }

    public MultistateObj BinaryOutput10 { get; set; }

    public MultistateObj BinaryOutput11 { get; set; }

    public MultistateObj BinaryOutput12 { get; set; }

    public MultistateObj BinaryOutput13 { get; set; }

    public MultistateObj BinaryOutput14 { get; set; }

    /// <summary>
    /// Factory config of each binary output, read with the once list. A present value of 0 disables
    /// that output's button and leaves its override slot at 0; any other value n selects the nth
    /// override gid.
    /// </summary>
    public MultistateObj BO1_Config { get; set; }

    public MultistateObj BO2_Config { get; set; }

    public MultistateObj BO3_Config { get; set; }

    public MultistateObj BO4_Config { get; set; }

    public MultistateObj BO5_Config { get; set; }

    public MultistateObj BO6_Config { get; set; }

    public MultistateObj BO7_Config { get; set; }

    public MultistateObj BO8_Config { get; set; }

    public MultistateObj BO9_Config { get; set; }

    public MultistateObj BO10_Config { get; set; }

    public MultistateObj BO11_Config { get; set; }

    public MultistateObj BO12_Config { get; set; }

    public MultistateObj BO13_Config { get; set; }

    public MultistateObj BO14_Config { get; set; }

    /// <summary>
    /// Analog inputs from the polled status list. Each one is either the device data service's
    /// object or a hidden placeholder with present value "0" and empty units.
    /// </summary>
    public AnalogObj DischargeAir { get; set; }

    public AnalogObj ReturnAir { get; set; }

    public AnalogObj OutdoorAirTemp { get; set; }

    public AnalogObj OutdoorAirCoil { get; set; }

    public AnalogObj LeavingWater { get; set; }

    public AnalogObj IndoorAirCoil { get; set; }

    public AnalogObj CondenserOverflow { get; set; }

    public AnalogObj CO2Counts { get; set; }

    public AnalogObj SetpointAdjust { get; set; }

    public AnalogObj RSSystemMode { get; set; }

    public AnalogObj RSFanSpeed { get; set; }

    public AnalogObj SpaceTemp { get; set; }

    public AnalogObj IndoorHumidity { get; set; }

    public AnalogObj OutdoorHumidity { get; set; }

    public AnalogObj LineVoltage { get; set; }

    /// <summary>
    /// Override outputs driven by the sliders. SetOverrideAtStart writes 0 to each one that has an
    /// address; ResetOverrides writes 32767.
    /// </summary>
    public AnalogObj AO1_Override { get; set;}

    public AnalogObj AO2_Override { get; set; }

    public AnalogObj AO3_Override { get; set; }

    public AnalogObj AO4_Override { get; set; }

    public AnalogObj PWM1_Override { get; set; }

    public AnalogObj PWM2_Override { get; set; }
    #endregion Data Objects

    /// <summary>
    /// Prism DelegateCommand instances behind ICommand. RaiseOverrideCanExecuteChanged casts back
    /// to DelegateCommand so that it can raise CanExecuteChanged.
    /// </summary>
    public ICommand BO1_Command { get; private set; }

    public ICommand BO2_Command { get; private set; }

    public ICommand BO3_Command { get; private set; }

    public ICommand BO4_Command { get; private set; }

    public ICommand BO5_Command { get; private set; }

    public ICommand BO6_Command { get; private set; }

    public ICommand BO7_Command { get; private set; }

    public ICommand BO8_Command { get; private set; }

    public ICommand BO9_Command { get; private set; }

    public ICommand BO10_Command { get; private set; }

    public ICommand BO11_Command { get; private set; }

    public ICommand BO12_Command { get; private set; }

    public ICommand BO13_Command { get; private set; }

    public ICommand BO14_Command { get; private set; }

    /// <summary>
    /// Typed DelegateCommand&lt;object&gt; instances; the view supplies the new slider value as the
    /// command parameter.
    /// </summary>
    public ICommand AO1_SliderChanged { get; private set; }

    public ICommand AO2_SliderChanged { get; private set; }

    public ICommand AO3_SliderChanged { get; private set; }

    public ICommand AO4_SliderChanged { get; private set; }

    public ICommand PWM1_SliderChanged { get; private set; }

    public ICommand PWM2_SliderChanged { get; private set; }

    /// <summary>
    /// Set by the constructor and by PortSelectedEvent. OnReadDone and Dispose use it to check the
    /// connection; OnConnected checks the port carried by its event instead.
    /// </summary>
    public string PortNumber { get; set; }

    /// <summary>
    /// Set once in the constructor, to a DW_StatusViewModel or a UV_StatusViewModel depending on
    /// the device name.
    /// </summary>
    public BaseViewModel Dashboard { get; }

    #endregion Public Properties

    #region Event Handler Methods

    /// <summary>
    /// The value becomes text through ToString() and is stored on AO1_Override before the write,
    /// and the write is given only the gid parsed from Address. Because the method is async void,
    /// the caller cannot observe a failure in the parse or the write.
    /// </summary>
    private async void OnAnalogOut1Changed(object value)
    {
      AO1_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO1_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Same as OnAnalogOut1Changed, for AO2_Override on the FBDAMPEROVRD point.
    /// </summary>
    private async void OnAnalogOut2Changed(object value)
    {
      AO2_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO2_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Same as OnAnalogOut1Changed, for AO3_Override on the COOLINGVALVEOVRD point.
    /// </summary>
    private async void OnAnalogOut3Changed(object value)
    {
      AO3_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO3_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Same as OnAnalogOut1Changed, for AO4_Override on the HEATINGVALVEOVRD point.
    /// </summary>
    private async void OnAnalogOut4Changed(object value)
    {
      AO4_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(AO4_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Same as OnAnalogOut1Changed, for PWM1_Override on the ECMSUPPLYFANOVRD point.
    /// </summary>
    private async void OnPwm1Changed(object value)
    {
     PWM1_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(PWM1_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Same as OnAnalogOut1Changed, for PWM2_Override on the ECMCONDENSERFANOVRD point.
    /// </summary>
    private async void OnPwm2Changed(object value)
    {
      PWM2_Override.PresentValue = value.ToString();
      await _usbSerialComms.WriteNumericValueAsync(new int[] { int.Parse(PWM2_Override.Address) }, GetType().Name, false);
    }

    /// <summary>
    /// Enabled only when the config is not 0, which is the same test LoadOverrideData uses to
    /// decide whether slot 0 gets a gid. A placeholder config has present value "0", so its button
    /// stays disabled.
    /// </summary>
    private bool CanExecuteBO1_Override() => int.Parse(BO1_Config.PresentValue) != 0;

    /// <summary>
    /// Toggles the override point for BO1 between 1 and 2. Example: a current value of 1 becomes 2,
    /// a value of 2 becomes 1, and the 0 that ResetOverrides leaves also becomes 1.
    /// </summary>
    private async void ExecuteBO1_Override()
    {
      // The current state comes from the data service, not from BO1_Override, so a click just
      // after another click still sees the value stored by UpdateValue even before any read has
      // reported back.
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[0].ToString())) == 1)
      {
        // The new value is stored in the data service before the write, and the write is given
        // only the gid.
        _deviceDataService.UpdateValue(_overrideGids[0].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[0] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[0].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[0] }, GetType().Name, false);
      }
    }

    /// <summary>
    /// Button enable rule for BO2, read from BO2_Config; see CanExecuteBO1_Override.
    /// </summary>
    private bool CanExecuteBO2_Override() => int.Parse(BO2_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle as ExecuteBO1_Override, on slot 1, which LoadOverrideData fills from BO2_CONFIG.
    /// </summary>
    private async void ExecuteBO2_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[1].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[1].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[1] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[1].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[1] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO3_Override() => int.Parse(BO3_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 2, which is filled from BO3_CONFIG.
    /// </summary>
    private async void ExecuteBO3_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[2].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[2].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[2] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[2].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[2] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO4_Override() => int.Parse(BO4_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 3, which is filled from BO4_CONFIG.
    /// </summary>
    private async void ExecuteBO4_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[3].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[3].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[3] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[3].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[3] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO5_Override() => int.Parse(BO5_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 4, which is filled from BO5_CONFIG.
    /// </summary>
    private async void ExecuteBO5_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[4].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[4].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[4] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[4].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[4] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO6_Override() => int.Parse(BO6_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 5, which is filled from BO6_CONFIG.
    /// </summary>
    private async void ExecuteBO6_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[5].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[5].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[5] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[5].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[5] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO7_Override() => int.Parse(BO7_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 6, which is filled from BO7_CONFIG.
    /// </summary>
    private async void ExecuteBO7_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[6].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[6].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[6] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[6].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[6] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO8_Override() => int.Parse(BO8_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 7, which is filled from BO8_CONFIG.
    /// </summary>
    private async void ExecuteBO8_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[7].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[7].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[7] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[7].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[7] }, GetType().Name, false);
      }
    }

  private bool CanExecuteBO9_Override() => int.Parse(BO9_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 8, which is filled from BO9_CONFIG.
    /// </summary>
    private async void ExecuteBO9_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[8].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[8].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[8] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[8].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[8] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO10_Override() => int.Parse(BO10_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 9, which is filled from BO10_CONFIG.
    /// </summary>
    private async void ExecuteBO10_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[9].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[9].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[9] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[9].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[9] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO11_Override() => int.Parse(BO11_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 10, which is filled from BO11_CONFIG.
    /// </summary>
    private async void ExecuteBO11_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[10].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[10].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[10] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[10].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[10] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO12_Override() => int.Parse(BO12_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 11, which is filled from BO12_CONFIG.
    /// </summary>
    private async void ExecuteBO12_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[11].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[11].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[11] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[11].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[11] }, GetType().Name, false);
      }
    }
    
    private bool CanExecuteBO13_Override() => int.Parse(BO13_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 12, which is filled from BO13_CONFIG.
    /// </summary>
    private async void ExecuteBO13_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[12].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[12].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[12] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[12].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[12] }, GetType().Name, false);
      }
    }

    private bool CanExecuteBO14_Override() => int.Parse(BO14_Config.PresentValue) != 0;

    /// <summary>
    /// Same toggle on slot 13, the last one, which is filled from BO14_CONFIG.
    /// </summary>
    private async void ExecuteBO14_Override()
    {
      if (int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[13].ToString())) == 1)
      {
        _deviceDataService.UpdateValue(_overrideGids[13].ToString(), "2", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[13] }, GetType().Name, false);
      }
      else
      {
        _deviceDataService.UpdateValue(_overrideGids[13].ToString(), "1", ObjectType.Multistate);
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _overrideGids[13] }, GetType().Name, false);
      }
    }

    /// <summary>
    /// Only records the new port for later connection checks; it starts no read and does not touch
    /// the timer.
    /// </summary>
    private void OnSelectedPortChanged(PortSelectedEventArgs obj)
    {
      PortNumber = obj.PortNumber;
    }

    /// <summary>
    /// On a verified device, the mode and config points are read again; on a first load the status
    /// read follows so that polling starts.
    /// </summary>
    private async void OnConnected(DeviceVerifiedEventArgs args)
    {
      // The check uses the port carried by the event, which can differ from PortNumber.
      if (_commsDataService.IsConnected(args.PortNumber))
      {
        // Captured before the first await because the ReadDone from that read sets _viewLoaded; a
        // test made after the await would skip the status read on a first load, and the poll would
        // never start.
        bool firstLoad = !_viewLoaded;
        // Repeated on every verification, so the mode and the configs are refreshed. The override
        // mapping and the start-up write happen only on the first loaded ReadDone, so they are not
        // rebuilt here.
        await _usbSerialComms.ReadNumericValueAsync(_gidPointsToReadOnce.ToArray(), false, GetType().Name);
        if (firstLoad)
        {
          await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
        }
      }
    }

    /// <summary>
    /// Subscribed so that Dispose has a matching Unsubscribe. A disconnect leaves the timer alone;
    /// the IsConnected check in OnReadDone is what keeps polling from being restarted.
    /// </summary>
    private void OnDisconnected()
    {
      // Do nothing here.
    }

    /// <summary>
    /// Order on a fresh screen: the first matching ReadDone, from the config read, finds
    /// _viewLoaded false, so it skips the timer and runs the one-time setup. The second, from the
    /// status read, starts the timer and refreshes the toggles, and every later one does the same.
    /// </summary>
    private void OnReadDone(ReadDoneEventArgs args)
    {
      // Reads made by the dashboard or by other screens are ignored here because their tag is a
      // different type name.
      if (args.ViewModel == GetType().Name)
      {
        // The timer restarts only while it is stopped, the port is connected, the screen is loaded
        // and the read did not follow a write. Each tick therefore leads to at most one read
        // before the next restart.
        if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && (!pollingTimer.IsEnabled) && (!args.AfterWrite) && _viewLoaded)
        {
           pollingTimer.Start();
        }

        // Before the first load every override slot is still 0, so the refresh would set nothing;
        // this block also runs before the one-time setup, so on the first ReadDone it is skipped.
        if (_viewLoaded)
        {
          UpdateOverrideStates();
        }
        
        if (!_viewLoaded)
        {
          _viewLoaded = true;
          // Has to come before LoadOverrideData, because SetOverrideAtStart sets NetApplMode's
          // present value to "4"; reading it afterwards would save "4" as the value to restore.
          _netApplicationMode = NetApplMode.PresentValue;
          // Blocks this handler until the start-up write finishes, because LoadOverrideData waits
          // on SetOverrideAtStart.
          LoadOverrideData();
          // The config values have only now been read, and DelegateCommand does not query
          // CanExecute again unless it is told to, so the buttons would otherwise keep the enabled
          // state they had at construction.
          RaiseOverrideCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// The null-conditional call skips any command that is not a plain DelegateCommand.
    /// </summary>
    private void RaiseOverrideCanExecuteChanged()
    {
      foreach (var command in new[] { BO1_Command, BO2_Command, BO3_Command, BO4_Command, BO5_Command, BO6_Command, BO7_Command, BO8_Command, BO9_Command, BO10_Command, BO11_Command, BO12_Command, BO13_Command, BO14_Command })
      {
        (command as DelegateCommand)?.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Builds the output-to-override map from the configs. Example: BO3_CONFIG with present value 4
    /// puts element 3 of _boConfigToOvrdGid into slot 2; a config of 0 puts 0 there. A config
    /// larger than that list's length makes the index throw, and nothing here catches it.
    /// </summary>
    private void LoadOverrideData()
    { 
      // A config that is missing from _activePoints leaves its slot untouched, which on first load
      // means the array's initial 0.
      if (_activePoints.ContainsKey("BO1_CONFIG"))
      {
        // The zero test reads the present value from the data service by address, and the index
        // below uses the value on BO1_Config.
        if (int.Parse(_deviceDataService.GetMultistatePV(BO1_Config.Address)) != 0)
        {
          _overrideGids[0] = _boConfigToOvrdGid[int.Parse(BO1_Config.PresentValue) - 1];
        }
        else
        {
          // 0 is the marker that SetOverrideAtStart, ResetOverrides and UpdateOverrideStates test
          // to skip this output.
          _overrideGids[0] = 0;
        }
      }

      // Same mapping for BO2 into slot 1; each block below moves one output and one slot on.
      if (_activePoints.ContainsKey("BO2_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO2_Config.Address)) != 0)
        {
          _overrideGids[1] = _boConfigToOvrdGid[int.Parse(BO2_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[1] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO3_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO3_Config.Address)) != 0)
        {
          _overrideGids[2] = _boConfigToOvrdGid[int.Parse(BO3_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[2] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO4_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO4_Config.Address)) != 0)
        {
          _overrideGids[3] = _boConfigToOvrdGid[int.Parse(BO4_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[3] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO5_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO5_Config.Address)) != 0)
        {
          _overrideGids[4] = _boConfigToOvrdGid[int.Parse(BO5_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[4] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO6_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO6_Config.Address)) != 0)
        {
          _overrideGids[5] = _boConfigToOvrdGid[int.Parse(BO6_Config.PresentValue) - 1];
        }
        else
        {
          _overrideGids[5] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO7_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO7_Config.Address)) != 0)
        {
          _overrideGids[6] = _boConfigToOvrdGid[int.Parse(BO7_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[6] = 0;
        }
      }
      
      if (_activePoints.ContainsKey("BO8_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO8_Config.Address)) != 0)
        {
          _overrideGids[7] = _boConfigToOvrdGid[int.Parse(BO8_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[7] = 0;
        }
      }

      if (_activePoints.ContainsKey("BO9_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO9_Config.Address)) != 0)
        {
          _overrideGids[8] = _boConfigToOvrdGid[int.Parse(BO9_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[8] = 0;
        }
      }

      if (_activePoints.ContainsKey("BO10_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO10_Config.Address)) != 0)
        {
          _overrideGids[9] = _boConfigToOvrdGid[int.Parse(BO10_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[9] = 0;
        }
      }

      if (_activePoints.ContainsKey("BO11_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO11_Config.Address)) != 0)
        {
          _overrideGids[10] = _boConfigToOvrdGid[int.Parse(BO11_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[10] = 0;
        }
      }

      if (_activePoints.ContainsKey("BO12_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO12_Config.Address)) != 0)
        {
          _overrideGids[11] = _boConfigToOvrdGid[int.Parse(BO12_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[11] = 0;
        }
      }

      if (_activePoints.ContainsKey("BO13_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO13_Config.Address)) != 0)
        {
          _overrideGids[12] = _boConfigToOvrdGid[int.Parse(BO13_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[12] = 0;
        }
      }

      // Last block: BO14 into slot 13.
      if (_activePoints.ContainsKey("BO14_CONFIG"))
      {
        if (int.Parse(_deviceDataService.GetMultistatePV(BO14_Config.Address)) != 0)
        {
          _overrideGids[13] = _boConfigToOvrdGid[int.Parse(BO14_Config.PresentValue) - 1];
        }
        else
        {
           _overrideGids[13] = 0;
        }
      }

      // The mapping has to be complete before this call, because SetOverrideAtStart writes 1 to
      // every slot that is not 0. Exceptions inside it are caught there, so Wait does not rethrow
      // them.
      SetOverrideAtStart().Wait();
    }

    /// <summary>
    /// For each name found in _activePoints, this takes the device data service's object for that
    /// gid and adds it to the base list for its type. Placeholders are never added to those lists.
    /// </summary>
    private void LoadData()
    {
      try
      {
        //Network Application Mode
        if (_activePoints.ContainsKey("NETWORKAPPLICATIONMODE"))
        {
          // _activePoints maps a point name to its gid, and the gid's text is the key the data
          // service uses.
          NetApplMode = _deviceDataService.GetMultistateObj(_activePoints["NETWORKAPPLICATIONMODE"].ToString());
          _multistateObjList.Add(NetApplMode);
        }
        else
        {
          // Placeholder for a unit without this point: present value "0", a single "---" state and
          // hidden, so bindings and the int.Parse calls on PresentValue have a value to work with.
          NetApplMode = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        //Factory Config
        if (_activePoints.ContainsKey("BO1_CONFIG"))
        {
          // The fourteen config blocks follow one pattern. A config that falls back to the
          // placeholder keeps its output's button disabled and its override slot at 0.
          BO1_Config = _deviceDataService.GetMultistateObj(_activePoints["BO1_CONFIG"].ToString());
          _multistateObjList.Add(BO1_Config);
        }
        else
        {
          BO1_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO2_CONFIG"))
        {
          BO2_Config = _deviceDataService.GetMultistateObj(_activePoints["BO2_CONFIG"].ToString());
          _multistateObjList.Add(BO2_Config);
        }
        else
        {
          BO2_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO3_CONFIG"))
        {
          BO3_Config = _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString());
          _multistateObjList.Add(BO3_Config);
        }
        else
        {
          BO3_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO4_CONFIG"))
        {
          BO4_Config = _deviceDataService.GetMultistateObj(_activePoints["BO4_CONFIG"].ToString());
          _multistateObjList.Add(BO4_Config);
        }
        else
        {
          BO4_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO5_CONFIG"))
        {
          BO5_Config = _deviceDataService.GetMultistateObj(_activePoints["BO5_CONFIG"].ToString());
          _multistateObjList.Add(BO5_Config);
        }
        else
        {
          BO5_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO6_CONFIG"))
        {
          BO6_Config = _deviceDataService.GetMultistateObj(_activePoints["BO6_CONFIG"].ToString());
          _multistateObjList.Add(BO6_Config);
        }
        else
        {
          BO6_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO7_CONFIG"))
        {
          BO7_Config = _deviceDataService.GetMultistateObj(_activePoints["BO7_CONFIG"].ToString());
          _multistateObjList.Add(BO7_Config);
        }
        else
        {
          BO7_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO8_CONFIG"))
        {
          BO8_Config = _deviceDataService.GetMultistateObj(_activePoints["BO8_CONFIG"].ToString());
          _multistateObjList.Add(BO8_Config);
        }
        else
        {
          BO8_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO9_CONFIG"))
        {
          BO9_Config = _deviceDataService.GetMultistateObj(_activePoints["BO9_CONFIG"].ToString());
          _multistateObjList.Add(BO9_Config);
        }
        else
        {
          BO9_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO10_CONFIG"))
        {
          BO10_Config = _deviceDataService.GetMultistateObj(_activePoints["BO10_CONFIG"].ToString());
          _multistateObjList.Add(BO10_Config);
        }
        else
        {
          BO10_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO11_CONFIG"))
        {
          BO11_Config = _deviceDataService.GetMultistateObj(_activePoints["BO11_CONFIG"].ToString());
          _multistateObjList.Add(BO11_Config);
        }
        else
        {
          BO11_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO12_CONFIG"))
        {
          BO12_Config = _deviceDataService.GetMultistateObj(_activePoints["BO12_CONFIG"].ToString());
          _multistateObjList.Add(BO12_Config);
        }
        else
        {
          BO12_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO13_CONFIG"))
        {
          BO13_Config = _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString());
          _multistateObjList.Add(BO13_Config);
        }
        else
        {
          BO13_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO14_CONFIG"))
        {
          BO14_Config = _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString());
          _multistateObjList.Add(BO14_Config);
        }
        else
        {
          BO14_Config = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        // Status Points

        if (_activePoints.ContainsKey("AIDAT"))
        {
          // Analog placeholders use present value "0" and empty units, and they are hidden.
          DischargeAir = _deviceDataService.GetAnalogObj(_activePoints["AIDAT"].ToString());
          _analogObjList.Add(DischargeAir);
        }
        else
        {
          DischargeAir = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("AIRAT"))
        {
          ReturnAir = _deviceDataService.GetAnalogObj(_activePoints["AIRAT"].ToString());
          _analogObjList.Add(ReturnAir);
        }
        else
        {
          ReturnAir = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("AIOAT"))
        {
          OutdoorAirTemp = _deviceDataService.GetAnalogObj(_activePoints["AIOAT"].ToString());
          _analogObjList.Add(OutdoorAirTemp);
        }
        else
        {
          OutdoorAirTemp = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("OCT"))
        {
          OutdoorAirCoil = _deviceDataService.GetAnalogObj(_activePoints["OCT"].ToString());
          _analogObjList.Add(OutdoorAirCoil);
        }
        else
        {
          OutdoorAirCoil = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("AILWT"))
        {
          LeavingWater = _deviceDataService.GetAnalogObj(_activePoints["AILWT"].ToString());
          _analogObjList.Add(LeavingWater);
        }
        else
        {
          LeavingWater = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("ICT"))
        {
          IndoorAirCoil = _deviceDataService.GetAnalogObj(_activePoints["ICT"].ToString());
          _analogObjList.Add(IndoorAirCoil);
        }
        else
        {
          IndoorAirCoil = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("CONDENSATEOVERFLOW"))
        {
          CondenserOverflow = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOW"].ToString());
          _analogObjList.Add(CondenserOverflow);
        }
        else
        {
          CondenserOverflow = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("CO2"))
        {
          CO2Counts = _deviceDataService.GetAnalogObj(_activePoints["CO2"].ToString());
          _analogObjList.Add(CO2Counts);
        }
        else
        {
          CO2Counts = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("SETPOINTADJUST"))
        {
          SetpointAdjust = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
          _analogObjList.Add(SetpointAdjust);
        }
        else
        {
          SetpointAdjust = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("REMOTESENSORMODECOUNTS"))
        {
          RSSystemMode = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORMODECOUNTS"].ToString());
          _analogObjList.Add(RSSystemMode);
        }
        else
        {
          RSSystemMode = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("REMOTESENSORFANSPDCOUNTS"))
        {
          RSFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORFANSPDCOUNTS"].ToString());
          _analogObjList.Add(RSFanSpeed);
        }
        else
        {
          RSFanSpeed = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("SPACETEMPTENANTOVRD"))
        {
          SpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMPTENANTOVRD"].ToString());
          _analogObjList.Add(SpaceTemp);
        }
        else
        {
          SpaceTemp = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("INDOORHUMIDITY"))
        {
          IndoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["INDOORHUMIDITY"].ToString());
          _analogObjList.Add(IndoorHumidity);
        }
        else
        {
          IndoorHumidity = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("OUTDOORHUMIDITY"))
        {
          OutdoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORHUMIDITY"].ToString());
          _analogObjList.Add(OutdoorHumidity);
        }
        else
        {
          OutdoorHumidity = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("LINEVOLTAGE"))
        {
          LineVoltage = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGE"].ToString());
          _analogObjList.Add(LineVoltage);
        }
        else
        {
          LineVoltage = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        // Binary output state objects; as with the configs, a missing point becomes a hidden
        // placeholder with a "---" state.
        if (_activePoints.ContainsKey("BO1"))
        {
          BinaryOutput1 = _deviceDataService.GetMultistateObj(_activePoints["BO1"].ToString());
          _multistateObjList.Add(BinaryOutput1);
        }
        else
        {
          BinaryOutput1 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO2"))
        {
          BinaryOutput2 = _deviceDataService.GetMultistateObj(_activePoints["BO2"].ToString());
          _multistateObjList.Add(BinaryOutput2);
        }
        else
        {
          BinaryOutput2 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO3"))
        {
          BinaryOutput3 = _deviceDataService.GetMultistateObj(_activePoints["BO3"].ToString());
          _multistateObjList.Add(BinaryOutput3);
        }
        else
        {
          BinaryOutput3 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO4"))
        {
          BinaryOutput4 = _deviceDataService.GetMultistateObj(_activePoints["BO4"].ToString());
          _multistateObjList.Add(BinaryOutput4);
        }
        else
        {
          BinaryOutput4 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO5"))
        {
          BinaryOutput5 = _deviceDataService.GetMultistateObj(_activePoints["BO5"].ToString());
          _multistateObjList.Add(BinaryOutput5);
        }
        else
        {
          BinaryOutput5 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO6"))
        {
          BinaryOutput6 = _deviceDataService.GetMultistateObj(_activePoints["BO6"].ToString());
          _multistateObjList.Add(BinaryOutput6);
        }
        else
        {
          BinaryOutput6 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO7"))
        {
          BinaryOutput7 = _deviceDataService.GetMultistateObj(_activePoints["BO7"].ToString());
          _multistateObjList.Add(BinaryOutput7);
        }
        else
        {
          BinaryOutput7 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO8"))
        {
          BinaryOutput8 = _deviceDataService.GetMultistateObj(_activePoints["BO8"].ToString());
          _multistateObjList.Add(BinaryOutput8);
        }
        else
        {
          BinaryOutput8 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO9"))
        {
          BinaryOutput9 = _deviceDataService.GetMultistateObj(_activePoints["BO9"].ToString());
          _multistateObjList.Add(BinaryOutput9);
        }
        else
        {
          BinaryOutput9 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO10"))
        {
          BinaryOutput10 = _deviceDataService.GetMultistateObj(_activePoints["BO10"].ToString());
          _multistateObjList.Add(BinaryOutput10);
        }
        else
        {
          BinaryOutput10 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO11"))
        {
          BinaryOutput11 = _deviceDataService.GetMultistateObj(_activePoints["BO11"].ToString());
          _multistateObjList.Add(BinaryOutput11);
        }
        else
        {
          BinaryOutput11 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO12"))
        {
          BinaryOutput12 = _deviceDataService.GetMultistateObj(_activePoints["BO12"].ToString());
          _multistateObjList.Add(BinaryOutput12);
        }
        else
        {
          BinaryOutput12 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO13"))
        {
          BinaryOutput13 = _deviceDataService.GetMultistateObj(_activePoints["BO13"].ToString());
          _multistateObjList.Add(BinaryOutput13);
        }
        else
        {
          BinaryOutput13 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("BO14"))
        {
          BinaryOutput14 = _deviceDataService.GetMultistateObj(_activePoints["BO14"].ToString());
          _multistateObjList.Add(BinaryOutput14);
        }
        else
        {
          BinaryOutput14 = new MultistateObj()
          {
            PresentValue = "0",
            States = new List<string> { "---" },
            Visibility = false
          };
        }

        // Override Points
        if (_activePoints.ContainsKey("OADAMPEROVRD"))
        {
          AO1_Override = _deviceDataService.GetAnalogObj(_activePoints["OADAMPEROVRD"].ToString());
          _analogObjList.Add(AO1_Override);
        }
        else
        {
          // A placeholder has no Address, so SetOverrideAtStart and ResetOverrides leave it out of
          // their batch.
          AO1_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        // Same pattern as AO1_Override above; the analog and fan override objects that do exist
        // join _analogObjList.
        if (_activePoints.ContainsKey("FBDAMPEROVRD"))
        {
          AO2_Override = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPEROVRD"].ToString());
          _analogObjList.Add(AO2_Override);
        }
        else
        {
          AO2_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("COOLINGVALVEOVRD"))
        {
          AO3_Override = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEOVRD"].ToString());
          _analogObjList.Add(AO3_Override);
        }
        else
        {
          AO3_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("HEATINGVALVEOVRD"))
        {
          AO4_Override = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEOVRD"].ToString());
          _analogObjList.Add(AO4_Override);
        }
        else
        {
          AO4_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("ECMSUPPLYFANOVRD"))
        {
          PWM1_Override = _deviceDataService.GetAnalogObj(_activePoints["ECMSUPPLYFANOVRD"].ToString());
          _analogObjList.Add(PWM1_Override);
        }
        else
        {
          PWM1_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }

        if (_activePoints.ContainsKey("ECMCONDENSERFANOVRD"))
        {
          PWM2_Override = _deviceDataService.GetAnalogObj(_activePoints["ECMCONDENSERFANOVRD"].ToString());
          _analogObjList.Add(PWM2_Override);
        }
        else
        {
          PWM2_Override = new AnalogObj()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
      }
      catch (System.Exception ex)
      {
        // If one lookup throws, the message is shown and every property after that point stays
        // null, so later code that uses those properties can fail.
        ShowDataPointExceptionMessage(this.GetType().Name, ex);
      }
    }


    /// <summary>
    /// Builds one batch for the start-up write: the network mode set to "4", state 1 for each
    /// mapped override, and 0 for each analog or fan override that has an address. The values are
    /// stored first and the single write then gets the list of gids.
    /// </summary>
    private async Task SetOverrideAtStart()
    {
     List<int> writeGids = new List<int>();

     try
     {
      // The mode is the first entry in the batch. If parsing its address throws, the catch shows
      // an alert and nothing in the batch is written.
      NetApplMode.PresentValue = "4";
      writeGids.Add(int.Parse(NetApplMode.Address));

      // The bound 14 matches the size of _overrideGids and the number of binary outputs.
      for(int i = 0; i < 14; i++)
      {
        if(_overrideGids[i] != 0)
        {
          // The value is stored in the data service so that the write, which takes only gids, has
          // 1 to send, and the next UpdateOverrideStates sees 1.
          _deviceDataService.UpdateValue(_overrideGids[i].ToString(), "1", ObjectType.Multistate);
          writeGids.Add(_overrideGids[i]);
        }
      }

     // Each analog and fan override output the unit has starts at 0 when the screen opens.
     AO1_Override.PresentValue = "0";
     // The address test skips placeholders, which this class never gives an Address, so a unit
     // without a slider point adds nothing to the batch.
     if (AO1_Override.Address != null)
       writeGids.Add(int.Parse(AO1_Override.Address));
     AO2_Override.PresentValue = "0";
     if (AO2_Override.Address != null)
       writeGids.Add(int.Parse(AO2_Override.Address));
     AO3_Override.PresentValue = "0";
     if (AO3_Override.Address != null)
       writeGids.Add(int.Parse(AO3_Override.Address));
     AO4_Override.PresentValue = "0";
     if (AO4_Override.Address != null)
       writeGids.Add(int.Parse(AO4_Override.Address));
     PWM1_Override.PresentValue = "0";
     if (PWM1_Override.Address != null)
       writeGids.Add(int.Parse(PWM1_Override.Address));
     PWM2_Override.PresentValue = "0";
     if (PWM2_Override.Address != null)
       writeGids.Add(int.Parse(PWM2_Override.Address));
    
      // One write for the whole batch, tagged with this screen's name like the reads.
      await _usbSerialComms.WriteNumericValueAsync(writeGids.ToArray(), GetType().Name, false);
     }
     catch (System.Exception ex)
     {
      // Failures show an alert rather than propagating, which keeps the Wait in LoadOverrideData
      // from throwing.
      _messageDialogService.ShowAlertDialog(ex.Message, GetType().Name + " - SetOverrideAtStart Method", MessageIcon.Error);
     }
    } 

    /// <summary>
    /// Mirror of SetOverrideAtStart, run from Dispose: the saved mode if there is one, state 0 for
    /// each mapped override, and 32767 for each analog or fan override that has an address, all in
    /// one write.
    /// </summary>
    private async Task ResetOverrides()
    {
     List<int> writeGids = new List<int>();

     try
     {
      // This restores the mode captured on the first ReadDone. If that read never happened,
      // _netApplicationMode is still null and the mode is not written.
      if (_netApplicationMode != null)
      {
        NetApplMode.PresentValue = _netApplicationMode;
        writeGids.Add(int.Parse(NetApplMode.Address));
      }

      for(int i = 0; i < 14; i++)
      {
        if(_overrideGids[i] != 0)
        {
          // 0 here, against 1 at start-up and 1 or 2 from the buttons.
          _deviceDataService.UpdateValue(_overrideGids[i].ToString(), "0", ObjectType.Multistate);
          writeGids.Add(_overrideGids[i]);
        }
      }

     // Each analog and fan override gets the value 32767 here, whereas SetOverrideAtStart wrote 0.
     AO1_Override.PresentValue = "32767";
     if (AO1_Override.Address != null)
       writeGids.Add(int.Parse(AO1_Override.Address));
     AO2_Override.PresentValue = "32767";
     if (AO2_Override.Address != null)
       writeGids.Add(int.Parse(AO2_Override.Address));
     AO3_Override.PresentValue = "32767";
     if (AO3_Override.Address != null)
       writeGids.Add(int.Parse(AO3_Override.Address));
     AO4_Override.PresentValue = "32767";
     if (AO4_Override.Address != null)
       writeGids.Add(int.Parse(AO4_Override.Address));
     PWM1_Override.PresentValue = "32767";
     if (PWM1_Override.Address != null)
       writeGids.Add(int.Parse(PWM1_Override.Address));
     PWM2_Override.PresentValue = "32767";
     if (PWM2_Override.Address != null)
       writeGids.Add(int.Parse(PWM2_Override.Address));

      // Called from Dispose through Task.Run, so nothing waits for this write to complete.
      await _usbSerialComms.WriteNumericValueAsync(writeGids.ToArray(), GetType().Name, false);
     }
     catch (System.Exception ex)
     {
      // The alert comes from a thread-pool thread, since Dispose starts this method through
      // Task.Run.
      _messageDialogService.ShowAlertDialog(ex.Message, GetType().Name + " - ResetOverride Method", MessageIcon.Error);
     }
    }

    /// <summary>
    /// Copies each mapped override's present value from the data service into the bound properties;
    /// unmapped outputs keep their last value. Runs on every ReadDone once the screen is loaded, so
    /// a toggle shows up on the next read.
    /// </summary>
    private void UpdateOverrideStates()
    {

      if (_overrideGids[0] != 0)
        BO1_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[0].ToString()));
      if (_overrideGids[1] != 0)
        BO2_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[1].ToString()));
      if (_overrideGids[2] != 0)
        BO3_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[2].ToString()));
      if (_overrideGids[3] != 0)
        BO4_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[3].ToString()));
      if (_overrideGids[4] != 0)
        BO5_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[4].ToString()));
      if (_overrideGids[5] != 0)
        BO6_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[5].ToString()));
      if (_overrideGids[6] != 0)
        BO7_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[6].ToString()));
      if (_overrideGids[7] != 0)
        BO8_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[7].ToString()));
      if (_overrideGids[8] != 0)
        BO9_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[8].ToString()));
      if (_overrideGids[9] != 0)
        BO10_Override =int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[9].ToString()));
      if (_overrideGids[10] != 0)
        BO11_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[10].ToString()));
      if (_overrideGids[11] != 0)
        BO12_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[11].ToString()));
      if (_overrideGids[12] != 0)
        BO13_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[12].ToString()));
      if (_overrideGids[13] != 0)
        BO14_Override = int.Parse(_deviceDataService.GetMultistatePV(_overrideGids[13].ToString()));
    }

    /// <summary>
    /// A polling tick: the timer is stopped first, so that no further tick fires while this read is
    /// pending; the ReadDone for this read restarts it. Polling thus waits for each read to finish
    /// and then at least one interval before the next.
    /// </summary>
    private async void OnTimerTick(object sender, System.EventArgs e)
    {
      if (sender != null)
      {
        pollingTimer.Stop();
        // If the read never raises a matching ReadDone, the timer stays stopped until another read
        // of this screen reports back.
        await _usbSerialComms.ReadNumericValueAsync(_statusGids.ToArray(), false, GetType().Name);
      }
    }
    #endregion Event Handler Methods

    #region Public Methods
     /// <summary>
     /// If the keypad unit command is currently "Off", this writes back the state in
     /// Utilities.SavedState, or "Auto" when no state is saved. Any other current value is left
     /// unchanged.
     /// </summary>
     private async Task ResetSysCommand()
     {
       // The state indexes come from the point's States list, so they follow the device's own
       // state names. Example: with States ["Off", "Auto", ...], offPV is 0 and autoPV is 1. A
       // name that is not in the list gives -1 from IndexOf.
       int offPV = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Off");
       int autoPV = _deviceDataService.GetMultistateObj(GidData.GetGid("KEYPADUNITCMD").ToString()).States.IndexOf("Auto");

      if (_activePoints.ContainsKey("KEYPADUNITCMD"))
      {
        // The current value is compared with the index of "Off" in States.
        if (int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString())) == offPV)
        {
          int setState;
          // -1 marks that no state was saved, so the fallback is the index of "Auto".
          if(Utilities.SavedState != -1)
          {
            setState = Utilities.SavedState;
          }
          else
          {
            setState = autoPV;
          }
          // The value is stored before the write, which sends only the gid.
          _deviceDataService.UpdateValue(_activePoints["KEYPADUNITCMD"].ToString(), setState.ToString(), ObjectType.Multistate);
          await _usbSerialComms.WriteNumericValueAsync(new int[] {_activePoints["KEYPADUNITCMD"]}, GetType().Name, false);
        }
      }
    }
    /// <summary>
    /// Order: mark unloaded and unsubscribe first, so that ReadDone events arriving during shutdown
    /// are not handled here, then stop polling, then queue the restore writes, and last tell
    /// subscribers that manual override mode has ended.
    /// </summary>
    public void Dispose()
    {
        // Cleared first so that the poll cannot restart even if a matching ReadDone is delivered
        // before the unsubscribe.
        _viewLoaded = false;
        _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
        _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
        _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
        _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);

        // Stopping the timer ends any further ticks; a read already in progress is not cancelled.
        if (pollingTimer != null)
        {
          pollingTimer.Stop();
        }

        // The restore writes are made only while the port is connected. On a disconnected port the
        // overrides and the keypad command are left as the screen set them.
        if (_commsDataService.IsConnected(PortNumber))
        {
          // Both tasks are started without awaiting, so Dispose never blocks on them. The 500 ms
          // sleep blocks the calling thread to give them a head start before the manual override
          // end is published, but it does not ensure that either write has finished.
          Task.Run(() => ResetOverrides());
          Task.Run(() => ResetSysCommand());
          System.Threading.Thread.Sleep(500);
        }
        // Published whether or not the port was connected, pairing with the true published in the
        // constructor.
        _eventAggregator.GetEvent<ManualOverrideEvent>().Publish(new ManualOverrideEventArgs { IsInManualOverrideMode = false });

    }
    #endregion Public Methods
  }
}
#pragma warning restore CS1591

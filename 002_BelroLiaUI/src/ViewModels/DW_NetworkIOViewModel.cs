/*
 * Backs the Network I/O screen by resolving a fixed list of network point names to device point
 * ids, exposing the matching analog and multistate objects for binding, and reading or writing
 * them over a USB serial link. The constructor loads the objects, subscribes to connection, port
 * and read-completion events, and starts a read when the device is connected and in the
 * application state. Change tracking is armed only when a ReadDone event tagged with this type's
 * name arrives. Save writes every resolved point, each Clear command writes one point set to
 * 32767, and Dispose detaches events and offers to save edits.
 */
using BelroLia.Model.DataObjects;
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
  public class DW_NetworkIOViewModel : BaseViewModel
  {
    #region Private fields

    /// <summary>
    /// Serial link used for every read and write; each call passes GetType().Name so the matching
    /// ReadDone event can be recognised in OnReadDone.
    /// </summary>
    private UsbSerialComms _usbSerialComms;
    /// <summary>
    /// Point ids returned by CreatePointList from _dataPoints; the same whole set is sent on the
    /// initial read, refresh, save and the save offered in Dispose.
    /// </summary>
    private readonly List<int> _gidPointsToWrite;
    /// <summary>
    /// False until the first ReadDone for this view arrives, and reset on disconnect and dispose;
    /// while false the HasChanges setter ignores new values.
    /// </summary>
    private bool _viewLoaded;

    #endregion Private fields

    #region Public Constructors

    /// <summary>
    /// Field initializers run before this body, so _dataPoints is already filled when
    /// CreatePointList reads it. Order matters here: points must be resolved before LoadData looks
    /// them up in _activePoints, and the ReadDone subscription must exist before the background
    /// read is started so its completion is not missed.
    /// </summary>
    public DW_NetworkIOViewModel(IDeviceDataService deviceDataService,
      ISerialCommsDataService serialCommsDataService,
      IMessageDialogService messageDialogService,
      IEventAggregator eventAggregator,
      UsbSerialComms serialPort,
      string portNumber)
      : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
    {
      // Publishes a request to switch the tools view to Home; see ExecuteBackToHome.
      BackToHome = new DelegateCommand(ExecuteBackToHome);
      _usbSerialComms = serialPort;
      PortNumber = portNumber;
      // Records this view model's type name as the current screen in a shared static.
      Utilities.CurrentScreen = GetType().Name;

      //Get Points
      _gidPointsToWrite = CreatePointList(_dataPoints, ref _activePoints);
      // Each subscription here is removed again in Dispose.
      _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected); // Device Verified Event
      _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged); // Port Selected Event
      _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone); // Read Done Event
      _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);

      // Buttons
      SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
      RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

      // Clear Button Commands
      ClearNtwkSp = new DelegateCommand(OnClearNetworkSpExecute, OnClearNetworkSpCanExecute);
      ClearFanSpdCmd = new DelegateCommand(OnClearFanSpdCmdExecute, OnClearFanSpdCmdCanExecute);
      ClearDATReset = new DelegateCommand(OnClearDATResetExecute, OnClearDATResetCanExecute);
      ClearSpaceTemp = new DelegateCommand(OnClearSpaceTempExecute, OnClearSpaceTempCanExecute);
      ClearOAT = new DelegateCommand(OnClearOATExecute, OnClearOATCanExecute);
      ClearOutdoorRH = new DelegateCommand(OnClearOutdoorRHExecute, OnClearOutdoorRHCanExecute);
      ClearSpaceRH = new DelegateCommand(OnClearSpaceRHExecute, OnClearSpaceRHCanExecute);
      ClearSpaceCO2 = new DelegateCommand(OnClearSpaceCO2Execute, OnClearSpaceCO2CanExecute);
      ClearEWT = new DelegateCommand(OnClearEWTExecute, OnClearEWTCanExecute);
      ClearBSP = new DelegateCommand(OnClearBSPExecute, OnClearBSPCanExecute);
      ClearDSP = new DelegateCommand(OnClearDSPExecute, OnClearDSPCanExecute);
      ClearElevation = new DelegateCommand(OnClearElevationExecute, OnClearElevationCanExecute);

      //Load
      LoadData();
      // Called after LoadData, so the point objects already exist when this check runs.
      InitialLoadCheck("Network I/O");

      // Status dashboard built from the same services and port; it is disposed together with this
      // view model.
      Dashboard = new(deviceDataService, serialCommsDataService,
        messageDialogService, eventAggregator, serialPort, portNumber);
      // The first read starts only when a port is selected, that port is connected and the device
      // reports the application state; otherwise the read waits for the DeviceVerified event
      // handled by OnConnected.
      if (PortNumber != null && _commsDataService.IsConnected(PortNumber) &&
        _deviceDataService.GetDeviceState() == DeviceState.Application)
      {
        // Not awaited, so the constructor returns at once; completion is signalled through the
        // ReadDone event, which turns on change tracking.
        Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
      }
    }

    #endregion Public Constructors

    #region Public Properties

    /// <summary>
    /// Each analog and multistate property is either the device object for its point or, when the
    /// point is not active, a hidden placeholder made in LoadData, so after a full load it is not
    /// null.
    /// </summary>
    public AnalogObj NetworkSp { get; set; }

    public AnalogObj FanSpeedCmd { get; set; }

    public AnalogObj DATReset { get; set; }

    public AnalogObj SpaceTemp { get; set; }

    public AnalogObj OutdoorAirTemp { get; set; }

    public AnalogObj OutdoorRH { get; set; }

    public AnalogObj SpaceRH { get; set; }

    public AnalogObj SpaceCO2 { get; set; }

    public AnalogObj EWT { get; set; }

    public AnalogObj BSP { get; set; }

    public AnalogObj DSP { get; set; }

    public AnalogObj Elevation { get; set; }

    public MultistateObj ApplicationMode { get; set; }

    public MultistateObj OccSensor { get; set; }

    public MultistateObj OccManualCmd { get; set; }

    public MultistateObj ResetFilter { get; set; }

    public MultistateObj HeatCool { get; set; }

    public MultistateObj CompressorEnable { get; set; }

    public MultistateObj OccSchedule { get; set; }

    public MultistateObj TimerReset { get; set; }

    /// <summary>
    /// Setter stores a new value only after the first read has finished (_viewLoaded true), so
    /// edits made while loading do not count. Save's CanExecute is re-raised on every set, even
    /// when the value is unchanged or ignored.
    /// </summary>
    public override bool HasChanges
    {
      get => _hasChanges;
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

    /// <summary>
    /// Null until a port is chosen; set from the constructor argument and from PortSelectedEvent.
    /// </summary>
    public string PortNumber { get; set; }

    #endregion Public Properties

    #region Status Display

    public DW_StatusViewModel Dashboard { get; }

    #endregion Status Display

    #region Commands

    public ICommand BackToHome { get; private set; }

    public ICommand SaveCommand { get; private set; }

    public ICommand RefreshCommand { get; private set; }

    public ICommand ClearNtwkSp { get; private set; }

    public ICommand ClearFanSpdCmd { get; private set; }

    public ICommand ClearDATReset { get; private set; }

    public ICommand ClearSpaceTemp { get; private set; }

    public ICommand ClearOAT { get; private set; }

    public ICommand ClearOutdoorRH { get; private set; }

    public ICommand ClearSpaceRH { get; private set; }

    public ICommand ClearSpaceCO2 { get; private set; }

    public ICommand ClearEWT { get; private set; }

    public ICommand ClearBSP { get; private set; }

    public ICommand ClearDSP { get; private set; }

    public ICommand ClearElevation { get; private set; }
    #endregion Commands

    #region Data Lists

    /// <summary>
    /// Point names handed to CreatePointList. A name that yields no entry in _activePoints gives a
    /// hidden placeholder property and is skipped by its Clear command.
    /// </summary>
    private readonly List<string> _dataPoints = new()
    {
      "NETWORKSETPOINT",
      "NETWORKDATRESET",
      "NETWORKSUPPLYFANCAPACITY",
      "NETWORKSPACETEMP",
      "NETWORKOAT",
      "NETWORKOAH",
      "NETWORKSPACERH",
      "NETWORKSPACECO2",
      "NETWORKEWT",
      "NETWORKAPPLICATIONMODE",
      "NETWORKOCCSENSOR",
      "NETWORKMODECMD",
      "NETWORKOCCMANUALCMD",
      "NETWORKRESETDIRTYFILTERALM",
      "NETWORKCOMPENABLE",
      "NETWORKOCCSCHEDULE",
      "NETWORKBSP",
      "NETWORKDSP",
      "NETWORKELEVATION",
      "NETWORKTIMERRESET"
    };

    #endregion Data Lists

    #region Clear Buttons

    #region Misc Setup
    /// <summary>
    /// Every Clear command is enabled only while the current port is connected; state is
    /// re-evaluated only when OnConnected or OnDisconnected raise CanExecuteChanged.
    /// </summary>
    private bool OnClearDATResetCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Does nothing when the point is not active. Analog value-change subscriptions are removed
    /// before the value is assigned, so the assignment happens with tracking off; they are restored
    /// by OnReadDone when a ReadDone for this view arrives with AfterWrite set. Only this one point
    /// id is written.
    /// </summary>
    private async void OnClearDATResetExecute()
    {
      if (_activePoints.ContainsKey("NETWORKDATRESET"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        // Set as "32767.0"; the Space CO2, Elevation and Fan Speed Command clears use "32767"
        // without a decimal.
        DATReset.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKDATRESET"] },
          GetType().Name);
      }
    }

    private bool OnClearEWTCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearEWTExecute()
    {
      if (_activePoints.ContainsKey("NETWORKEWT"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        EWT.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKEWT"] },
          GetType().Name);
      }
    }

    private bool OnClearSpaceCO2CanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearSpaceCO2Execute()
    {
      if (_activePoints.ContainsKey("NETWORKSPACECO2"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        // Written without ".0", unlike most other Clear handlers.
        SpaceCO2.PresentValue = "32767";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKSPACECO2"] },
          GetType().Name);
      }
    }

    private bool OnClearSpaceRHCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearSpaceRHExecute()
    {
      if (_activePoints.ContainsKey("NETWORKSPACERH"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        SpaceRH.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKSPACERH"] },
          GetType().Name);
      }
    }

    private bool OnClearOutdoorRHCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearOutdoorRHExecute()
    {
      if (_activePoints.ContainsKey("NETWORKOAH"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        OutdoorRH.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKOAH"] },
          GetType().Name);
      }
    }

    private bool OnClearOATCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearOATExecute()
    {
      if (_activePoints.ContainsKey("NETWORKOAT"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        OutdoorAirTemp.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKOAT"] },
          GetType().Name);
      }
    }

    private bool OnClearSpaceTempCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearSpaceTempExecute()
    {
      if (_activePoints.ContainsKey("NETWORKSPACETEMP"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        SpaceTemp.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKSPACETEMP"] },
          GetType().Name);
      }
    }

    private bool OnClearBSPCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearBSPExecute()
    {
      if (_activePoints.ContainsKey("NETWORKBSP"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        BSP.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKBSP"] },
          GetType().Name);
      }
    }

    private bool OnClearDSPCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearDSPExecute()
    {
      if (_activePoints.ContainsKey("NETWORKDSP"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        DSP.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKDSP"] },
          GetType().Name);
      }
    }

    private bool OnClearElevationCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearElevationExecute()
    {
      if (_activePoints.ContainsKey("NETWORKELEVATION"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        // Written without ".0", like the Space CO2 and Fan Speed Command clears.
        Elevation.PresentValue = "32767";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKELEVATION"] },
          GetType().Name);
      }
    }
    #endregion Misc Setup

    #region HVAC Parameters
    private bool OnClearFanSpdCmdCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearFanSpdCmdExecute()
    {
      // Same pattern as the other Clear handlers, keyed on the supply fan capacity point, which
      // backs FanSpeedCmd.
      if (_activePoints.ContainsKey("NETWORKSUPPLYFANCAPACITY"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        FanSpeedCmd.PresentValue = "32767";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKSUPPLYFANCAPACITY"] },
          GetType().Name);
      }
    }

    #endregion HVAC Parameters

    #region Setpoints

    private bool OnClearNetworkSpCanExecute()
    {
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    private async void OnClearNetworkSpExecute()
    {
      if (_activePoints.ContainsKey("NETWORKSETPOINT"))
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        NetworkSp.PresentValue = "32767.0";
        await _usbSerialComms.WriteNumericValueAsync(new int[] { _activePoints["NETWORKSETPOINT"] },
          GetType().Name);
      }
    }

    #endregion Setpoints

    #endregion Clear Buttons

    #region Refresh ICommands

    /// <summary>
    /// PortNumber is checked for null before it is passed to IsConnected.
    /// </summary>
    private bool OnRefreshCanExecute()
    {
      if (PortNumber == null)
      {
        return false;
      }
      if (!_commsDataService.IsConnected(PortNumber))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Only a Yes answer proceeds; No and Cancel both leave values untouched. The read is awaited,
    /// so the success alert appears only after ReadNumericValueAsync finishes. The second argument
    /// is true here, while the constructor and OnConnected pass false.
    /// </summary>
    private async void OnRefreshExecute()
    {
      if (MessageBox.Show("Do you want to refresh the Network I/O? This action cannot be undone.", "Refresh",
     MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
        _messageDialogService.ShowAlertDialog("Network I/O has been successfully refreshed!", "Success", MessageIcon.Information);
      }
    }

    #endregion Refresh ICommands

    #region Save ICommands

    /// <summary>
    /// HasErrors is recomputed from scratch on every query. Only real analog points are in
    /// _analogObjList, so hidden placeholders and multistate points never block saving. Example:
    /// with no errors, HasChanges true and the port connected the result is true; a null PortNumber
    /// or any thrown exception gives false, the exception also being shown in a dialog.
    /// </summary>
    private bool OnSaveCanExecute()
    {
      HasErrors = false;
      try
      {
        foreach (AnalogObj a in _analogObjList)
        {
          if (a.HasError)
          {
            HasErrors = true;
            // One error is enough, so the scan stops at the first.
            break;
          }
        }
        if (PortNumber != null)
        {
          return !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }
      }
      catch (Exception ex)
      {
        _messageDialogService.ShowAlertDialog($"{ex}", "DW_NetworkIO OnSaveCanExecute Error",
            MessageIcon.Error);
      }
      return false;
    }

    /// <summary>
    /// Analog tracking is turned off before writing the whole point set, so values changed by the
    /// write do not mark edits; OnReadDone re-subscribes the analog objects and clears HasChanges
    /// once a ReadDone with AfterWrite arrives.
    /// </summary>
    private async void OnSaveExecute()
    {
      if (MessageBox.Show($"Changes have been made. Do you want to save the changes?", "Save Changes",
        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        UnsubscribeValueChanged(_analogObjList, null, null);
        await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name);
        ShowChangesSaved();
      }
    }
    #endregion Save ICommands

    #region Event Handlers

    /// <summary>
    /// Only Save and Refresh are re-evaluated on a port change; the Clear commands are re-evaluated
    /// on connect and disconnect.
    /// </summary>
    private void OnSelectedPortChanged(PortSelectedEventArgs obj)
    {
      PortNumber = obj.PortNumber;
      ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
      ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Reads only if the verified port is connected; the checked port comes from the event
    /// arguments, not from PortNumber. CanExecuteChanged is raised for all commands either way,
    /// since a Prism DelegateCommand is re-queried only when raised.
    /// </summary>
    private async void OnConnected(DeviceVerifiedEventArgs args)
    {
      if (_commsDataService.IsConnected(args.PortNumber))
      {
        await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
      }

      ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
      ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearNtwkSp).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearDATReset).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearFanSpdCmd).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceTemp).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearOAT).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearOutdoorRH).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceRH).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceCO2).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearEWT).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearBSP).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearDSP).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearElevation).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// HasChanges must be cleared before _viewLoaded becomes false, because the setter ignores
    /// values while the view is not loaded; swapping the two lines would leave HasChanges
    /// unchanged. Resetting _viewLoaded makes the next ReadDone run the first-load path again.
    /// </summary>
    private void OnDisconnected()
    {
      HasChanges = false;
      _viewLoaded = false;
      // Only analog subscriptions are removed here; multistate ones are removed in Dispose.
      UnsubscribeValueChanged(_analogObjList, null, null);

      ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
      ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearNtwkSp).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearDATReset).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearFanSpdCmd).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceTemp).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearOAT).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearOutdoorRH).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceRH).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearSpaceCO2).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearEWT).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearBSP).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearDSP).RaiseCanExecuteChanged();
      ((DelegateCommand)ClearElevation).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Ignores ReadDone events tagged with any other view model name. Trace: on the first read
    /// _viewLoaded is false, so the second branch sets it true, subscribes analog and multistate
    /// lists, then clears HasChanges, which now takes effect because the flag was set first. After
    /// a save or Clear write, _viewLoaded is already true and AfterWrite is set, so only the analog
    /// list is re-subscribed.
    /// </summary>
    private void OnReadDone(ReadDoneEventArgs args)
    {
      if (args.ViewModel == GetType().Name)
      {
        // Runs before the first-load check, so a first ReadDone with AfterWrite set takes only the
        // first-load path.
        if (_viewLoaded && args.AfterWrite)
        {
          SubscribeValueChanged(_analogObjList, null, null);
          HasChanges = false;
        }
        if (!_viewLoaded)
        {
          _viewLoaded = true;
          SubscribeValueChanged(_analogObjList, _multistateObjList, null);
          HasChanges = false;
        }
      }
    }

    #endregion Event Handlers

    #region Private Methods

    /// <summary>
    /// For each point name, an active point is fetched from the device data service by its id as a
    /// string and added to the analog or multistate list used for tracking and error checks; an
    /// inactive one gets a hidden placeholder that stays out of those lists. All lookups share one
    /// try block, so an exception stops the sequence there, is reported, and properties not yet
    /// reached keep their default null.
    /// </summary>
    private void LoadData()
    {
      try
      {
        if (_activePoints.ContainsKey("NETWORKSETPOINT"))
        {
          NetworkSp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSETPOINT"].ToString());
          _analogObjList.Add(NetworkSp);
        }
        else
        {
          // Placeholder keeps bindings non-null; Visibility false hides the control for a point
          // the device does not expose.
          NetworkSp = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKDATRESET"))
        {
          DATReset = _deviceDataService.GetAnalogObj(_activePoints["NETWORKDATRESET"].ToString());
          _analogObjList.Add(DATReset);
        }
        else
        {
          DATReset = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKSUPPLYFANCAPACITY"))
        {
          FanSpeedCmd = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSUPPLYFANCAPACITY"].ToString());
          _analogObjList.Add(FanSpeedCmd);
        }
        else
        {
          FanSpeedCmd = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKSPACETEMP"))
        {
          SpaceTemp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPACETEMP"].ToString());
          _analogObjList.Add(SpaceTemp);
        }
        else
        {
          SpaceTemp = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKOAT"))
        {
          OutdoorAirTemp = _deviceDataService.GetAnalogObj(_activePoints["NETWORKOAT"].ToString());
          _analogObjList.Add(OutdoorAirTemp);
        }
        else
        {
          OutdoorAirTemp = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKOAH"))
        {
          OutdoorRH = _deviceDataService.GetAnalogObj(_activePoints["NETWORKOAH"].ToString());
          _analogObjList.Add(OutdoorRH);
        }
        else
        {
          OutdoorRH = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKSPACERH"))
        {
          SpaceRH = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPACERH"].ToString());
          _analogObjList.Add(SpaceRH);
        }
        else
        {
          SpaceRH = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKSPACECO2"))
        {
          SpaceCO2 = _deviceDataService.GetAnalogObj(_activePoints["NETWORKSPACECO2"].ToString());
          _analogObjList.Add(SpaceCO2);
        }
        else
        {
          SpaceCO2 = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKEWT"))
        {
          EWT = _deviceDataService.GetAnalogObj(_activePoints["NETWORKEWT"].ToString());
          _analogObjList.Add(EWT);
        }
        else
        {
          EWT = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKBSP"))
        {
          BSP = _deviceDataService.GetAnalogObj(_activePoints["NETWORKBSP"].ToString());
          _analogObjList.Add(BSP);
        }
        else
        {
          BSP = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKDSP"))
        {
          DSP = _deviceDataService.GetAnalogObj(_activePoints["NETWORKDSP"].ToString());
          _analogObjList.Add(DSP);
        }
        else
        {
          DSP = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKELEVATION"))
        {
          Elevation = _deviceDataService.GetAnalogObj(_activePoints["NETWORKELEVATION"].ToString());
          _analogObjList.Add(Elevation);
        }
        else
        {
          Elevation = new()
          {
            PresentValue = "0",
            EnglishUnits = "",
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKAPPLICATIONMODE"))
        {
          ApplicationMode = _deviceDataService.GetMultistateObj(_activePoints["NETWORKAPPLICATIONMODE"].ToString());
          _multistateObjList.Add(ApplicationMode);
        }
        else
        {
          // Multistate placeholders carry a single "---" state so a bound selector has an entry to
          // show.
          ApplicationMode = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKOCCSENSOR"))
        {
          OccSensor = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOCCSENSOR"].ToString());
          _multistateObjList.Add(OccSensor);
        }
        else
        {
          OccSensor = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKOCCMANUALCMD"))
        {
          OccManualCmd = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOCCMANUALCMD"].ToString());
          _multistateObjList.Add(OccManualCmd);
        }
        else
        {
          OccManualCmd = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        // The NETWORKMODECMD point backs the HeatCool property.
        if (_activePoints.ContainsKey("NETWORKMODECMD"))
        {
          HeatCool = _deviceDataService.GetMultistateObj(_activePoints["NETWORKMODECMD"].ToString());
          _multistateObjList.Add(HeatCool);
        }
        else
        {
          HeatCool = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKRESETDIRTYFILTERALM"))
        {
          ResetFilter = _deviceDataService.GetMultistateObj(_activePoints["NETWORKRESETDIRTYFILTERALM"].ToString());
          _multistateObjList.Add(ResetFilter);
        }
        else
        {
          ResetFilter = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKCOMPENABLE"))
        {
          CompressorEnable = _deviceDataService.GetMultistateObj(_activePoints["NETWORKCOMPENABLE"].ToString());
          _multistateObjList.Add(CompressorEnable);
        }
        else
        {
          CompressorEnable = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKOCCSCHEDULE"))
        {
          OccSchedule = _deviceDataService.GetMultistateObj(_activePoints["NETWORKOCCSCHEDULE"].ToString());
          _multistateObjList.Add(OccSchedule);
        }
        else
        {
          OccSchedule = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
        if (_activePoints.ContainsKey("NETWORKTIMERRESET"))
        {
          TimerReset = _deviceDataService.GetMultistateObj(_activePoints["NETWORKTIMERRESET"].ToString());
          _multistateObjList.Add(TimerReset);
        }
        else
        {
          TimerReset = new()
          {
            PresentValue = "0",
            States = new() { "---" },
            Visibility = false
          };
        }
      }
      catch (Exception ex)
      {
        ShowDataPointExceptionMessage(GetType().Name, ex);
      }
    }
    #region Routing Commands

    /// <summary>
    /// Switching happens through the event aggregator; this view model does not navigate itself.
    /// </summary>
    private void ExecuteBackToHome()
    {
      _eventAggregator.GetEvent<ChangeToolsView>().Publish(
        new ChangeToolsViewArgs { ViewModelName = ToolMenu.Home.ToString() });
    }
    #endregion Routing Commands

    /// <summary>
    /// Event subscriptions are removed first so no handler runs on this instance during or after
    /// teardown. If edits are pending and the user answers Yes, the full write is started with
    /// Task.Run and not awaited, so Dispose continues and returns while the write may still be
    /// running. HasChanges is cleared before _viewLoaded, matching the setter's rule, and both
    /// analog and multistate subscriptions are then removed.
    /// </summary>
    public void Dispose()
    {
      _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected); // Device Verified Event
      _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged); // Port Selected Event
      _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone); // Read Done Event
      _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
      if (HasChanges)
      {
        MessageDialogResult result = _messageDialogService.ShowYesNoDialog(
          $"Changes have been made.  Do you wish to save the changes?{Environment.NewLine}",
          "Save Changes", MessageIcon.Question);

        if (result == MessageDialogResult.Yes)
        {
          // Passes a third argument of true, which the other write calls in this class do not
          // pass.
          Task.Run(() => _usbSerialComms.WriteNumericValueAsync(
          _gidPointsToWrite.ToArray(), GetType().Name, true));
        }
      }
      HasChanges = false;
      _viewLoaded = false;
      UnsubscribeValueChanged(_analogObjList, _multistateObjList, null);
      // Dashboard is disposed last, after this view model's own state is reset.
      Dashboard.Dispose();
    }
    #endregion Private Methods
  }
}

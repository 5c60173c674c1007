/*
 * Backs the network settings screen: it loads a device's network points into bindable analog,
 * multistate and string objects, reads their values over USB serial, polls a Modbus client or
 * server group once a second, and writes edits back. The constructor builds the GID lists and
 * objects, starts an initial read when connected, and builds a status dashboard. Read completion
 * arrives as ReadDone events, and OnReadDone counts them down in the static _readCount to decide
 * when loading has finished. After that it turns on change tracking and starts the polling timer.
 * OnSaveExecute and Dispose send edits back, and the disconnect and dispose handlers stop polling
 * and tracking.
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
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Forms;
using static BelroLia.UI.UtilityFunctions.Utilities;

namespace BelroLia.UI.ViewModels
{
	/// <summary>
	/// Also disposable, because it holds event-aggregator subscriptions, a running DispatcherTimer
	/// and a child dashboard that Dispose releases.
	/// </summary>
	public class NetworkViewModel : BaseViewModel, IDisposable
	{
		private UsbSerialComms _usbSerialComms;
		/// <summary>
		/// GIDs of the numeric points: the same array is read in ReadValues and written on save, so
		/// numeric points are both loaded from and saved to the device.
		/// </summary>
		private readonly List<int> _numbersToWrite;
		/// <summary>
		/// GIDs of the editable string points. They are read on load and also written on save, one
		/// SetGIDAsync call each.
		/// </summary>
		private readonly List<int> _stringsToWrite;
		/// <summary>
		/// GIDs of string points that are only ever read, never written back.
		/// </summary>
		private readonly List<int> _stringsToRead;
		/// <summary>
		/// GIDs polled each timer tick while the client/server configuration is "1".
		/// </summary>
		private readonly List<int> _clientPointsToRead;
		/// <summary>
		/// GIDs polled each timer tick while the client/server configuration is "2".
		/// </summary>
		private readonly List<int> _serverPointsToRead;
		/// <summary>
		/// Stays false until the first complete read has been processed in OnReadDone. While false,
		/// the HasChanges setter ignores changes and polling is not started from the steady-state
		/// branch.
		/// </summary>
		private bool _viewLoaded;
		/// <summary>
		/// Counts ReadDone events still expected from the string reads. It is static, so every
		/// instance of this view model shares the one counter.
		/// </summary>
		private static int _readCount;
		/// <summary>
		/// GID of the SAVEPARAMETERS point, passed along with each numeric write.
		/// </summary>
		private int _saveParams;
		private bool _lonExpander = false;
		/// <summary>
		/// Created in the constructor but only started from OnReadDone, and stopped on each tick,
		/// on disconnect and on dispose.
		/// </summary>
		private DispatcherTimer pollingTimer;
		private bool _isExpanded1;
		private bool _isExpanded2;
		private bool _isExpanded3;
		private bool _isExpanded4;
		/// <summary>
		/// Point names resolved into _numbersToWrite, in this order.
		/// </summary>
		private List<string> _numericPoints = new List<string>() { "DEVICEINSTANCE", "NODEADDRESS", "MSTPBAUDRATE", "MSTPMAXMASTER",
			"MSTPMAXINFOFRAMES", "BACNETUNITS", "SENDHEARTBEAT", "RECEIVEHEARTBEAT", "MINIMUMTIMEOUT",
			"CLIENTSERVERCONFIG", "MODBUSDISCOVER", "MODBUSADDRESS", "MODBUSROOMSENSORAVAILABILITY", "BMSTYPE" };
		/// <summary>
		/// Point names resolved into _clientPointsToRead.
		/// </summary>
		private List<string> _clientPollingPoints = new List<string>() { "MODBUSCLIENTTABLEVERSION", "MODBUSNUMBEROFSERVERS" };
		/// <summary>
		/// Point names resolved into _serverPointsToRead.
		/// </summary>
		private List<string> _serverPollingPoints = new List<string>() { "CLIENTFANSPEED", "CLIENTOCCUPANCY", "CLIENTCONTROLTEMP",
			"CLIENTCOOLINGSETPOINT", "CLIENTEMERGENCYOVERRIDE", "CLIENTENERGYHOLDOFF", "CLIENTEFFECTIVESPACECO2", "CLIENTSYSTEMSTATECOMMAND",
			"CLIENTDATHEATINGSETPOINT", "CLIENTDATCOOLINGSETPOINT", "CLIENTHEATINGSETPOINT", "MODBUSTABLEVERSION" };
		/// <summary>
		/// Point names resolved into _stringsToWrite.
		/// </summary>
		private List<string> _stringWritePoints = new List<string>() { "DEVICELOCATION", "DEVICENAME" };
		/// <summary>
		/// Point names resolved into _stringsToRead.
		/// </summary>
		private List<string> _stringReadPoints = new List<string>() { "LONSPID", "NEURONID", "MODBUSBITSTRING" };

		public ICommand SaveCommand { get; private set; }
		public ICommand RefreshCommand { get; private set; }

		/// <summary>
		/// Save's enabled state depends on this, so every set re-evaluates SaveCommand, even one
		/// that leaves the value alone.
		/// </summary>
		public override bool HasChanges
		{
			get { return _hasChanges; }
			set
			{
				// Before the first load completes, assignments are dropped, so values arriving
				// during the initial read do not count as edits.
				if (_hasChanges != value && _viewLoaded)
				{
					_hasChanges = value;
					OnPropertyChanged(nameof(HasChanges));
				}

				((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Not read anywhere in this class.
		/// </summary>
		public bool SaveToEEPROM { get; set; }

		public string PortNumber { get; set; }

		/// <summary>
		/// Shows the LON section. Raises change notification on every set, even when the value is
		/// unchanged.
		/// </summary>
		public bool LonExpander
		{
			get { return _lonExpander; }
			set { _lonExpander = value; OnPropertyChanged(nameof(LonExpander)); }
		}

		/// <summary>
		/// Status panel hosted by this view. Its concrete type depends on the device, and Dispose
		/// disposes it.
		/// </summary>
		public BaseViewModel Dashboard { get; }

		public AnalogObj DeviceInstance { get; set; }
		public AnalogObj NodeAddress { get; set; }
		public AnalogObj MaxMasters { get; set; }
		public AnalogObj MaxFrames { get; set; }
		public AnalogObj SendHeartbeat { get; set; }
		public AnalogObj ReceiveHeartbeat { get; set; }
		public AnalogObj MinTimeout { get; set; }
		public StringObj Location { get; set; }
		public StringObj BnDeviceName { get; set; }
		public StringObj LonSPID { get; set; }
		public StringObj NeuronID { get; set; }
		public MultistateObj BaudRate { get; set; }
		public MultistateObj MeasurementType { get; set; }
		public MultistateObj BMSType { get; set; }
		public MultistateObj ServerClientConfiguration { get; set; }
		public MultistateObj ModbusDiscovery { get; set; }
		public AnalogObj ModbusAddress { get; set; }
		public MultistateObj ModbusRoomSensorAvailability { get; set; }
		public AnalogObj ModbusClientTableVersion { get; set; }
		public AnalogObj NumberOfModbusServers { get; set; }
		public StringObj ModbusBitField { get; set; }
		public AnalogObj ModbusTableVersion { get; set; }
		public AnalogObj ClientFanSpeed { get; set; }
		public MultistateObj ClientOccupancy { get; set; }
		public AnalogObj ClientControlTemp { get; set; }
		public AnalogObj ClientCoolingSetpoint { get; set; }
		public AnalogObj ClientEffectiveSpaceCO2 { get; set; }
		public MultistateObj ClientSystemStateCommand { get; set; }
		public AnalogObj ClientHeatingSetpoint { get; set; }
		public AnalogObj ClientDATHeatingSetpoint { get; set; }
		public AnalogObj ClientDATCoolingSetpoint { get; set; }
		public MultistateObj ClientEnergyHoldOff { get; set; }
		public MultistateObj ClientEmergencyOverride { get; set; }
		public MultistateObj ModbusNetworkAvailable { get; set; }

		/// <summary>
		/// Each expander setter persists its new state under the "NetworkView" key, and only when
		/// the value actually changes.
		/// </summary>
		public bool isExpander1
		{
			get { return _isExpanded1; }
			set
			{
				if (_isExpanded1 != value)
				{
					_isExpanded1 = value;
					App.ExpanderStateService.SetState("NetworkView", "Expander1", value);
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
					App.ExpanderStateService.SetState("NetworkView", "Expander2", value);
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
					App.ExpanderStateService.SetState("NetworkView", "Expander3", value);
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
					App.ExpanderStateService.SetState("NetworkView", "Expander4", value);
					OnPropertyChanged(nameof(isExpander4));
				}
			}
		}

		/// <summary>
		/// Evaluated on each get from the current user. Any level other than 0 shows the buttons.
		/// </summary>
		public System.Windows.Visibility ButtonsVisibility
		{
			get
			{
				return _deviceDataService.GetCurrentUser().UserLevel != 0
					? System.Windows.Visibility.Visible
					: System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Inverse of ButtonsVisibility: labels show only for user level 0.
		/// </summary>
		public System.Windows.Visibility LabelsVisibility
		{
			get
			{
				return _deviceDataService.GetCurrentUser().UserLevel != 0
					? System.Windows.Visibility.Collapsed
					: System.Windows.Visibility.Visible;
			}
		}

		public NetworkViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService, IEventAggregator eventAggregator,
			UsbSerialComms serialPort, string portNumber) : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
		{
			_usbSerialComms = serialPort;
			PortNumber = portNumber;
			// Records this view model's type name as the current screen. The same name tags every
			// serial request and is matched against in OnReadDone.
			Utilities.CurrentScreen = GetType().Name;

			// Get the saved expander state from the ExpanderStateService
			string viewKey = "NetworkView";

			// Fields are set directly rather than through the properties, so restoring state
			// neither writes back to the service nor raises notifications.
			_isExpanded1 = App.ExpanderStateService.GetState(viewKey, "Expander1");
			_isExpanded2 = App.ExpanderStateService.GetState(viewKey, "Expander2");
			_isExpanded3 = App.ExpanderStateService.GetState(viewKey, "Expander3");
			_isExpanded4 = App.ExpanderStateService.GetState(viewKey, "Expander4");


			// Each subscription here has a matching Unsubscribe in Dispose.
			_eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
			_eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
			_eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
			_eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
			_eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

			// _activePoints is passed by ref to every call, and LoadData looks up keys in it
			// afterwards. These five calls must therefore run before LoadData.
			_numbersToWrite = CreatePointList(_numericPoints, ref _activePoints);
			_stringsToWrite = CreatePointList(_stringWritePoints, ref _activePoints);
			_stringsToRead = CreatePointList(_stringReadPoints, ref _activePoints);
			_clientPointsToRead = CreatePointList(_clientPollingPoints, ref _activePoints);
			_serverPointsToRead = CreatePointList(_serverPollingPoints, ref _activePoints);

			SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);
			RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

			// Must run before SetObjectReadWriteVisibility and SetClientServerVisibility, because
			// those use the lists and objects it fills.
			LoadData();
			SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
			// True when the device is a Unit_Vent or has a NEURONID point, and the user is at
			// level 1 or above.
			LonExpander = ((_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent || _activePoints.ContainsKey("NEURONID")) && CurrentUser.UserLevel >= 1)
				? true
				: false;

			// Looked up once here and reused for every save.
			_saveParams = GidData.GetGid("SAVEPARAMETERS");

			if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
			{
				// The dashboard gets the same services, serial link and port as this view model.
				Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
			}
			else
			{
				Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
			}

			// Initialize the timer
			pollingTimer = new DispatcherTimer
			{
				Interval = TimeSpan.FromMilliseconds(1000)
			};
			// The handler is attached now, but the timer stays stopped until OnReadDone starts it.
			pollingTimer.Tick += OnTimerTick;

			// Starts an initial read only with a selected, connected port and the device in its
			// Application state. Otherwise the read waits for a DeviceVerified event.
			if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
			{
				_readCount = 0;
				// Fire-and-forget on the thread pool, so the constructor returns before the read
				// finishes. Completion is seen only through ReadDone events.
				Task.Run(() => ReadValues(false));
			}

			SetClientServerVisibility();
		}

		/// <summary>
		/// Only touches the client polling group's objects.
		/// </summary>
		private void SetClientPointsVisibility(bool isVisible)
		{
			ModbusClientTableVersion.Visibility = isVisible;
			NumberOfModbusServers.Visibility = isVisible;
			ModbusBitField.Visibility = isVisible;
		}

		/// <summary>
		/// Only touches the server polling group's objects.
		/// </summary>
		private void SetServerPointsVisibility(bool isVisible)
		{
			ModbusTableVersion.Visibility = isVisible;
			ClientFanSpeed.Visibility = isVisible;
			ClientOccupancy.Visibility = isVisible;
			ClientControlTemp.Visibility = isVisible;
			ClientCoolingSetpoint.Visibility = isVisible;
			ClientEffectiveSpaceCO2.Visibility = isVisible;
			ClientSystemStateCommand.Visibility = isVisible;
			ClientHeatingSetpoint.Visibility = isVisible;
			ClientDATHeatingSetpoint.Visibility = isVisible;
			ClientDATCoolingSetpoint.Visibility = isVisible;
			ClientEnergyHoldOff.Visibility = isVisible;
			ClientEmergencyOverride.Visibility = isVisible;
		}

		/// <summary>
		/// Maps the configuration's present value to group visibility. "0" hides both groups, "1"
		/// shows the client group, and any other value, such as "2", shows the server group.
		/// </summary>
		private void SetClientServerVisibility()
		{
			if (ServerClientConfiguration.PresentValue == "0")
			{
				SetClientPointsVisibility(false);
				SetServerPointsVisibility(false);
			}
			else if (ServerClientConfiguration.PresentValue == "1")
			{
				SetClientPointsVisibility(true);
				SetServerPointsVisibility(false);
			}
			else
			{
				SetClientPointsVisibility(false);
				SetServerPointsVisibility(true);
			}
		}

		/// <summary>
		/// For each point, if it is in _activePoints, the data service object is fetched by the
		/// point's value as a string. Otherwise a hidden placeholder is made, with "0" for numeric
		/// and multistate objects or "---" for strings.
		/// </summary>
		private void LoadData()
		{
			try
			{
				// ModbusNetworkAvailable is created only for DOAS_WSHP devices and stays null for
				// all others.
				if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
				{
					ModbusNetworkAvailable = new MultistateObj
					{
						PresentValue = "0",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("DEVICEINSTANCE"))
				{
					DeviceInstance = _deviceDataService.GetAnalogObj(_activePoints["DEVICEINSTANCE"].ToString());
					// Only objects added to these typed lists get user-level visibility, change
					// tracking and the error check in OnSaveCanExecute.
					_analogObjList.Add(DeviceInstance);
				}
				else
				{
					DeviceInstance = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("NODEADDRESS"))
				{
					NodeAddress = _deviceDataService.GetAnalogObj(_activePoints["NODEADDRESS"].ToString());
					_analogObjList.Add(NodeAddress);
				}
				else
				{
					NodeAddress = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MSTPMAXMASTER"))
				{
					MaxMasters = _deviceDataService.GetAnalogObj(_activePoints["MSTPMAXMASTER"].ToString());
					_analogObjList.Add(MaxMasters);
				}
				else
				{
					MaxMasters = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MSTPMAXINFOFRAMES"))
				{
					MaxFrames = _deviceDataService.GetAnalogObj(_activePoints["MSTPMAXINFOFRAMES"].ToString());
					_analogObjList.Add(MaxFrames);
				}
				else
				{
					MaxFrames = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MSTPBAUDRATE"))
				{
					BaudRate = _deviceDataService.GetMultistateObj(_activePoints["MSTPBAUDRATE"].ToString());
					_multistateObjList.Add(BaudRate);
				}
				else
				{
					BaudRate = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("BACNETUNITS"))
				{
					MeasurementType = _deviceDataService.GetMultistateObj(_activePoints["BACNETUNITS"].ToString());
					_multistateObjList.Add(MeasurementType);
				}
				else
				{
					MeasurementType = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("BMSTYPE"))
				{
					BMSType = _deviceDataService.GetMultistateObj(_activePoints["BMSTYPE"].ToString());
					_multistateObjList.Add(BMSType);
				}
				else
				{
					BMSType = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("SENDHEARTBEAT"))
				{
					SendHeartbeat = _deviceDataService.GetAnalogObj(_activePoints["SENDHEARTBEAT"].ToString());
					_analogObjList.Add(SendHeartbeat);
				}
				else
				{
					SendHeartbeat = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("RECEIVEHEARTBEAT"))
				{
					ReceiveHeartbeat = _deviceDataService.GetAnalogObj(_activePoints["RECEIVEHEARTBEAT"].ToString());
					_analogObjList.Add(ReceiveHeartbeat);
				}
				else
				{
					ReceiveHeartbeat = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MINIMUMTIMEOUT"))
				{
					MinTimeout = _deviceDataService.GetAnalogObj(_activePoints["MINIMUMTIMEOUT"].ToString());
					_analogObjList.Add(MinTimeout);
				}
				else
				{
					MinTimeout = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("DEVICELOCATION"))
				{
					Location = _deviceDataService.GetStringObj(_activePoints["DEVICELOCATION"].ToString());
					_stringObjList.Add(Location);
				}
				else
				{
					Location = new StringObj
					{
						PresentValue = "---",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("DEVICENAME"))
				{
					BnDeviceName = _deviceDataService.GetStringObj(_activePoints["DEVICENAME"].ToString());
					_stringObjList.Add(BnDeviceName);
				}
				else
				{
					BnDeviceName = new StringObj
					{
						PresentValue = "---",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("LONSPID"))
				{
					// LonSPID is not added to any list, so it stays out of change tracking and
					// user-level visibility. The same holds for NeuronID and for every point in
					// the client and server polling groups.
					LonSPID = _deviceDataService.GetStringObj(_activePoints["LONSPID"].ToString());
				}
				else
				{
					LonSPID = new StringObj
					{
						PresentValue = "---",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("NEURONID"))
				{
					NeuronID = _deviceDataService.GetStringObj(_activePoints["NEURONID"].ToString());
				}
				else
				{
					NeuronID = new StringObj
					{
						PresentValue = "---",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTSERVERCONFIG"))
				{
					// SetClientServerVisibility and OnTimerTick branch on this object's present
					// value.
					ServerClientConfiguration = _deviceDataService.GetMultistateObj(_activePoints["CLIENTSERVERCONFIG"].ToString());
					_multistateObjList.Add(ServerClientConfiguration);
				}
				else
				{
					ServerClientConfiguration = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSDISCOVER"))
				{
					ModbusDiscovery = _deviceDataService.GetMultistateObj(_activePoints["MODBUSDISCOVER"].ToString());
					_multistateObjList.Add(ModbusDiscovery);
				}
				else
				{
					ModbusDiscovery = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSADDRESS"))
				{
					ModbusAddress = _deviceDataService.GetAnalogObj(_activePoints["MODBUSADDRESS"].ToString());
					_analogObjList.Add(ModbusAddress);
				}
				else
				{
					ModbusAddress = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSROOMSENSORAVAILABILITY"))
				{
					ModbusRoomSensorAvailability = _deviceDataService.GetMultistateObj(_activePoints["MODBUSROOMSENSORAVAILABILITY"].ToString());
					_multistateObjList.Add(ModbusRoomSensorAvailability);
				}
				else
				{
					ModbusRoomSensorAvailability = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSNUMBEROFSERVERS"))
				{
					NumberOfModbusServers = _deviceDataService.GetAnalogObj(_activePoints["MODBUSNUMBEROFSERVERS"].ToString());
				}
				else
				{
					NumberOfModbusServers = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSBITSTRING"))
				{
					ModbusBitField = _deviceDataService.GetStringObj(_activePoints["MODBUSBITSTRING"].ToString());
				}
				else
				{
					ModbusBitField = new StringObj
					{
						PresentValue = "---",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSTABLEVERSION"))
				{
					ModbusTableVersion = _deviceDataService.GetAnalogObj(_activePoints["MODBUSTABLEVERSION"].ToString());
				}
				else
				{
					ModbusTableVersion = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTFANSPEED"))
				{
					ClientFanSpeed = _deviceDataService.GetAnalogObj(_activePoints["CLIENTFANSPEED"].ToString());
				}
				else
				{
					ClientFanSpeed = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTOCCUPANCY"))
				{
					ClientOccupancy = _deviceDataService.GetMultistateObj(_activePoints["CLIENTOCCUPANCY"].ToString());
				}
				else
				{
					ClientOccupancy = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTCONTROLTEMP"))
				{
					ClientControlTemp = _deviceDataService.GetAnalogObj(_activePoints["CLIENTCONTROLTEMP"].ToString());
				}
				else
				{
					ClientControlTemp = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTCOOLINGSETPOINT"))
				{
					ClientCoolingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["CLIENTCOOLINGSETPOINT"].ToString());
				}
				else
				{
					ClientCoolingSetpoint = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTEMERGENCYOVERRIDE"))
				{
					ClientEmergencyOverride = _deviceDataService.GetMultistateObj(_activePoints["CLIENTEMERGENCYOVERRIDE"].ToString());
				}
				else
				{
					ClientEmergencyOverride = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTENERGYHOLDOFF"))
				{
					ClientEnergyHoldOff = _deviceDataService.GetMultistateObj(_activePoints["CLIENTENERGYHOLDOFF"].ToString());
				}
				else
				{
					ClientEnergyHoldOff = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTEFFECTIVESPACECO2"))
				{
					ClientEffectiveSpaceCO2 = _deviceDataService.GetAnalogObj(_activePoints["CLIENTEFFECTIVESPACECO2"].ToString());
				}
				else
				{
					ClientEffectiveSpaceCO2 = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTSYSTEMSTATECOMMAND"))
				{
					ClientSystemStateCommand = _deviceDataService.GetMultistateObj(_activePoints["CLIENTSYSTEMSTATECOMMAND"].ToString());
				}
				else
				{
					ClientSystemStateCommand = new MultistateObj
					{
						PresentValue = "0",
						States = new List<string> { "---" },
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTDATHEATINGSETPOINT"))
				{
					ClientDATHeatingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["CLIENTDATHEATINGSETPOINT"].ToString());
				}
				else
				{
					ClientDATHeatingSetpoint = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTDATCOOLINGSETPOINT"))
				{
					ClientDATCoolingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["CLIENTDATCOOLINGSETPOINT"].ToString());
				}
				else
				{
					ClientDATCoolingSetpoint = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("MODBUSCLIENTTABLEVERSION"))
				{
					ModbusClientTableVersion = _deviceDataService.GetAnalogObj(_activePoints["MODBUSCLIENTTABLEVERSION"].ToString());
				}
				else
				{
					ModbusClientTableVersion = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}

				if (_activePoints.ContainsKey("CLIENTHEATINGSETPOINT"))
				{
					ClientHeatingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["CLIENTHEATINGSETPOINT"].ToString());
				}
				else
				{
					ClientHeatingSetpoint = new AnalogObj
					{
						PresentValue = "0",
						EnglishUnits = "",
						Visibility = false
					};
				}
			}
			catch (Exception ex)
			{
				// Any exception ends the remaining assignments; the later properties keep whatever
				// they held.
				ShowDataPointExceptionMessage(GetType().Name, ex);
			}

			return;
		}

		/// <summary>
		/// Refresh only needs a selected, connected port.
		/// </summary>
		private bool OnRefreshCanExecute()
		{
			return PortNumber != null && _commsDataService.IsConnected(PortNumber);
		}

		private async void OnRefreshExecute()
		{
			// Only Yes proceeds; No and Cancel leave everything as is.
			var result = System.Windows.Forms.MessageBox.Show("Do you want to refresh the Network? This action cannot be undone.", "Refresh", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

			if (result == DialogResult.Yes)
			{
				// Passes refresh = true through to the numeric read. The success dialog appears
				// only after this await returns.
				await ReadValues(true);
				_messageDialogService.ShowAlertDialog("Network has been successfully refreshed!", "Success", MessageIcon.Information);
				return;
			}
		}

		/// <summary>
		/// Also sets HasErrors as a side effect. Only analog objects are checked, and the scan
		/// stops at the first one with an error.
		/// </summary>
		private bool OnSaveCanExecute()
		{
			HasErrors = false;

			foreach (AnalogObj obj in _analogObjList)
			{
				if (obj.HasError)
				{
					HasErrors = true;
					break;
				}
			}

			// Save needs a port, no errors, at least one tracked change and a live connection.
			return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
		}

		private async void OnSaveExecute()
		{
			var result = System.Windows.Forms.MessageBox.Show("Changes have been made. Do you want to save the changes?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

			if (result == DialogResult.Yes)
			{
				// Applies the edited client/server configuration to the polling groups before the
				// write goes out.
				SetClientServerVisibility();
				// Change tracking is off during the write. OnReadDone turns it back on when a
				// ReadDone with AfterWrite arrives.
				UnsubscribeValueChanged(_analogObjList, _multistateObjList, _stringObjList);
				// String points are written one at a time and in list order, each awaited before
				// the next.
				foreach (var gid in _stringsToWrite)
				{
					await _usbSerialComms.SetGIDAsync(gid, ObjectType.String, GetType().Name);
				}

				// All numeric points go in one call, with the save flag true and the
				// SAVEPARAMETERS GID.
				await _usbSerialComms.WriteNumericValueAsync(_numbersToWrite.ToArray(), GetType().Name, true, _saveParams);
				ShowChangesSaved();
			}
		}

		/// <summary>
		/// Both commands depend on PortNumber, so both are re-evaluated here.
		/// </summary>
		private void OnSelectedPortChanged(PortSelectedEventArgs obj)
		{
			PortNumber = obj.PortNumber;
			((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
			((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Reads only if the verified port is connected. The commands are re-evaluated either way.
		/// </summary>
		private async void OnConnected(DeviceVerifiedEventArgs args)
		{
			if(_commsDataService.IsConnected(args.PortNumber))
			{
				await ReadValues(false);
			}

			((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
			((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
			return;
		}

		/// <summary>
		/// HasChanges is cleared before _viewLoaded goes false, because the setter ignores
		/// assignments once the view is unloaded. After a reconnect, the next completed read takes
		/// the first-load path in OnReadDone again.
		/// </summary>
		private void OnDisconnected()
		{
			HasChanges = false;
			_viewLoaded = false;

			if (pollingTimer != null)
			{
				pollingTimer.Stop();
			}

			UnsubscribeValueChanged(_analogObjList, _multistateObjList, _stringObjList);
			((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
			((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Only events tagged with this view model's type name are handled. Each event that arrives
		/// while _readCount is above zero only decrements it. For example, with all five string
		/// points active, ReadValues sets the count to 5, so the sixth event runs the completion
		/// branch.
		/// </summary>
		private void OnReadDone(ReadDoneEventArgs args)
		{
			if (args.ViewModel == GetType().Name)
			{
				// Completion of a save: change tracking comes back on and the saved values are no
				// longer counted as edits.
				if (_viewLoaded && args.AfterWrite)
				{
					SubscribeValueChanged(_analogObjList, _multistateObjList, _stringObjList);
					HasChanges = false;
				}

				if (_readCount <= 0)
				{
					// Steady state: restarts polling after a normal read, but not after a write.
					if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled && !args.AfterWrite && _viewLoaded)
					{
						pollingTimer.Start();
					}

					if (!_viewLoaded) 
					{
						// Must be set before HasChanges is cleared below, because the setter does
						// nothing while _viewLoaded is false.
						_viewLoaded = true;
						SubscribeValueChanged(_analogObjList, _multistateObjList, _stringObjList);
						HasChanges = false;

						if (pollingTimer != null && !pollingTimer.IsEnabled)
						{
							pollingTimer.Start();
						}
					}
				}
				else
				{
					_readCount--;
				}
			}

			return;
		}

		/// <summary>
		/// Reapplies user-level visibility for the listed objects and recomputes LonExpander from
		/// the device name and the user level.
		/// </summary>
		protected override void OnSignOut()
		{
			base.OnSignOut();
			SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
			LonExpander = (_deviceDataService.GetDeviceName() == DeviceName.Unit_Vent && CurrentUser.UserLevel >= 1) ? true : false;
		}

		/// <summary>
		/// The timer stops before any read, and OnReadDone restarts it once a read completes. That
		/// way a slow serial exchange does not start a second poll on top of the first.
		/// </summary>
		private async void OnTimerTick(object sender, EventArgs e)
		{
			if (sender != null)
			{
				pollingTimer.Stop(); // Stop while updating data

				// Configuration "1" polls the client group plus the bit string, if present. "2"
				// polls the server group. Any other value polls nothing, and the timer stays
				// stopped.
				if(ServerClientConfiguration.PresentValue == "1")
				{
					await _usbSerialComms.ReadNumericValueAsync(_clientPointsToRead.ToArray(), false, GetType().Name);

					if(_activePoints.ContainsKey("MODBUSBITSTRING"))
					{
						await _usbSerialComms.GetGIDAsync(_activePoints["MODBUSBITSTRING"],0, GetType().Name);
					}
				}
				else if(ServerClientConfiguration.PresentValue == "2")
				{
					await _usbSerialComms.ReadNumericValueAsync(_serverPointsToRead.ToArray(), false, GetType().Name);
				}
			}
		}

		/// <summary>
		/// Reads the editable strings, then the read-only strings, then all numeric points in a
		/// single call. Each request is awaited before the next one is sent.
		/// </summary>
		private async Task ReadValues(bool refresh)
		{
			// Set before any request goes out, so that every ReadDone from these string reads is
			// counted down.
			_readCount = _stringsToWrite.Count + _stringsToRead.Count;

			if (_stringsToWrite.Count > 0)
			{
				foreach (var gid in _stringsToWrite)
				{
					await _usbSerialComms.GetGIDAsync(gid,0, GetType().Name);
				}
			}

			if(_stringsToRead.Count > 0)
			{
				foreach (var gid in _stringsToRead)
				{
					await _usbSerialComms.GetGIDAsync(gid, 0, GetType().Name);
				}
			}

			// The refresh flag is passed straight to the serial layer.
			await _usbSerialComms.ReadNumericValueAsync(_numbersToWrite.ToArray(), refresh, GetType().Name);
		}

		/// <summary>
		/// Stops polling and drops the event subscriptions first, so no handler runs while the view
		/// is being torn down.
		/// </summary>
		public void Dispose()
		{
			if (pollingTimer != null)
			{
				pollingTimer.Stop();
			}

			_eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
			_eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
			_eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
			_eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
			_eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);

			// Offers one last save, but only if tracked changes exist.
			if (HasChanges && _messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" + Environment.NewLine, "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
			{
				foreach (int gid in _stringsToWrite)
				{
					// These writes are started with Task.Run and not awaited, so Dispose returns
					// before they complete.
					Task.Run(() => _usbSerialComms.SetGIDAsync(gid, ObjectType.String, GetType().Name));
				}

				Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_numbersToWrite.ToArray(), GetType().Name, true, _saveParams));
			}

			// Clears the shared counter, so another instance does not inherit a pending count.
			_readCount = 0;
			HasChanges = false;
			UnsubscribeValueChanged(_analogObjList, _multistateObjList, _stringObjList);
			(Dashboard as IDisposable)?.Dispose();
			return;
		}
	}
}

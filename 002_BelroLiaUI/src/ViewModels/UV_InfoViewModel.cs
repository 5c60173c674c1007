using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Screen model for the unit information view. It loads one display object per controller
    /// point, reads them once on connect, then re-reads the data and IO points each time the timer
    /// fires. The ReadDone events for this screen drive the polling cycle.
    /// </summary>
    public class UV_InfoViewModel : BaseViewModel, IDisposable
    {
        #region Variable Declarations
        /// <summary>
        /// Variable to hold Class usbSerialComms
        /// </summary>
        private UsbSerialComms _usbSerialComms;
        /// <summary>
        /// To hold reference to list of GIDs for data reads
        /// </summary>
        private readonly List<int> _gidPoints;
        /// <summary>
        /// To hold reference to list of io Point GIDs
        /// </summary>
        private readonly List<int> _ioPoints;
        /// <summary>
        /// count used to queue up read commands, 
        /// </summary>
        private static int _count;
        /// <summary>
        /// Used to tell when the first scan is done
        /// </summary>
        private bool _firstScan;
        /// <summary>
        /// Instance to hold DispatcherTimer
        /// </summary>
        private DispatcherTimer pollingTimer;
        /// <summary>
        /// Backing field for AnalogInput10
        /// </summary>
        private AnalogObj _analogInput10;
        /// <summary>
        /// Backing field for AnalogInput12
        /// </summary>
        private AnalogObj _analogInput12;
        /// <summary>
        /// Backing field for AnalogInput14
        /// </summary>
        private AnalogObj _analogInput14;

        /// <summary>
        /// To hold reference to expander state for  Application Data
        /// </summary>
        private bool _isExpanded1;
        /// <summary>
        /// To hold reference to expander state for  Online Data
        /// </summary>
        private bool _isExpanded2;
        /// <summary>
        /// To hold reference to expander state for Setpoints
        /// </summary>
        private bool _isExpanded3;
        /// <summary>
        /// To hold reference to expander state for Heat Pump
        /// </summary>
        private bool _isExpanded4;
        /// <summary>
        /// To hold reference to expander state for Fan
        /// </summary>
        private bool _isExpanded5;
        /// <summary>
        /// To hold reference to expander state for Air Quality
        /// </summary>
        private bool _isExpanded6;
        /// <summary>
        /// To hold reference to expander state for Compressor
        /// </summary>
        private bool _isExpanded7;
        /// <summary>
        /// To hold reference to expander state for Heating
        /// </summary>
        private bool _isExpanded8;
        /// <summary>
        /// To hold reference to expander state for Cooling
        /// </summary>
        private bool _isExpanded9;
        /// <summary>
        /// To hold reference to expander state for Alarms
        /// </summary>
        private bool _isExpanded10;
        /// <summary>
        /// To hold reference to expander state for IO
        /// </summary>
        private bool _isExpanded11;


        #endregion Variable Declarations
        #region Properties
        /// <summary>
        /// Application Version Number
        /// </summary>
        public StringObj AppVersion { get; set; }
        /// <summary>
        /// Bootloader Version Number
        /// </summary>
        public StringObj BootVersion { get; set; }
        /// <summary>
        /// LUI App Version Number
        /// </summary>
        public StringObj LuiVersion { get; set; }
        /// <summary>
        /// Application Number
        /// </summary>
        public StringObj AppNumber { get; set; }
        /// <summary>
        /// Lon Application Number
        /// </summary>
        public StringObj LonAppNumber { get; set; }
        /// <summary>
        /// Discharge Air Temperature
        /// </summary>
        public AnalogObj DAT { get; set; }
        /// <summary>
        /// BAPI Fan Speed
        /// </summary>
        public MultistateObj BapiFanSpeed { get; set; }
        /// <summary>
        /// High Pressure solenoid status
        /// Multistate ( 0-Closed, 1-Open, 2-Not Configured )
        /// </summary>
        public MultistateObj HighPressure { get; set; }
        /// <summary>
        /// Machine State
        /// Multistate (0-Off, 1-Heating, 2-Free Heating, 3-Dehumidifying, 4-Cooling, 5-Free Cooling)
        /// </summary>
        public MultistateObj MachineState { get; set; }
        /// <summary>
        /// Multistate (0-Unoccupied, 1-Occupied, 2-Morning Warmup, 3-Standby)
        /// </summary>
        public MultistateObj Occupancy { get; set; }
        /// <summary>
        /// IO Setpoint Method
        /// Multistate(0 - Unavailable, 1 - Local, 2 - BACnet - Read/Write, 3 - BACnet - Read Only)
        /// </summary>
        public MultistateObj SetpointMethod { get; set; }
        /// <summary>
        /// Loq Fan Speed Status
        /// Multistate (0-Off, 1-On)
        /// </summary>
        public MultistateObj LowFanSpeed { get; set; }
        /// <summary>
        /// Medium Fan Speed Status
        /// Multistate (0-Off, 1-On)
        /// </summary>
        public MultistateObj MediumFanSpeed { get; set; }
        /// <summary>
        /// High Fan Speed Status
        /// Multistate (0-Off, 1-On)
        /// </summary>
        public MultistateObj HighFanSpeed { get; set; }
        /// <summary>
        /// PWM ECM Supply Fan Speed
        /// </summary>
        public AnalogObj FanSpeedPercent { get; set; }
        /// <summary>
        /// Fan Indoor Select
        /// Multistate(0 - None, 1 - Supply Only, 2 - Exhaust Only, 3 - Supply & Exhaust)
        /// </summary>
        public MultistateObj FanIndoorSelect { get; set; }
        /// <summary>
        /// Cooling Setpoint
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj CoolingSetpoint { get; set; }
        /// <summary>
        /// Cooling Setpoint Offset
        /// </summary>
        public AnalogObj CoolingOffset { get; set; }
        /// <summary>
        /// DAT Cooling Setpoint
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj DATCoolingSetpoint { get; set; }
        /// <summary>
        /// Cold Water Valve Position
        /// Floating Point (Units - %)
        /// </summary>
        public AnalogObj ColdWater { get; set; }
        /// <summary>
        /// Heating Setpoint
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj HeatingSetpoint { get; set; }
        /// <summary>
        /// Heating Setpoint Offset
        /// </summary>
        public AnalogObj HeatingOffset { get; set; }
        /// <summary>
        /// DAT Heating Setpoint
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj DATHeatingSetpoint { get; set; }
        /// <summary>
        /// Hot Water Valve Position
        /// Floating Point (Units - %)
        /// </summary>
        public AnalogObj HotWater { get; set; }
        /// <summary>
        /// Control Temperature
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj ControlTemperature { get; set; }
        /// <summary>
        /// Return Air Temperature
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj ReturnAirTemperature { get; set; }
        /// <summary>
        /// Effective Space Temperature
        /// </summary>
        public AnalogObj EffectiveSpaceTemperature { get; set; }
        /// <summary>
        /// Effective Setpoint
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj EffectiveSetpoint { get; set; }
        /// <summary>
        /// Setpoint Shift
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj SetpointShift { get; set; }
        /// <summary>
        /// Electric Heat Command
        /// </summary>
        public AnalogObj ElectricHeatCommand { get; set; }
        /// <summary>
        /// Effective Enter Water Temperature
        /// </summary>
        public AnalogObj EffectiveEnteringWaterTemperature { get; set; }
        /// <summary>
        /// Pump Command Status
        /// Multistate (0-Off, 1-On)
        /// </summary>
        public MultistateObj PumpCommand { get; set; }
        /// <summary>
        /// Effective Outdoor Air Temperature
        /// </summary>
        public AnalogObj EffectiveOutdoorAirTemperature { get; set; }
        /// <summary>
        /// Outdoor Air Damper
        /// Floating Point (Units - %)
        /// </summary>
        public AnalogObj OutdoorAirDamper { get; set; }
        /// <summary>
        /// FB Damper
        /// Floating Point (Units - %)
        /// </summary>
        public AnalogObj FBDamper { get; set; }
        /// <summary>
        /// Outdoor Air Damper Minimum Position
        /// Floating Point (Units - %)
        /// </summary>
        public AnalogObj OutdoorAirDamperMinPosition { get; set; }
        /// <summary>
        /// Feedback Damper PI Output
        /// </summary>
        public AnalogObj FB_PIOutput { get; set; }
        /// <summary>
        /// Outdoor Enthalpy
        /// </summary>
        public AnalogObj OutdoorEnthalpy { get; set; }
        /// <summary>
        /// Indoor Enthalpy
        /// </summary>
        public AnalogObj IndoorEnthalpy { get; set; }
        /// <summary>
        /// Condensate Overflow Status
        /// Multistate (0-Off, 1-On)
        /// </summary>
        public MultistateObj CondensateOverflow { get; set; }
        /// <summary>
        /// Effective Outdoor Humidity
        /// Floating Point (Units - %Rh)
        /// </summary>
        public AnalogObj EffectiveOutdoorHumidity { get; set; }
        /// <summary>
        /// EffectiveIndoorHumidity
        /// </summary>
        public AnalogObj EffectiveIndoorHumidity { get; set; }
        /// <summary>
        /// R/A CO2
        /// </summary>
        public AnalogObj EffectiveCO2 { get; set; }
        /// <summary>
        /// Effective Humidity State
        /// Multistate (0 - None, 1 - D/H Start, 2 - Max Reheat, 3 - High Space, 4 - High Outdoor
        /// </summary>
        public MultistateObj EffectiveHumidity { get; set; }
        /// <summary>
        /// Indoor Coil Temperature
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj IndoorCoilTemperature { get; set; }
        /// <summary>
        /// Outdoor Coil Temperature
        /// Floating Point (Units - °F)
        /// </summary>
        public AnalogObj OutdoorCoilTemperature { get; set; }
        /// <summary>
        /// Network Alarm Status
        /// Analog Input Count(24)
        /// </summary>
        public AnalogObj ActiveAlarmStatus { get; set; }
        /// <summary>
        /// Config Alarm Status
        /// Multistate (0 - OK, 1 - Water Min Temp, 2 - Loss of Airflow, 4 - Buffer Tank High Temperature, 8 - Mixed Air Frost, 16 - Refrigeration Safety)
        /// </summary>
        public MultistateObj ConfigAlarmStatus { get; set; }
        /// <summary>
        /// Modbus Alarm Status
        /// Multistate (0 - OK, 1 - Offline, Non-Wall Mounted)
        /// </summary>
        public MultistateObj ModbusAlarmStatus { get; set; }
        /// <summary>
        /// Network A2L Alarm Status
        /// </summary>
        public AnalogObj ActiveA2LAlarmStatus { get; set; }
        /// <summary>
        /// Config A2L Alarm Status
        /// </summary>
        public MultistateObj ConfigA2LAlarmStatus { get; set; }
        /// <summary>
        /// Modbus ASHRAE135-2020 A2 Alarm Status
        /// Multistate (0 - OK, 1 = Lockout - Software fault, 2 - Emergency Shutdown, 3 - Non-critical, 4 - Airside Safety BAS Stop, 5 - Airside Safety, 6 - BAS Stop, 7 - Refrigeration Safety, 8 - Maintenance Warning, 9 - Maintenance Warning, 10 - Diagnostic, 11 - Non-critical, Lockout - Software fault, 12 - Diagnostic, Lockout - Software fault, 13 - Non-critical, Emergency Shutdown, 14 - Lockout - Software fault, 15 - Non-critical, Lockout - Software fault, 16 - Airside Safety BAS Stop, 17 - Non-critical, Emergency Shutdown)
        /// </summary>
        public MultistateObj ModbusA2LAlarmStatus { get; set; }
        /// <summary>
        /// Binary Input 1 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput1 { get; set; }
        /// <summary>
        /// Binary Input 2 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput2 { get; set; }
        /// <summary>
        /// Binary Input 3 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput3 { get; set; }
        /// <summary>
        /// Binary Input 4 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput4 { get; set; }
        /// <summary>
        /// Binary Input 5 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput5 { get; set; }
        /// <summary>
        /// Binary Input 6 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput6 { get; set; }
        /// <summary>
        /// Binary Input 7 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput7 { get; set; }
        /// <summary>
        /// Binary Input 8 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryInput8 { get; set; }
        /// <summary>
        /// Relay Output 1 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput1 { get; set; }
        /// <summary>
        /// Relay Output 2 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput2 { get; set; }
        /// <summary>
        /// Relay Output 3 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput3 { get; set; }
        /// <summary>
        /// Relay Output 4 State
        /// Multistatus (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput4 { get; set; }
        /// <summary>
        /// DO 5 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput5 { get; set; }
        /// <summary>
        /// DO 6 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput6 { get; set; }
        /// <summary>
        /// DO 7 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput7 { get; set; }
        /// <summary>
        /// DO 8 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput8 { get; set; }
        /// <summary>
        /// DO 9 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput9 { get; set; }
        /// <summary>
        /// DO 10 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput10 { get; set; }
        /// <summary>
        /// DO 11 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput11 { get; set; }
        /// <summary>
        /// DO 12 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput12 { get; set; }
        /// <summary>
        /// DO 13 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput13 { get; set; }
        /// <summary>
        /// DO 14 Relay State
        /// Multistate (0 - Off, 1 - On)
        /// </summary>
        public MultistateObj BinaryOutput14 { get; set; }
        /// <summary>
        /// Setpoint Adjust Knob
        /// Analog Input Count(12 bit)
        /// </summary>
        public AnalogObj AnalogInput1 { get; set; }
        /// <summary>
        /// Remote Local Sensor Mode
        /// Analog Input Count(12 bit)
        /// </summary>
        public AnalogObj AnalogInput2 { get; set; }
        /// <summary>
        /// Remote Fan Speed Sensor
        /// Analog Input Count(12 bit)
        /// </summary>
        public AnalogObj AnalogInput3 { get; set; }
        /// <summary>
        /// Space Temperature Sensor
        /// Analog Input Count(12 bit)
        /// </summary>
        public AnalogObj AnalogInput4 { get; set; }
        /// <summary>
        /// Indoor Humidity
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput5 { get; set; }
        /// <summary>
        /// Outdoor Humidity
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput6 { get; set; }
        /// <summary>
        /// Discharge Air Temperature
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput7 { get; set; }
        /// <summary>
        /// Return Air Temperature
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput8 { get; set; }
        /// <summary>
        /// Outdoor Air Temperature
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput9 { get; set; }
        /// <summary>
        /// AI 10 Configuration
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput10 
        {
            // This has a notifying setter, unlike most properties here, because
            // UpdateConfiguredAnalogInputs replaces the object after binding.
            get => _analogInput10;
            set 
            {
                _analogInput10 = value;
                OnPropertyChanged(nameof(AnalogInput10));
            }
        }
        /// <summary>
        /// Analog Input Count(14 bit)
        /// Leaving Water Temp
        /// </summary>
        public AnalogObj AnalogInput11 { get; set; }
        /// <summary>
        /// AI 12 Configuration
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput12
        {
            // This notifies on set for the same reason as AnalogInput10: it is replaced at run
            // time according to the AI12 configuration.
            get => _analogInput12;
            set
            {
                _analogInput12 = value;
                OnPropertyChanged(nameof(AnalogInput12));
            }
        }
        /// <summary>
        /// AI 13 Condensate Overflow
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput13 { get; set; }
        /// <summary>
        /// AI 14 Configuration
        /// Analog Input Count(14 bit)
        /// </summary>
        public AnalogObj AnalogInput14
        {
            // This notifies on set for the same reason as AnalogInput10: it is replaced at run
            // time according to the AI14 configuration.
            get => _analogInput14;
            set
            {
                _analogInput14 = value;
                OnPropertyChanged(nameof(AnalogInput14));
            }

        }
        /// <summary>
        /// Outdoor Air Damper Output Level Percentage(0 - 100 %)
        /// </summary>
        public AnalogObj AnalogOutput1 { get; set; }
        /// <summary>
        /// FB Damper Output Level Percentage(0 - 100 %)
        /// </summary>
        public AnalogObj AnalogOutput2 { get; set; }
        /// <summary>
        /// Cooling Valve Output Level Percentage(0 - 100 %)
        /// </summary>
        public AnalogObj AnalogOutput3 { get; set; }
        /// <summary>
        /// Hot Water Valve Output Level Percentage(0 - 100 %)
        /// </summary>
        public AnalogObj AnalogOutput4 { get; set; }
        /// <summary>
        /// PWM ECM Supply Fan Speed (%)
        /// </summary>
        public AnalogObj PWMOutput1 { get; set; }
        /// <summary>
        /// PWM ECM Condenser Fan Speed (%)
        /// </summary>
        public AnalogObj PWMOutput2 { get; set; }
        /// <summary>
        /// BI1 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI1_Config { get; set; }
        /// <summary>
        /// BI2 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI2_Config { get; set; }
        /// <summary>
        /// BI3 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI3_Config { get; set; }
        /// <summary>
        /// BI4 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI4_Config { get; set; }
        /// <summary>
        /// BI5 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI5_Config { get; set; }
        /// <summary>
        /// BI6 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI6_Config { get; set; }
        /// <summary>
        /// BI7 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI7_Config { get; set; }
        /// <summary>
        /// BI8 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Entering Water Temp, 3-Smoke Detector, 4-High Pressure, 5-Condensate Overflow, 6-Dirty Filter, 7-Remote Setpoint, 8-Remote Local, 9-Remote Fan, 10-Power Monitor, 11-Demand Call)
        /// </summary>
        public MultistateObj BI8_Config { get; set; }
        /// <summary>
        /// BO1 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO1_Config { get; set; }
        /// <summary>
        /// BO2 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO2_Config { get; set; }
        /// <summary>
        /// BO3 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO3_Config { get; set; }
        /// <summary>
        /// BO4 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO4_Config { get; set; }
        /// <summary>
        /// BO5 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO5_Config { get; set; }
        /// <summary>
        /// BO6 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO6_Config { get; set; }
        /// <summary>
        /// BO7 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO7_Config { get; set; }
        /// <summary>
        /// BO8 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO8_Config { get; set; }
        /// <summary>
        /// BO9 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO9_Config { get; set; }
        /// <summary>
        /// BO10 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO10_Config { get; set; }
        /// <summary>
        /// BO11 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO11_Config { get; set; }
        /// <summary>
        /// BO12 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO12_Config { get; set; }
        /// <summary>
        /// BO13 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO13_Config { get; set; }
        /// <summary>
        /// BO14 Configuration
        /// Multistate (0-Unassigned, 1-Not Configured, 2-Fan, 3-Compressor, 4-Heat, 5-Aux Heat, 6-Energy Recovery, 7-Reversing Valve, 8-Valve, 9-Damper, 10-Humidity Control, 11-Condensate Pump, 12-Alarm)
        /// </summary>
        public MultistateObj BO14_Config { get; set; }
        /// <summary>
        /// AI 10 Configuration
        /// </summary>
        public MultistateObj AI10_Config { get; set; }
        /// <summary>
        /// AI 12 Configuration
        /// </summary>
        public MultistateObj AI12_Config { get; set; }
        /// <summary>
        /// AI 14 Configuration
        /// </summary>
        public MultistateObj AI14_Config { get; set; }
        /// <summary>
        /// Server/Client Configuration
        /// Multistate(0-Stand Alone, 1-Server, 2-Client)
        /// </summary>
        public MultistateObj ServerClientConfiguration { get; set; }
        
        /// <summary>
        /// Get or Set expander state for  Application Data
        /// </summary>
        public bool isExpander1
        {
            get => _isExpanded1;
            set
            {
                // The state is saved and a change notified only when the value actually changes.
                // Each expander's key ("Expander1" to "Expander11" under "UV_InfoView") must match
                // the key the constructor reads.
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander1", value);
                    OnPropertyChanged(nameof(isExpander1));
                }
            }
        }
        /// <summary>
        ///Get or Set expander state for  Online Data
        /// </summary>
        public bool isExpander2
        {
            get => _isExpanded2;
            set
            {
                if (_isExpanded2 != value)
                {
                    _isExpanded2 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander2", value);
                    OnPropertyChanged(nameof(isExpander2));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Setpoints
        /// </summary>
        public bool isExpander3
        {
            get => _isExpanded3;
            set
            {
                if (_isExpanded3 != value)
                {
                    _isExpanded3 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander3", value);
                    OnPropertyChanged(nameof(isExpander3));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Heat Pump
        /// </summary>
        public bool isExpander4
        {
            get => _isExpanded4;
            set
            {
                if (_isExpanded4 != value)
                {
                    _isExpanded4 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander4", value);
                    OnPropertyChanged(nameof(isExpander4));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Fan
        /// </summary>
        public bool isExpander5
        {
            get => _isExpanded5;
            set
            {
                if (_isExpanded5 != value)
                {
                    _isExpanded5 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander5", value);
                    OnPropertyChanged(nameof(isExpander5));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Air Quality
        /// </summary>
        public bool isExpander6
        {
            get => _isExpanded6;
            set
            {
                if (_isExpanded6 != value)
                {
                    _isExpanded6 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander6", value);
                    OnPropertyChanged(nameof(isExpander6));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Compressor
        /// </summary>
        public bool isExpander7
        {
            get => _isExpanded7;
            set
            {
                if (_isExpanded7 != value)
                {
                    _isExpanded7 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander7", value);
                    OnPropertyChanged(nameof(isExpander7));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Heating
        /// </summary>
        public bool isExpander8
        {
            get => _isExpanded8;
            set
            {
                if (_isExpanded8 != value)
                {
                    _isExpanded8 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander8", value);
                    OnPropertyChanged(nameof(isExpander8));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Cooling
        /// </summary>
        public bool isExpander9
        {
            get => _isExpanded9;
            set
            {
                if (_isExpanded9 != value)
                {
                    _isExpanded9 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for Alarms
        /// </summary>
        public bool isExpander10
        {
            get => _isExpanded10;
            set
            {
                if (_isExpanded10 != value)
                {
                    _isExpanded10 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander10", value);
                    OnPropertyChanged(nameof(isExpander10));
                }
            }
        }
        /// <summary>
        /// Get or Set expander state for IO
        /// </summary>
        public bool isExpander11
        {
            get => _isExpanded11;
            set
            {
                if (_isExpanded11 != value)
                {
                    _isExpanded11 = value;
                    App.ExpanderStateService.SetState("UV_InfoView", "Expander11", value);
                    OnPropertyChanged(nameof(isExpander11));
                }
            }
        }
        /// <summary>
        /// To hold reference to the currently selected port
        /// </summary>
        public string PortNumber { get; set; }
        /// <summary>
        /// To hold reference to the object to display Online Data 
        /// Set based on the device name
        /// </summary>
        public BaseViewModel Dashboard { get; }
        #endregion Properties
        #region Fields

        /// <summary>
        /// to hold the list of dataGIDs to be read
        /// </summary>
        private readonly List<string> _dataGIDs = new()
        {
            // Application Data
            "UNITSTATE", "HIGHPRESSURE", "FANLOWSPDSTATUS", "FANMEDSPDSTATUS", "FANHIGHSPDSTATUS",
            "PWMECMSUPPLYFAN", "INDOORFANSELELECT",

            // Space Sensor data
            "SPACETEMP", "ROOMSENSORFANSPD",

            // Setpoint data
            "COOLINGSP", "COOLINGSPOFFSET", "DATCOOLINGSP", "COLDWATERVALVEPOS", "HEATINGSP",
            "HEATINFSPOFFSET", "DATHEATINGSP", "HOTWATERVALVEPOS", "CONTROLTEMP",

            // Temperatures
            "RAT", "DAT",

            // Occupancy and Setpoint Method
            "EFFOCCUPANCY", "EFFSETPOINT", "LOCALSETPOINTSHIFT", "ELECTICALHEATINGCMDSTAGE",
            "EFFEWT", "PUMPCMD", "EFFOAT", "OADAMPERPOS", "FBDAMPERPOS", 
            "OADAMPERMINPOS", "FBDAMPER_PIOUT", "OAENTHALPY", "IAENTHALPY", 
            // Misc Status
            "CONDENSATEOVERFLOWSTATUS",

            // Air Quality Data
            "EFFOAH", "EFFSPACERH", "EFFSPACECO2", "EFFHUMIDITY", "IA_DXCOILTEMP", "OA_DXCOILTEMP",

            // Alarm Data
            "NETWORKALARMSTATUS", "CONFIGALARM", "MODBUSALARMSTATUS", "CLIENTSERVERCONFIG", "SETPOINTMETHOD",
            "MBA2LSTATUS"
        };

        /// <summary>
        /// to hold the list of String IDs to be read
        /// </summary>
        private readonly List<string> _stringGids = new()
        {
            "APPLICATIONVERSION", "UNITSOFTWARENUMBER", "BOOTLOADERVERSION", "KEYPADAPPVERSION",
            "LONSOFTWARENUMBER"
        };

        /// <summary>
        /// to hold the list of ioGIDs to be read
        /// </summary>
        private readonly List<string> _ioGIDs = new()
        {
            "BI1", "BI2", "BI3", "BI4", "BI5", "BI6", "BI7", "BI8",
            "BI1_CONFIGURATION", "BI2_CONFIGURATION", "BI3_CONFIGURATION", "BI4_CONFIGURATION", "BI5_CONFIGURATION",
            "BI6_CONFIGURATION",
            "BI7_CONFIGURATION", "BI8_CONFIGURATION",
            "BO1", "BO2", "BO3", "BO4", "BO5", "BO6", "BO7", "BO8", "BO9", "BO10", "BO11", "BO12", "BO13", "BO14",
            "BO1_CONFIG", "BO2_CONFIG", "BO3_CONFIG", "BO4_CONFIG", "BO5_CONFIG", "BO6_CONFIG", "BO7_CONFIG",
            "BO8_CONFIG",
            "BO9_CONFIG", "BO10_CONFIG", "BO11_CONFIG", "BO12_CONFIG", "BO13_CONFIG", "BO14_CONFIG",

            "SETPOINTADJUST", "REMOTESENSORMODECOUNTS", "REMOTESENSORFANSPDCOUNTS",
            "INDOORHUMIDITY", "OUTDOORHUMIDITY", "AIOAT", "AILWT", "CONDENSATEOVERFLOW",
            "EWT", "OCT", "ICT", "CO2", "RESETVOLTS", "ANALOGIN10_", "ANALOGIN12_", "ANALOGIN14_",
            "ANALOGIN10CFG", "ANALOGIN12CFG", "ANALOGIN14CFG",

            "COOLINGVALVEPOS", "HEATINGVALVEPOS", "PWMECMCONDENSERFAN"
        };

        #endregion Fields

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceDataService"></param>
        /// <param name="serialCommsDataService"></param>
        /// <param name="messageDialogService"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="serialPort"></param>
        /// <param name="portNumber"></param>
        public UV_InfoViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, IEventAggregator eventAggregator, UsbSerialComms serialPort,
            string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {

            _usbSerialComms = serialPort;
            PortNumber = portNumber;
            Utilities.CurrentScreen = GetType().Name;
            const string name = "UV_InfoView";
            // The backing fields are set directly, so restoring the saved state does not write it
            // back to the service or raise notifications.
            _isExpanded1 = App.ExpanderStateService.GetState(name, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(name, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(name, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(name, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(name, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(name, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(name, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(name, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(name, "Expander9");
            _isExpanded10 = App.ExpanderStateService.GetState(name, "Expander10");
            _isExpanded11 = App.ExpanderStateService.GetState(name, "Expander11");
            // Each subscription here is paired with an Unsubscribe in Dispose, except
            // DisconnectEvent.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(ReadDataDone);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);

            #region Dashboard
            // The online-data panel depends on the device model. DOAS_WSHP gets its own status
            // view model, and every other device gets the UV one.
            if (_deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP)
            { 
                Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            else
            {
                Dashboard = new UV_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);
            }
            #endregion Dashboard
            // The point lists map the GID names to controller IDs and register them in
            // _activePoints, which is passed by ref. Every ContainsKey check later in this class
            // depends on this step.
            _gidPoints = CreatePointList(_dataGIDs, ref _activePoints);

            _ioPoints = CreatePointList(_ioGIDs, ref _activePoints);


            // String points are only registered here. They are read one at a time by name, so the
            // returned list is not kept.
            CreatePointList(_stringGids, ref _activePoints);

            // Setup the polling timer
            pollingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            pollingTimer.Tick += OnTimerTick; 

            // Loading must come after the point lists are built, and before the visibility call,
            // which needs the object lists that loading fills.
            LoadDataPoints();
            
            // Read/write visibility depends on the signed-in user. OnSignOut applies it again.
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
            
            SetConfigVisibility();
            // If we are just selecting the port, get the points, if connected and in app, get that data now
            if (PortNumber != null && 
                _commsDataService.IsConnected(PortNumber) && 
                _deviceDataService.GetDeviceState() == DeviceState.Application)
                
                Task.Run(async () => { await InitialReads(); });

        }
        #endregion Constructor

        /// <summary>
        /// Builds every display object from the active-point map. A point the controller has gets
        /// the data-service object. A missing point gets a hidden placeholder ("---", "0" or
        /// "32767.0"), so bindings never see null. This must run after CreatePointList has filled
        /// _activePoints.
        /// </summary>
        private void LoadDataPoints()
        {
            try
            {
                // Application data
                if (_activePoints.ContainsKey("APPLICATIONVERSION")) { AppVersion = _deviceDataService.GetStringObj(_activePoints["APPLICATIONVERSION"].ToString()); _stringObjList.Add(AppVersion); }
                else AppVersion = new StringObj() { PresentValue = "---", Visibility = false };
                if (_activePoints.ContainsKey("UNITSOFTWARENUMBER")) { AppNumber = _deviceDataService.GetStringObj(_activePoints["UNITSOFTWARENUMBER"].ToString()); _stringObjList.Add(AppNumber); }
                else AppNumber = new StringObj() { PresentValue = "---", Visibility = false };
                if (_activePoints.ContainsKey("BOOTLOADERVERSION")) { BootVersion = _deviceDataService.GetStringObj(_activePoints["BOOTLOADERVERSION"].ToString()); _stringObjList.Add(BootVersion); }
                else BootVersion = new StringObj() { PresentValue = "---", Visibility = false };
                if (_activePoints.ContainsKey("KEYPADAPPVERSION")) { LuiVersion = _deviceDataService.GetStringObj(_activePoints["KEYPADAPPVERSION"].ToString()); _stringObjList.Add(LuiVersion); }
                else LuiVersion = new StringObj() { PresentValue = "---", Visibility = false };
                if (_activePoints.ContainsKey("LONSOFTWARENUMBER")) { LonAppNumber = _deviceDataService.GetStringObj(_activePoints["LONSOFTWARENUMBER"].ToString()); _stringObjList.Add(LonAppNumber); }
                else LonAppNumber = new StringObj() { PresentValue = "---", Visibility = false };
                if (_activePoints.ContainsKey("UNITSTATE")) {  MachineState = _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString()); _multistateObjList.Add(MachineState); }
                else MachineState = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("HIGHPRESSURE")) { HighPressure = _deviceDataService.GetMultistateObj(_activePoints["HIGHPRESSURE"].ToString()); _multistateObjList.Add(HighPressure); }
                else HighPressure = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ROOMSENSORFANSPD")) { BapiFanSpeed = _deviceDataService.GetMultistateObj(_activePoints["ROOMSENSORFANSPD"].ToString()); _multistateObjList.Add(BapiFanSpeed); }
                else BapiFanSpeed = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("CLIENTSERVERCONFIG")) { ServerClientConfiguration = _deviceDataService.GetMultistateObj(_activePoints["CLIENTSERVERCONFIG"].ToString()); _multistateObjList.Add(ServerClientConfiguration); }
                else ServerClientConfiguration = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                
                if (_activePoints.ContainsKey("SETPOINTMETHOD")) { SetpointMethod = _deviceDataService.GetMultistateObj(_activePoints["SETPOINTMETHOD"].ToString()); _multistateObjList.Add(SetpointMethod); }
                else SetpointMethod = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("FANLOWSPDSTATUS")) { LowFanSpeed = _deviceDataService.GetMultistateObj(_activePoints["FANLOWSPDSTATUS"].ToString()); _multistateObjList.Add(LowFanSpeed); }
                else LowFanSpeed = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("FANMEDSPDSTATUS")) { MediumFanSpeed = _deviceDataService.GetMultistateObj(_activePoints["FANMEDSPDSTATUS"].ToString()); _multistateObjList.Add(MediumFanSpeed); }
                else MediumFanSpeed = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("FANHIGHSPDSTATUS")) { HighFanSpeed = _deviceDataService.GetMultistateObj(_activePoints["FANHIGHSPDSTATUS"].ToString()); _multistateObjList.Add(HighFanSpeed); }
                else HighFanSpeed = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("PWMECMSUPPLYFAN")) { FanSpeedPercent = _deviceDataService.GetAnalogObj(_activePoints["PWMECMSUPPLYFAN"].ToString()); _analogObjList.Add(FanSpeedPercent); }
                else FanSpeedPercent = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("INDOORFANSELELECT")) { FanIndoorSelect = _deviceDataService.GetMultistateObj(_activePoints["INDOORFANSELELECT"].ToString()); _multistateObjList.Add(FanIndoorSelect); }
                else FanIndoorSelect = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("SPACETEMP"))
                {
                    EffectiveSpaceTemperature = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMP"].ToString()); _analogObjList.Add(EffectiveSpaceTemperature);
                }
                else EffectiveSpaceTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("COOLINGSP")) { CoolingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["COOLINGSP"].ToString()); _analogObjList.Add(CoolingSetpoint); }
                else CoolingSetpoint = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("COOLINGSPOFFSET")) { CoolingOffset = _deviceDataService.GetAnalogObj(_activePoints["COOLINGSPOFFSET"].ToString()); _analogObjList.Add(CoolingOffset); }
                else CoolingOffset = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("DATCOOLINGSP")) { DATCoolingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGSP"].ToString()); _analogObjList.Add(DATCoolingSetpoint); }
                else DATCoolingSetpoint = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("COLDWATERVALVEPOS")) { ColdWater = _deviceDataService.GetAnalogObj(_activePoints["COLDWATERVALVEPOS"].ToString()); _analogObjList.Add(ColdWater); }
                else ColdWater = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("HEATINGSP")) { HeatingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["HEATINGSP"].ToString()); _analogObjList.Add(HeatingSetpoint); }
                else HeatingSetpoint = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("HEATINFSPOFFSET")) { HeatingOffset = _deviceDataService.GetAnalogObj(_activePoints["HEATINFSPOFFSET"].ToString()); _analogObjList.Add(HeatingOffset); }
                else HeatingOffset = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("DATHEATINGSP")) { DATHeatingSetpoint = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGSP"].ToString()); _analogObjList.Add(DATHeatingSetpoint); }
                else DATHeatingSetpoint = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("HOTWATERVALVEPOS")) { HotWater = _deviceDataService.GetAnalogObj(_activePoints["HOTWATERVALVEPOS"].ToString()); _analogObjList.Add(HotWater); }
                else HotWater = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("CONTROLTEMP")) { ControlTemperature = _deviceDataService.GetAnalogObj(_activePoints["CONTROLTEMP"].ToString()); _analogObjList.Add(ControlTemperature); }
                else ControlTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("RAT")) { ReturnAirTemperature = _deviceDataService.GetAnalogObj(_activePoints["RAT"].ToString()); _analogObjList.Add(ReturnAirTemperature); }
                else ReturnAirTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("DAT")) { DAT = _deviceDataService.GetAnalogObj(_activePoints["DAT"].ToString()); _analogObjList.Add(DAT); }
                else DAT = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("EFFOCCUPANCY")) { Occupancy = _deviceDataService.GetMultistateObj(_activePoints["EFFOCCUPANCY"].ToString()); _multistateObjList.Add(Occupancy); }
                else Occupancy = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("EFFSETPOINT")) { EffectiveSetpoint = _deviceDataService.GetAnalogObj(_activePoints["EFFSETPOINT"].ToString()); _analogObjList.Add(EffectiveSetpoint); }
                else EffectiveSetpoint = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("LOCALSETPOINTSHIFT")) { SetpointShift = _deviceDataService.GetAnalogObj(_activePoints["LOCALSETPOINTSHIFT"].ToString()); _analogObjList.Add(SetpointShift); }
                else SetpointShift = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("ELECTICALHEATINGCMDSTAGE")) { ElectricHeatCommand = _deviceDataService.GetAnalogObj(_activePoints["ELECTICALHEATINGCMDSTAGE"].ToString()); _analogObjList.Add(ElectricHeatCommand); }
                else ElectricHeatCommand = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("EFFEWT")) { EffectiveEnteringWaterTemperature = _deviceDataService.GetAnalogObj(_activePoints["EFFEWT"].ToString()); _analogObjList.Add(EffectiveEnteringWaterTemperature); }
                else EffectiveEnteringWaterTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("PUMPCMD")) { PumpCommand = _deviceDataService.GetMultistateObj(_activePoints["PUMPCMD"].ToString()); _multistateObjList.Add(PumpCommand); }
                else PumpCommand = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("EFFOAT")) { EffectiveOutdoorAirTemperature = _deviceDataService.GetAnalogObj(_activePoints["EFFOAT"].ToString()); _analogObjList.Add(EffectiveOutdoorAirTemperature); }
                else EffectiveOutdoorAirTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("OADAMPERPOS")) { OutdoorAirDamper = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERPOS"].ToString()); _analogObjList.Add(OutdoorAirDamper); }
                else OutdoorAirDamper = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("FBDAMPERPOS")) { FBDamper = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERPOS"].ToString()); _analogObjList.Add(FBDamper); }
                else FBDamper = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("OADAMPERMINPOS")) { OutdoorAirDamperMinPosition = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERMINPOS"].ToString()); _analogObjList.Add(OutdoorAirDamperMinPosition); }
                else OutdoorAirDamperMinPosition = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("FBDAMPER_PIOUT")) { FB_PIOutput = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPER_PIOUT"].ToString()); _analogObjList.Add(FB_PIOutput); }
                else FB_PIOutput = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("OAENTHALPY")) { OutdoorEnthalpy = _deviceDataService.GetAnalogObj(_activePoints["OAENTHALPY"].ToString()); _analogObjList.Add(OutdoorEnthalpy); }
                else OutdoorEnthalpy = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("IAENTHALPY")) { IndoorEnthalpy = _deviceDataService.GetAnalogObj(_activePoints["IAENTHALPY"].ToString()); _analogObjList.Add(IndoorEnthalpy); }
                else IndoorEnthalpy = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("CONDENSATEOVERFLOWSTATUS")) { CondensateOverflow = _deviceDataService.GetMultistateObj(_activePoints["CONDENSATEOVERFLOWSTATUS"].ToString()); _multistateObjList.Add(CondensateOverflow); }
                else CondensateOverflow = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("EFFOAH")) { EffectiveOutdoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["EFFOAH"].ToString()); _analogObjList.Add(EffectiveOutdoorHumidity); }
                else EffectiveOutdoorHumidity = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("EFFSPACERH")) { EffectiveIndoorHumidity = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACERH"].ToString()); _analogObjList.Add(EffectiveIndoorHumidity); }
                else EffectiveIndoorHumidity = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("EFFSPACECO2")) { EffectiveCO2 = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACECO2"].ToString()); _analogObjList.Add(EffectiveCO2); }
                else EffectiveCO2 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("EFFHUMIDITY")) { EffectiveHumidity = _deviceDataService.GetMultistateObj(_activePoints["EFFHUMIDITY"].ToString()); _multistateObjList.Add(EffectiveHumidity); }
                else EffectiveHumidity = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("IA_DXCOILTEMP")) { IndoorCoilTemperature = _deviceDataService.GetAnalogObj(_activePoints["IA_DXCOILTEMP"].ToString()); _analogObjList.Add(IndoorCoilTemperature); }
                else IndoorCoilTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("OA_DXCOILTEMP")) { OutdoorCoilTemperature = _deviceDataService.GetAnalogObj(_activePoints["OA_DXCOILTEMP"].ToString()); _analogObjList.Add(OutdoorCoilTemperature); }
                else OutdoorCoilTemperature = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                if (_activePoints.ContainsKey("NETWORKALARMSTATUS")) { ActiveAlarmStatus = _deviceDataService.GetAnalogObj(_activePoints["NETWORKALARMSTATUS"].ToString()); _analogObjList.Add(ActiveAlarmStatus); }
                else ActiveAlarmStatus = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("CONFIGALARM")) { ConfigAlarmStatus = _deviceDataService.GetMultistateObj(_activePoints["CONFIGALARM"].ToString()); _multistateObjList.Add(ConfigAlarmStatus); }
                else ConfigAlarmStatus = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("MODBUSALARMSTATUS")) { ModbusAlarmStatus = _deviceDataService.GetMultistateObj(_activePoints["MODBUSALARMSTATUS"].ToString()); _multistateObjList.Add(ModbusAlarmStatus); }
                else ModbusAlarmStatus = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("MBA2LSTATUS")) { ModbusA2LAlarmStatus = _deviceDataService.GetMultistateObj(_activePoints["MBA2LSTATUS"].ToString()); _multistateObjList.Add(ModbusA2LAlarmStatus); }
                else ModbusA2LAlarmStatus = new MultistateObj() { PresentValue = "542", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI1")) BinaryInput1 = _deviceDataService.GetMultistateObj(_activePoints["BI1"].ToString());
                else BinaryInput1 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI1_CONFIGURATION")) BI1_Config = _deviceDataService.GetMultistateObj(_activePoints["BI1_CONFIGURATION"].ToString());
                else BI1_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI2")) BinaryInput2 = _deviceDataService.GetMultistateObj(_activePoints["BI2"].ToString());
                else BinaryInput2 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI2_CONFIGURATION")) BI2_Config = _deviceDataService.GetMultistateObj(_activePoints["BI2_CONFIGURATION"].ToString());
                else BI2_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI3")) BinaryInput3 = _deviceDataService.GetMultistateObj(_activePoints["BI3"].ToString());
                else BinaryInput3 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI3_CONFIGURATION")) BI3_Config = _deviceDataService.GetMultistateObj(_activePoints["BI3_CONFIGURATION"].ToString());
                else BI3_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI4")) BinaryInput4 = _deviceDataService.GetMultistateObj(_activePoints["BI4"].ToString());
                else BinaryInput4 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI4_CONFIGURATION")) BI4_Config = _deviceDataService.GetMultistateObj(_activePoints["BI4_CONFIGURATION"].ToString());
                else BI4_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI5")) BinaryInput5 = _deviceDataService.GetMultistateObj(_activePoints["BI5"].ToString());
                else BinaryInput5 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI5_CONFIGURATION")) BI5_Config = _deviceDataService.GetMultistateObj(_activePoints["BI5_CONFIGURATION"].ToString());
                else BI5_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI6")) BinaryInput6 = _deviceDataService.GetMultistateObj(_activePoints["BI6"].ToString());
                else BinaryInput6 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI6_CONFIGURATION")) BI6_Config = _deviceDataService.GetMultistateObj(_activePoints["BI6_CONFIGURATION"].ToString());
                else BI6_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI7")) BinaryInput7 = _deviceDataService.GetMultistateObj(_activePoints["BI7"].ToString());
                else BinaryInput7 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI7_CONFIGURATION")) BI7_Config = _deviceDataService.GetMultistateObj(_activePoints["BI7_CONFIGURATION"].ToString());
                else BI7_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BI8")) BinaryInput8 = _deviceDataService.GetMultistateObj(_activePoints["BI8"].ToString());
                else BinaryInput8 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BI8_CONFIGURATION")) BI8_Config = _deviceDataService.GetMultistateObj(_activePoints["BI8_CONFIGURATION"].ToString());
                else BI8_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO1")) BinaryOutput1 = _deviceDataService.GetMultistateObj(_activePoints["BO1"].ToString());
                else BinaryOutput1 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO1_CONFIG")) BO1_Config = _deviceDataService.GetMultistateObj(_activePoints["BO1_CONFIG"].ToString());
                else BO1_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO2")) BinaryOutput2 = _deviceDataService.GetMultistateObj(_activePoints["BO2"].ToString());
                else BinaryOutput2 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO2_CONFIG")) BO2_Config = _deviceDataService.GetMultistateObj(_activePoints["BO2_CONFIG"].ToString());
                else BO2_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO3")) BinaryOutput3 = _deviceDataService.GetMultistateObj(_activePoints["BO3"].ToString());
                else BinaryOutput3 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO3_CONFIG")) BO3_Config = _deviceDataService.GetMultistateObj(_activePoints["BO3_CONFIG"].ToString());
                else BO3_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO4")) BinaryOutput4 = _deviceDataService.GetMultistateObj(_activePoints["BO4"].ToString());
                else BinaryOutput4 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO4_CONFIG")) BO4_Config = _deviceDataService.GetMultistateObj(_activePoints["BO4_CONFIG"].ToString());
                else BO4_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO5")) BinaryOutput5 = _deviceDataService.GetMultistateObj(_activePoints["BO5"].ToString());
                else BinaryOutput5 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO5_CONFIG")) BO5_Config = _deviceDataService.GetMultistateObj(_activePoints["BO5_CONFIG"].ToString());
                else BO5_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO6")) BinaryOutput6 = _deviceDataService.GetMultistateObj(_activePoints["BO6"].ToString());
                else BinaryOutput6 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO6_CONFIG")) BO6_Config = _deviceDataService.GetMultistateObj(_activePoints["BO6_CONFIG"].ToString());
                else BO6_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO7")) BinaryOutput7 = _deviceDataService.GetMultistateObj(_activePoints["BO7"].ToString());
                else BinaryOutput7 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO7_CONFIG")) BO7_Config = _deviceDataService.GetMultistateObj(_activePoints["BO7_CONFIG"].ToString());
                else BO7_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO8")) BinaryOutput8 = _deviceDataService.GetMultistateObj(_activePoints["BO8"].ToString());
                else BinaryOutput8 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO8_CONFIG")) BO8_Config = _deviceDataService.GetMultistateObj(_activePoints["BO8_CONFIG"].ToString());
                else BO8_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO9")) BinaryOutput9 = _deviceDataService.GetMultistateObj(_activePoints["BO9"].ToString());
                else BinaryOutput9 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO9_CONFIG")) BO9_Config = _deviceDataService.GetMultistateObj(_activePoints["BO9_CONFIG"].ToString());
                else BO9_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO10")) BinaryOutput10 = _deviceDataService.GetMultistateObj(_activePoints["BO10"].ToString());
                else BinaryOutput10 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO10_CONFIG")) BO10_Config = _deviceDataService.GetMultistateObj(_activePoints["BO10_CONFIG"].ToString());
                else BO10_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO11")) BinaryOutput11 = _deviceDataService.GetMultistateObj(_activePoints["BO11"].ToString());
                else BinaryOutput11 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO11_CONFIG")) BO11_Config = _deviceDataService.GetMultistateObj(_activePoints["BO11_CONFIG"].ToString());
                else BO11_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO12")) BinaryOutput12 = _deviceDataService.GetMultistateObj(_activePoints["BO12"].ToString());
                else BinaryOutput12 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO12_CONFIG")) BO12_Config = _deviceDataService.GetMultistateObj(_activePoints["BO12_CONFIG"].ToString());
                else BO12_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO13")) BinaryOutput13 = _deviceDataService.GetMultistateObj(_activePoints["BO13"].ToString());
                else BinaryOutput13 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO13_CONFIG")) BO13_Config = _deviceDataService.GetMultistateObj(_activePoints["BO13_CONFIG"].ToString());
                else BO13_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("BO14")) BinaryOutput14 = _deviceDataService.GetMultistateObj(_activePoints["BO14"].ToString());
                else BinaryOutput14 = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("BO14_CONFIG")) BO14_Config = _deviceDataService.GetMultistateObj(_activePoints["BO14_CONFIG"].ToString());
                else BO14_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };

                if (_activePoints.ContainsKey("SETPOINTADJUST")) AnalogInput1 = _deviceDataService.GetAnalogObj(_activePoints["SETPOINTADJUST"].ToString());
                else AnalogInput1 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("REMOTESENSORMODECOUNTS")) AnalogInput2 = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORMODECOUNTS"].ToString());
                else AnalogInput2 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("REMOTESENSORFANSPDCOUNTS")) AnalogInput3 = _deviceDataService.GetAnalogObj(_activePoints["REMOTESENSORFANSPDCOUNTS"].ToString());
                else AnalogInput3 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                // This uses the same SPACETEMP point as EffectiveSpaceTemperature.
                if (_activePoints.ContainsKey("SPACETEMP")) AnalogInput4 = _deviceDataService.GetAnalogObj(_activePoints["SPACETEMP"].ToString());
                else AnalogInput4 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("INDOORHUMIDITY")) AnalogInput5 = _deviceDataService.GetAnalogObj(_activePoints["INDOORHUMIDITY"].ToString());
                else AnalogInput5 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("OUTDOORHUMIDITY")) AnalogInput6 = _deviceDataService.GetAnalogObj(_activePoints["OUTDOORHUMIDITY"].ToString());
                else AnalogInput6 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                // DAT and RAT feed both the temperature properties and the AI7/AI8 entries.
                if (_activePoints.ContainsKey("DAT")) AnalogInput7 = _deviceDataService.GetAnalogObj(_activePoints["DAT"].ToString());
                else AnalogInput7 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("RAT")) AnalogInput8 = _deviceDataService.GetAnalogObj(_activePoints["RAT"].ToString());
                else AnalogInput8 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("AIOAT")) AnalogInput9 = _deviceDataService.GetAnalogObj(_activePoints["AIOAT"].ToString());
                else AnalogInput9 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN10CFG")) AI10_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN10CFG"].ToString());
                else AI10_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                // This is the default binding. UpdateConfiguredAnalogInputs may replace it after
                // the first scan, based on AI10_Config.
                if (_activePoints.ContainsKey("ANALOGIN10_")) AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN10_"].ToString());
                else AnalogInput10 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("AILWT")) AnalogInput11 = _deviceDataService.GetAnalogObj(_activePoints["AILWT"].ToString());
                else AnalogInput11 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN12CFG")) AI12_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN12CFG"].ToString());
                else AI12_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN12_")) AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN12_"].ToString());
                else AnalogInput12 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("CONDENSATEOVERFLOW")) AnalogInput13 = _deviceDataService.GetAnalogObj(_activePoints["CONDENSATEOVERFLOW"].ToString());
                else AnalogInput13 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN14CFG")) AI14_Config = _deviceDataService.GetMultistateObj(_activePoints["ANALOGIN14CFG"].ToString());
                else AI14_Config = new MultistateObj() { PresentValue = "0", States = new List<string> { "---" }, Visibility = false };
                if (_activePoints.ContainsKey("ANALOGIN14_")) AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["ANALOGIN14_"].ToString());
                else AnalogInput14 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

                // The damper outputs reuse the OADAMPERPOS and FBDAMPERPOS points that also feed
                // the damper status properties.
                if (_activePoints.ContainsKey("OADAMPERPOS")) AnalogOutput1 = _deviceDataService.GetAnalogObj(_activePoints["OADAMPERPOS"].ToString());
                else AnalogOutput1 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("FBDAMPERPOS")) AnalogOutput2 = _deviceDataService.GetAnalogObj(_activePoints["FBDAMPERPOS"].ToString());
                else AnalogOutput2 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("COOLINGVALVEPOS")) AnalogOutput3 = _deviceDataService.GetAnalogObj(_activePoints["COOLINGVALVEPOS"].ToString());
                else AnalogOutput3 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("HEATINGVALVEPOS")) AnalogOutput4 = _deviceDataService.GetAnalogObj(_activePoints["HEATINGVALVEPOS"].ToString());
                else AnalogOutput4 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                // PWMOutput1 uses the same point as FanSpeedPercent.
                if (_activePoints.ContainsKey("PWMECMSUPPLYFAN")) PWMOutput1 = _deviceDataService.GetAnalogObj(_activePoints["PWMECMSUPPLYFAN"].ToString());
                else PWMOutput1 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
                if (_activePoints.ContainsKey("PWMECMCONDENSERFAN")) { PWMOutput2 = _deviceDataService.GetAnalogObj(_activePoints["PWMECMCONDENSERFAN"].ToString()); _analogObjList.Add(PWMOutput2); }
                else PWMOutput2 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };

            }
            catch (Exception _e)
            {
                // If any lookup throws, the remaining properties are not assigned and stay null.
                // The exception is reported instead of being rethrown.
                ShowDataPointExceptionMessage(GetType().Name, _e);
            }
        }


        #region ContolMethods
        /// <summary>
        /// Update the Analog Input dropdowns configuration
        /// </summary>
        private void UpdateConfiguredAnalogInputs()
        {
            // This works only when the configuration point exists. Without it, AnalogInput10 keeps
            // the object LoadDataPoints gave it.
            if (_activePoints.ContainsKey("ANALOGIN10CFG"))
            {

                // The configuration's PresentValue is compared with the index of a state name in
                // its States list. The value must be integer text, or int.Parse throws. If the
                // name is not in States, IndexOf returns -1, so that branch matches only if
                // PresentValue is "-1".
                if (int.Parse(AI10_Config.PresentValue) == AI10_Config.States.IndexOf("Entering Water Temp") && _activePoints.ContainsKey("EWT"))                
                    AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());                
                else if (int.Parse(AI10_Config.PresentValue) == AI10_Config.States.IndexOf("Outdoor Coil Temp") && _activePoints.ContainsKey("OCT"))                
                    AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["OCT"].ToString());                
                else if(int.Parse(AI10_Config.PresentValue) == AI10_Config.States.IndexOf("Indoor Coil Temp") && _activePoints.ContainsKey("ICT"))                
                    AnalogInput10 = _deviceDataService.GetAnalogObj(_activePoints["ICT"].ToString());                
                else
                    AnalogInput10 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
            }

            if (_activePoints.ContainsKey("ANALOGIN12CFG"))
            {
                if (int.Parse(AI12_Config.PresentValue) == AI12_Config.States.IndexOf("Entering Water Temp") && _activePoints.ContainsKey("EWT"))
                {
                    AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["EWT"].ToString());
                }
                else if (int.Parse(AI12_Config.PresentValue) == AI12_Config.States.IndexOf("Outdoor Coil Temp") && _activePoints.ContainsKey("OCT"))
                {
                    AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["OCT"].ToString());
                }
                else if (int.Parse(AI12_Config.PresentValue) == AI12_Config.States.IndexOf("Indoor Coil Temp") && _activePoints.ContainsKey("ICT"))
                {
                    AnalogInput12 = _deviceDataService.GetAnalogObj(_activePoints["ICT"].ToString());
                }
                else
                    AnalogInput12 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
            }
            if (_activePoints.ContainsKey("ANALOGIN14CFG"))
            {
                // AI14 chooses between the space CO2 point and the reset-volts point. Any other
                // configuration shows the hidden placeholder.
                if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("CO2") && _activePoints.ContainsKey("EFFSPACECO2"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["EFFSPACECO2"].ToString());
                }
                else if (int.Parse(AI14_Config.PresentValue) == AI14_Config.States.IndexOf("Reset Volts") && _activePoints.ContainsKey("RESETVOLTS"))
                {
                    AnalogInput14 = _deviceDataService.GetAnalogObj(_activePoints["RESETVOLTS"].ToString());
                }
                else
                    AnalogInput14 = new AnalogObj() { PresentValue = "32767.0", EnglishUnits = "", Visibility = false };
            }
        }
        #endregion Controller Methods
        
        #region Events
        /// <summary>
        /// Receiver for the DeviceVerified event
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            // Reads are queued only when the port is connected and the device is running its
            // application. Otherwise polling is stopped.
            if (_commsDataService.IsConnected(args.PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Six is the number of ReadDone events that come before the final one: five string
                // reads and the data-point read. The IO read is the seventh, and it arrives when
                // the count is already zero, which starts the timer. As in InitialReads, this
                // path lowers the count for points that are not active.
                _count = 6;
                if (_activePoints.ContainsKey("APPLICATIONVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["APPLICATIONVERSION"], 0, GetType().Name);
                else _count--;
                if (_activePoints.ContainsKey("UNITSOFTWARENUMBER")) await _usbSerialComms.GetGIDAsync(_activePoints["UNITSOFTWARENUMBER"], 0, GetType().Name);
                else _count--;
                if (_activePoints.ContainsKey("BOOTLOADERVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["BOOTLOADERVERSION"], 0, GetType().Name);
                else _count--;
                if (_activePoints.ContainsKey("KEYPADAPPVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["KEYPADAPPVERSION"], 0, GetType().Name);
                else _count--;
                if (_activePoints.ContainsKey("LONSOFTWARENUMBER")) await _usbSerialComms.GetGIDAsync(_activePoints["LONSOFTWARENUMBER"], 0, GetType().Name);
                else _count--;
                
                // The numeric reads are sent after all string reads have been awaited. Their
                // ReadDone events are the last ones counted in this cycle.
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
                await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
            }
            else
                pollingTimer?.Stop();
        }
        /// <summary>
        /// To handle the Disconnect event
        /// </summary>
        private void OnDisconnect()
        {
            // The count and first-scan flag are reset, so the next connection repeats the initial
            // reads and the AI reconfiguration.
            pollingTimer?.Stop();
            _count = 0;
            _firstScan = false;
        }
        /// <summary>
        /// Event method that deals with changes to the selected port
        /// </summary>
        /// <param name="obj"></param>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj) => PortNumber = obj.PortNumber;
        /// <summary>
        /// Event method that deals with a completed data read
        /// </summary>
        /// <param name="args">Argument that designate which screen needs to act on the change</param>
        private void ReadDataDone(ReadDoneEventArgs args)
        {
            // ReadDone is raised for every screen. Events tagged with another view model's name
            // are ignored.
            if (args.ViewModel != GetType().Name) return;
            // The count reaching zero means every read queued for this cycle has reported back.
            // Only then is the timer restarted, so a new poll never begins while earlier reads are
            // outstanding. On a timer cycle the count is 1: the data read brings it to 0, and the
            // IO read's event lands here.
            if (_count <= 0)
            {
                // The timer is restarted only while the port is still connected and the timer is
                // not already running, so a late event cannot start a second poll loop.
                if (pollingTimer != null  && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled)
                    pollingTimer.Start();
            }
            else
            {
                // This runs once per connection. On the first scan it fires at the ReadDone that
                // finds the count at 1 (for example 6→5→4→3→2→1, then this block runs). It
                // re-binds AI10/12/14 to whichever point their configuration selects. OnDisconnect
                // and Dispose clear the flag so the next connection does this again.
                if (_firstScan == false && _count <= 1)
                {
                    _firstScan = true;
                    UpdateConfiguredAnalogInputs();
                }
                // The count is static, so every instance of this screen shares it. The
                // ViewModel-name check above is what limits it to events raised for this screen.
                _count--;
            }
        }
        #endregion Events
        
        #region Overrides
        /// <summary>
        /// Override the OnSignOut method to refresh the read/write visibility after signing out
        /// </summary>
        protected override void OnSignOut()
        {
            // After sign-out, CurrentUser changes, so visibility is applied again for the new
            // user.
            base.OnSignOut();
            SetObjectReadWriteVisibility(CurrentUser, _analogObjList, _multistateObjList, _stringObjList);
            SetConfigVisibility();
        }
        #endregion Overrides
        #region Methods
        /// <summary>
        /// Handle the Ticker event of the DispatcherTimer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // A tick with no sender is ignored, so no read is queued.
            if (sender == null) return;
            // The timer is stopped before the awaited reads, so ticks cannot pile up while serial
            // traffic is in flight. ReadDataDone starts it again once both reads have reported.
            pollingTimer.Stop();
            // One means one event (the data read) comes before the final one (the IO read). The
            // final event then finds the count at zero and restarts the timer.
            _count = 1;
            await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
        }
        /// <summary>
        /// Currently no config points need to be set visibile
        /// </summary>
        void SetConfigVisibility() { }
        /// <summary>
        /// Reads the string points and then the data and io points
        /// </summary>
        /// <returns></returns>
        private async Task InitialReads()
        {
            // This counts the same way as OnConnected. Each point that is skipped lowers the count
            // instead, so the ReadDone events that actually arrive still bring it to zero. For
            // example, if two version points are missing, the count becomes 4, followed by the
            // data and IO reads.
            _count = 6;
            if (_activePoints.ContainsKey("APPLICATIONVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["APPLICATIONVERSION"], 0, GetType().Name);
            else _count--;
            if (_activePoints.ContainsKey("UNITSOFTWARENUMBER")) await _usbSerialComms.GetGIDAsync(_activePoints["UNITSOFTWARENUMBER"], 0, GetType().Name);
            else _count--;
            if (_activePoints.ContainsKey("BOOTLOADERVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["BOOTLOADERVERSION"], 0, GetType().Name);
            else _count--;
            if (_activePoints.ContainsKey("KEYPADAPPVERSION")) await _usbSerialComms.GetGIDAsync(_activePoints["KEYPADAPPVERSION"], 0, GetType().Name);
            else _count--;
            if (_activePoints.ContainsKey("LONSOFTWARENUMBER")) await _usbSerialComms.GetGIDAsync(_activePoints["LONSOFTWARENUMBER"], 0, GetType().Name);
            else _count--;
            // An empty data list sends no read and therefore raises no ReadDone, so the count is
            // lowered here to match.
            if (_gidPoints.Count > 0)
                await _usbSerialComms.ReadNumericValueAsync(_gidPoints.ToArray(), false, GetType().Name);
            else _count--;
            // If the IO list is empty, no final read is sent. The count then stays at 1 or above,
            // and the timer is not started from here.
            if (_ioPoints.Count > 0)
                await _usbSerialComms.ReadNumericValueAsync(_ioPoints.ToArray(), false, GetType().Name);
        }

        /// <summary>
        /// To handle closing the screen
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped first, so no tick fires a read after the event handlers are
            // detached.
            pollingTimer?.Stop();
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(ReadDataDone);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
            _count = 0;
            _firstScan = false;
            (Dashboard as IDisposable)?.Dispose();
        }
        #endregion Methods
    }
}

/*
 * Backs a diagnostics page that shows and edits controller data points over a USB serial link.
 * Point names are turned into GID lists, and each name becomes an AnalogObj, MultistateObj or
 * StringObj property for binding; any name the device does not define gets a hidden placeholder
 * instead. The constructor, OnConnected and OnTimerTick send read requests, and OnReadDone counts
 * the matching ReadDone events through the shared _readCount. Once the count runs out it marks the
 * view loaded, subscribes value-change tracking and starts or resumes the one-second polling
 * timer. HasChanges only takes new values once the view has loaded, and together with a connected
 * port and no analog errors it enables SaveCommand, which writes the whole write list.
 * CheckMachineState uses UNITSTATE to decide whether VacuumModeEnable may be edited, and Dispose
 * detaches the aggregator events, offers to save pending changes and disposes the nested
 * Dashboard.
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
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Dispose undoes what the constructor sets up: the six aggregator subscriptions, the
    /// value-changed handlers on the write points and the nested Dashboard view model.
    /// </summary>
    public class DW_DiagnosticViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// The same UsbSerialComms instance is passed to Dashboard, so both view models send
        /// requests over one connection. Every request this class sends is tagged with
        /// GetType().Name so that OnReadDone can pick out its own replies.
        /// </summary>
        private UsbSerialComms _usbSerialComms;

        /// <summary>
        /// GIDs for _readDataPoints. They are re-read on every polling tick, once at start-up and
        /// again on connect.
        /// </summary>
        private readonly List<int> _gidPointsToRead;
        /// <summary>
        /// GIDs for _writeDataPoints. They are read at start-up, on connect and on refresh, and
        /// both save paths send the whole array, not only the edited points.
        /// </summary>
        private readonly List<int> _gidPointsToWrite;
        /// <summary>
        /// Stays false until OnReadDone has counted the first complete read cycle. While it is
        /// false, HasChanges ignores new values and polling is not resumed from the ReadDone path.
        /// OnDisconnected and Dispose set it back to false.
        /// </summary>
        private bool _viewLoaded = false;
        /// <summary>
        /// Number of matching ReadDone events OnReadDone still skips before it acts. The field is
        /// static, so every instance of this class shares one counter.
        /// </summary>
        private static int _readCount;

        // Synchronous Polling Timer
        private DispatcherTimer pollingTimer;

        // Expanders
        private bool _isExpanded1;
        /// <summary>
        /// _isExpanded1 to _isExpanded9 back the isExpanderN properties. The constructor fills them
        /// straight from App.ExpanderStateService, bypassing the setters.
        /// </summary>
        private bool _isExpanded2;
        private bool _isExpanded3;
        private bool _isExpanded4;
        private bool _isExpanded5;
        private bool _isExpanded6;
        private bool _isExpanded7;
        private bool _isExpanded8;
        private bool _isExpanded9;

        /// <summary>
        /// Enabled by OnSaveCanExecute. Its can-execute state is re-queried on every HasChanges
        /// assignment and on port-selected, connect and disconnect events.
        /// </summary>
        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Re-reads the write points after a confirmation box. It is enabled only while PortNumber
        /// is set and that port reports connected.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Dirty flag for the write points. It gates SaveCommand and the save prompt in Dispose,
        /// and it is cleared by a ReadDone flagged AfterWrite, on disconnect and on dispose.
        /// </summary>
        public override bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                // Assignments are dropped until _viewLoaded is true, so values filled in by the
                // first reads cannot mark the page dirty: assigning true before the first full
                // read cycle leaves _hasChanges false. The Save command's can-execute is
                // re-queried after every assignment, even an ignored or unchanged one.
                if (_hasChanges != value && _viewLoaded)
                {
                    _hasChanges = value;
                    OnPropertyChanged(nameof(HasChanges));
                }
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        // Dashboard to display VSP and other data
        public DW_StatusViewModel Dashboard { get; }

        public bool SaveToEEPROM { get; set; }
        /// <summary>
        /// Null until a port is known. Both can-execute checks and the constructor's initial reads
        /// require it to be non-null, and it is updated from PortSelectedEvent.
        /// </summary>
        public string PortNumber { get; set; }

        /// <summary>
        /// Runs ExecuteBackToHome, which publishes a ChangeToolsView event naming the Home menu
        /// entry.
        /// </summary>
        public ICommand BackToHome { get; private set; }

        // Diagnostic Page Analog Points
        private List<AnalogObj> _userLevelAnalogObjList = new List<AnalogObj>();
        /// <summary>
        /// The two user-level lists collect every point found in _activePoints, read or write, and
        /// SetObjectReadWriteVisibility applies the current user's access to them. Placeholders are
        /// never added, so they are not passed to it and keep the Visibility false set in LoadData.
        /// </summary>
        private List<MultistateObj> _userLevelMultistateObjList = new List<MultistateObj>();
        /// <summary>
        /// Write point FANRUNTIME. It is in _analogObjList as well as the user-level list, so a
        /// HasError on it disables Save.
        /// </summary>
        public AnalogObj FanRunTime { get; set; }
        /// <summary>
        /// Write point COMP1RUNTIME, handled the same way as FanRunTime.
        /// </summary>
        public AnalogObj Compr1RunTime { get; set; }
        /// <summary>
        /// Write point COMP2RUNTIME, handled the same way as FanRunTime.
        /// </summary>
        public AnalogObj Compr2RunTime { get; set; }
        /// <summary>
        /// Read point SATEVAPTEMP. Its GID is in the polled read list, and it sits only in the
        /// user-level list, so it is neither change-tracked nor written.
        /// </summary>
        public AnalogObj SaturatedEvapTemp { get; set; }
        /// <summary>
        /// Write point FORCEPWM, included in Save's error check. calculatedPWM comes from the
        /// separate read point CALCPWM.
        /// </summary>
        public AnalogObj ForcePWM { get; set; }
        /// <summary>
        /// Read point COMPONTIMER, polled every tick. It is separate from the write timers
        /// C1MinOnTimer and C2MinOnTimer.
        /// </summary>
        public AnalogObj CompOnTimer { get; set; }
        /// <summary>
        /// Read point COMPOFFTIMER, polled. The per-compressor off timers are the write points
        /// C1MinOffTimer and C2MinOffTimer.
        /// </summary>
        public AnalogObj CompOffTimer { get; set; }
        /// <summary>
        /// Read point keyed PMPONTIMER exactly as written, and polled. MnPmpOnTm is the separate
        /// write point MINPUMPONTIME.
        /// </summary>
        public AnalogObj PumpOnTimer { get; set; }
        /// <summary>
        /// Read multistate point PUMPCMD. Its placeholder has the single state "---".
        /// </summary>
        public MultistateObj PumpCmd { get; set; }
        /// <summary>
        /// Read point SATCONDTEMP, polled every tick.
        /// </summary>
        public AnalogObj SaturatedCondTemp { get; set; }
        /// <summary>
        /// Read point STARTTIMER, polled every tick.
        /// </summary>
        public AnalogObj StartupTimer { get; set; }
        /// <summary>
        /// Write point LINEVOLTAGESP, not LOWLINEVOLTAGE; LOWLINEVOLTAGE is the read point behind
        /// LowLineVoltage.
        /// </summary>
        public AnalogObj BrownoutVoltage { get; set; }
        /// <summary>
        /// Write analog point MANUALALARMTEST. ManAlarmOverrideTm is the separate read point
        /// MANUALALARMOVRDTIMER.
        /// </summary>
        public AnalogObj ManualAlarmTest { get; set; }
        /// <summary>
        /// Write point DEFROSTTIMER. DefrostCheckDelay is the separate write point
        /// DEFROSTCHECKDELAY.
        /// </summary>
        public AnalogObj DefrostTimer { get; set; }
        /// <summary>
        /// Read multistate point REVERSINGVALVECMD, polled.
        /// </summary>
        public MultistateObj ReversingValveCmd { get; set; }
        /// <summary>
        /// Read multistate point REVERSINGVALVESTATUS, polled along with the command.
        /// </summary>
        public MultistateObj ReversingValveStatus { get; set; }
        /// <summary>
        /// Bound to ENABLEEEV only when Utilities.AppVersion equals the literal tested in LoadData;
        /// otherwise it holds a hidden placeholder.
        /// </summary>
        public AnalogObj EEV_EnableAnalog { get; set; }
        /// <summary>
        /// Bound to ENABLEEEV in every other case. After LoadData completes, only one of the two
        /// EEV enable properties is backed by the device point, and both are non-null.
        /// </summary>
        public MultistateObj EEV_EnableMultistate { get; set; }
        /// <summary>
        /// Read point VACUUMMODEOPENTIMER, polled.
        /// </summary>
        public AnalogObj VacuumModeTimer { get; set; }
        /// <summary>
        /// Write multistate point VACUUMMODEENABLE. CheckMachineState sets its ReadWrite and tests
        /// its PresentValue.
        /// </summary>
        public MultistateObj VacuumModeEnable { get; set; }
        /// <summary>
        /// Read multistate point SAVEPARAMETERS. When it is defined, its GID is also passed to
        /// every write call in this class.
        /// </summary>
        public MultistateObj SaveConfigParams { get; set; }
        /// <summary>
        /// Write point keyed PRESSSUREDIFFSP exactly as written. CalcPrsDiff is the read point
        /// CALCPRESSUREDIFF.
        /// </summary>
        public AnalogObj PrsDiffSpt { get; set; }
        /// <summary>
        /// Read point CALCPRESSUREDIFF, polled.
        /// </summary>
        public AnalogObj CalcPrsDiff { get; set; }
        /// <summary>
        /// Read point EEVPERROR. EEViErr and EEVdErr come from EEVIERROR and EEVDERROR in the same
        /// way.
        /// </summary>
        public AnalogObj EEVpErr { get; set; }
        /// <summary>
        /// Read point EEVIERROR, polled.
        /// </summary>
        public AnalogObj EEViErr { get; set; }
        /// <summary>
        /// Read point EEVDERROR, polled.
        /// </summary>
        public AnalogObj EEVdErr { get; set; }
        /// <summary>
        /// Write point EEVKP. Unlike the HGR gains, the EEV gains are edited and saved rather than
        /// polled.
        /// </summary>
        public AnalogObj EEVKp { get; set; }
        /// <summary>
        /// Write point EEVKI.
        /// </summary>
        public AnalogObj EEVKi { get; set; }
        /// <summary>
        /// Write point EEVKD.
        /// </summary>
        public AnalogObj EEVKd { get; set; }
        /// <summary>
        /// Write point EEVMIN.
        /// </summary>
        public AnalogObj EEVMin { get; set; }
        /// <summary>
        /// Write point EEVMAX.
        /// </summary>
        public AnalogObj EEVMax { get; set; }
        /// <summary>
        /// Write point EEVACCUMULATEDVALUE. The matching HGRAccum is a read point on this page.
        /// </summary>
        public AnalogObj EEVAccum { get; set; }
        /// <summary>
        /// Write point EEVCORRECTIONVALUE. The matching HGRCorr is a read point.
        /// </summary>
        public AnalogObj EEVCorr { get; set; }
        /// <summary>
        /// Read point HGRPERROR, polled.
        /// </summary>
        public AnalogObj HGRpErr { get; set; }
        /// <summary>
        /// Read point HGRIERROR, polled.
        /// </summary>
        public AnalogObj HGRiErr { get; set; }
        /// <summary>
        /// Read point HGRDERROR, polled.
        /// </summary>
        public AnalogObj HGRdErr { get; set; }
        /// <summary>
        /// Read point HGRKP. The HGR gains are in the read list, so they refresh with polling but
        /// are never written from this page.
        /// </summary>
        public AnalogObj HGRKp { get; set; }
        /// <summary>
        /// Read point HGRKI, polled.
        /// </summary>
        public AnalogObj HGRKi { get; set; }
        /// <summary>
        /// Read point HGRKD, polled.
        /// </summary>
        public AnalogObj HGRKd { get; set; }
        /// <summary>
        /// Write point HGRMIN. Of the HGR points, only HGRMIN and HGRMAX are written.
        /// </summary>
        public AnalogObj HGRMin { get; set; }
        /// <summary>
        /// Write point HGRMAX.
        /// </summary>
        public AnalogObj HGRMax { get; set; }
        /// <summary>
        /// Read point HGRACCUMULATEDVALUE, polled.
        /// </summary>
        public AnalogObj HGRAccum { get; set; }
        /// <summary>
        /// Read point HGRCORRECTIONVALUE, polled.
        /// </summary>
        public AnalogObj HGRCorr { get; set; }
        /// <summary>
        /// Write point INTERSTAGETIMER.
        /// </summary>
        public AnalogObj InterStageTime { get; set; }
        /// <summary>
        /// Write point COMP1ONTIMER.
        /// </summary>
        public AnalogObj C1MinOnTimer { get; set; }
        /// <summary>
        /// Write point COMP2ONTIMER.
        /// </summary>
        public AnalogObj C2MinOnTimer { get; set; }
        /// <summary>
        /// Write point COMP1OFFTIMER.
        /// </summary>
        public AnalogObj C1MinOffTimer { get; set; }
        /// <summary>
        /// Write point COMP2OFFTIMER.
        /// </summary>
        public AnalogObj C2MinOffTimer { get; set; }        
        /// <summary>
        /// Read point keyed "PTSAVGERAGE" exactly as written, both in the read list and in
        /// LoadData.
        /// </summary>
        public AnalogObj PTSAvg { get; set; }
        /// <summary>
        /// Read point CALCPWM, polled.
        /// </summary>
        public AnalogObj calculatedPWM { get; set; }
        /// <summary>
        /// Write point OVRDRESETDELAY.
        /// </summary>
        public AnalogObj OrResetDelay { get; set; }
        /// <summary>
        /// Read point CALCCFM, polled.
        /// </summary>
        public AnalogObj calcCFM { get; set; }
        /// <summary>
        /// Read point MINCFM, polled and never written.
        /// </summary>
        public AnalogObj minCFM { get; set; }
        /// <summary>
        /// Read multistate point PREVIOUSMSM. prev2MSM to prev4MSM map to SECONDPREVIOUSMSM,
        /// THIRDPREVIOUSMSM and FOURTHPREVIOUSMSM, in that order.
        /// </summary>
        public MultistateObj prev1MSM { get; set; }
        public MultistateObj prev2MSM { get; set; }
        public MultistateObj prev3MSM { get; set; }
        public MultistateObj prev4MSM { get; set; }
        /// <summary>
        /// Write point ALARMCHECKDELAY.
        /// </summary>
        public AnalogObj alarmCheckDelay { get; set; }
        /// <summary>
        /// Write point REMAININGLOCKOUTTIME. Because it is in the write list, it is read at
        /// start-up, on connect and on refresh, but not by the polling timer.
        /// </summary>
        public AnalogObj LockoutTime { get; set; }        
        /// <summary>
        /// Write point SDFILENUMBER.
        /// </summary>
        public AnalogObj ConfigFileNumb { get; set; }
        /// <summary>
        /// Read point LOWLINEVOLTAGE, polled; compare BrownoutVoltage.
        /// </summary>
        public AnalogObj LowLineVoltage { get; set; }
        /// <summary>
        /// Read point MANUALALARMOVRDTIMER, polled.
        /// </summary>
        public AnalogObj ManAlarmOverrideTm { get; set; }
        /// <summary>
        /// Read multistate point SDSTATUS, the first name in the polled list.
        /// </summary>
        public MultistateObj SDStatus { get; set; }
        /// <summary>
        /// Read multistate point INTERNALSCHEDULE.
        /// </summary>
        public MultistateObj IntSched { get; set; }
        /// <summary>
        /// Write multistate point OVRDALARM, change-tracked through _multistateObjList.
        /// </summary>
        public MultistateObj OverrideAlarm { get; set; }
        /// <summary>
        /// Write multistate point TENANTOVRDRESETALARM.
        /// </summary>
        public MultistateObj TenantOverrideResetAlarm { get; set; }        
        /// <summary>
        /// Write point LOCALSPSHIFT.
        /// </summary>
        public AnalogObj SetpointShift { get; set; }
        /// <summary>
        /// Read point EEVMANUAL, polled.
        /// </summary>
        public AnalogObj EEVManualMode { get; set; }
        /// <summary>
        /// Read point HGRMANUAL, polled.
        /// </summary>
        public AnalogObj HGRManualMode { get; set; }
        /// <summary>
        /// Write point MINUNITOFFTIME.
        /// </summary>
        public AnalogObj UnitMinOffTime { get; set; }
        /// <summary>
        /// Write multistate point APPLICATIONDEFAULTS, the first entry LoadData adds to
        /// _multistateObjList.
        /// </summary>
        public MultistateObj ApplicationDefaults { get; set; }
        /// <summary>
        /// Write analog point ALARMENABLE.
        /// </summary>
        public AnalogObj alarmEnables { get; set; }
        /// <summary>
        /// Read point ALARMOUT, polled.
        /// </summary>
        public AnalogObj alarmOutput { get; set; }
        /// <summary>
        /// Write multistate point FACTORYCONFIGCMD. FactoryConfigString holds the string that is
        /// fetched separately.
        /// </summary>
        public MultistateObj FactoryConfigStrCmd { get; set; }
        /// <summary>
        /// Write point MINCHANGEOVERDELTA.
        /// </summary>
        public AnalogObj MinChgOverDelta { get; set; }
        /// <summary>
        /// Write point MAXCHANGEOVERDELTA.
        /// </summary>
        public AnalogObj MaxChgOverDelta { get; set; }
        /// <summary>
        /// Write multistate point RUNTIMERESETS.
        /// </summary>
        public MultistateObj timerResets { get; set; }        
        /// <summary>
        /// Write point COMP1STARTS.
        /// </summary>
        public AnalogObj comp1Starts { get; set; }
        /// <summary>
        /// Write point COMP2STARTS.
        /// </summary>
        public AnalogObj comp2Starts { get; set; }
        /// <summary>
        /// HiCondTSp through LCTDehumDB1 are write points bound in LoadData to HIGHCONDTEMPSP,
        /// LOWCONDTEMPSP, HIGHEVAPTEMPSP, LOWEVAPTEMPSP, MINPUMPONTIME, MAXSRTSP, HIGHDRTSP,
        /// COMPSHUTDOWNPRESSURE, DATCOOLINGDB, DATHEATINGDB, DEHUMIDLCTDB, REHEATDB, LCTCOOLINGSP1,
        /// DATHEATINGSP1, LCTLOWLIMIT and LCTDEHUMIDDB1, in declaration order.
        /// </summary>
        public AnalogObj HiCondTSp { get; set; }
        public AnalogObj LoCondTSp { get; set; }
        public AnalogObj HiEvapTSp { get; set; }
        public AnalogObj LoEvapTSp { get; set; }
        public AnalogObj MnPmpOnTm { get; set; }
        public AnalogObj MaxSRTSp { get; set; }
        public AnalogObj HiDRTSetpt { get; set; }
        public AnalogObj CmpSDpsi { get; set; }
        public AnalogObj DATClDb { get; set; }
        public AnalogObj DATHtDb { get; set; }
        public AnalogObj DehumLCTDb { get; set; }
        public AnalogObj ReheatDb { get; set; }
        public AnalogObj LCTClgSp1 { get; set; }
        public AnalogObj DATHtgSp1 { get; set; }
        public AnalogObj LCTLowLim { get; set; }
        public AnalogObj LCTDehumDB1 { get; set; }
        /// <summary>
        /// Status string FACTORYCONFIGSTRING, kept in _stringObjList. It is fetched with
        /// GetGIDAsync instead of the numeric reads, and its placeholder shows "---".
        /// </summary>
        public StringObj FactoryConfigString { get; set; }
        /// <summary>
        /// ProductType through FanConfig are write multistate points. Where the property name
        /// differs from its key: ProductType is PRODUCTCATEGORY, Configuration CONFIGTYPE,
        /// ReturnDischargeAirType RATDATTYPE, WaterCoilType COILTYPE, PreheatOptions PREHEATOPTION,
        /// FilterRackOptions FILTERRACKOPTION, Transformer TRANSFORMERTYPE, CorrosionProtection
        /// CORROSIONTYPE, UnitSize UNITTYPE and FanConfig FANTYPE.
        /// </summary>
        public MultistateObj ProductType { get; set; }
        public MultistateObj ModelType { get; set; }
        public MultistateObj Configuration { get; set; }
        public MultistateObj VoltageType { get; set; }
        public MultistateObj VintageType { get; set; }
        public MultistateObj ReturnDischargeAirType { get; set; }
        public MultistateObj WaterCoilType { get; set; }
        public MultistateObj SoundPackage { get; set; }
        public MultistateObj PreheatOptions { get; set; }
        public MultistateObj FilterRackOptions { get; set; }
        public MultistateObj ControlOption2 { get; set; }
        public MultistateObj ControlOption1 { get; set; }
        public MultistateObj StdSpecial { get; set; }
        public MultistateObj Transformer { get; set; }
        public MultistateObj CorrosionProtection { get; set; }
        public MultistateObj DisconnectSwitch { get; set; }
        public MultistateObj ExtendedWarranty { get; set; }
        public MultistateObj UnitSize { get; set; }
        public MultistateObj FanConfig { get; set; }
        /// <summary>
        /// Write point DEFROSTCHECKDELAY, the last analog write point LoadData binds.
        /// </summary>
        public AnalogObj DefrostCheckDelay { get; set; }

        #region Expander states

        /// <summary>
        /// Each isExpanderN setter does nothing when the value is unchanged, so repeated binding
        /// updates cause no extra writes. Otherwise it stores the state and raises PropertyChanged.
        /// isExpander2 to isExpander9 follow the same pattern, each with its own key.
        /// </summary>
        public bool isExpander1
        {
            get { return _isExpanded1; }
            set
            {
                if (_isExpanded1 != value)
                {
                    _isExpanded1 = value;
                    // Saved before PropertyChanged is raised, under the same view and expander
                    // keys the constructor reads back.
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander1", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander2", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander3", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander4", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander5", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander6", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander7", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander8", value);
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
                    App.ExpanderStateService.SetState("DW_DiagnosticView", "Expander9", value);
                    OnPropertyChanged(nameof(isExpander9));
                }
            }
        }

        #endregion

        // Create the list of Diagnostic datapoints
        private readonly List<string> _readDataPoints = new List<string>()
        {
           "SDSTATUS", // Shut Down Status
           "SAVEPARAMETERS", // Save Config Params command
           "SATEVAPTEMP", "COMPONTIMER", "COMPOFFTIMER", "PMPONTIMER", "PUMPCMD", "SATCONDTEMP", "STARTTIMER", "REVERSINGVALVECMD", "REVERSINGVALVESTATUS", "ENABLEEEV",
           "CALCPRESSUREDIFF", "EEVPERROR", "EEVIERROR", "EEVDERROR", "HGRPERROR", "HGRIERROR", "HGRDERROR", "HGRKP", "HGRKI", "HGRKD", "HGRACCUMULATEDVALUE",
           "HGRCORRECTIONVALUE", "PTSAVGERAGE", "CALCPWM", "CALCCFM", "MINCFM", "PREVIOUSMSM", "SECONDPREVIOUSMSM", "THIRDPREVIOUSMSM", "FOURTHPREVIOUSMSM",
           "LOWLINEVOLTAGE", "MANUALALARMOVRDTIMER", "INTERNALSCHEDULE", "EEVMANUAL", "HGRMANUAL", "ALARMOUT", "VACUUMMODEOPENTIMER",
        };

        /// <summary>
        /// Names of the points this page can edit. Unlike _readDataPoints, they are not re-read by
        /// the polling timer, and a save sends the whole set. The strings are lookup keys and must
        /// match the keys used in LoadData exactly as written.
        /// </summary>
        private readonly List<string> _writeDataPoints = new List<string>()
        {
             "FANRUNTIME", "COMP1RUNTIME", "COMP2RUNTIME", "FORCEPWM", "EXTENDEDWARRANTY", "DISCONNECTSWITCH", "CORROSIONTYPE", "TRANSFORMERTYPE", "STDSPECIAL",
             "CONTROLOPTION2", "FILTERRACKOPTION", "PREHEATOPTION", "SOUNDPACKAGE", "CONTROLOPTION1", "UNITTYPE", "FANTYPE", "COILTYPE", "RATDATTYPE", "VINTAGETYPE",
             "VOLTAGETYPE", "CONFIGTYPE", "MODELTYPE", "PRODUCTCATEGORY", "LINEVOLTAGESP", "MANUALALARMTEST", "DEFROSTTIMER", "PRESSSUREDIFFSP", "EEVKP", "EEVKI",
             "EEVKD", "EEVMIN", "EEVMAX", "EEVACCUMULATEDVALUE", "EEVCORRECTIONVALUE", "HGRMIN", "HGRMAX", "OVRDRESETDELAY", "ALARMCHECKDELAY", "REMAININGLOCKOUTTIME",
             "SDFILENUMBER", "LOCALSPSHIFT", "MINUNITOFFTIME", "ALARMENABLE", "MINCHANGEOVERDELTA", "MAXCHANGEOVERDELTA", "COMP1STARTS", "COMP2STARTS",
             "HIGHCONDTEMPSP", "LOWCONDTEMPSP", "LOWEVAPTEMPSP", "HIGHEVAPTEMPSP", "MINPUMPONTIME", "HIGHDRTSP", "MAXSRTSP", "COMPSHUTDOWNPRESSURE", "DATCOOLINGDB",
             "DATHEATINGDB", "DEHUMIDLCTDB", "REHEATDB", "LCTCOOLINGSP1", "DATHEATINGSP1", "LCTLOWLIMIT", "LCTDEHUMIDDB1", "OVRDALARM", "TENANTOVRDRESETALARM",
             "APPLICATIONDEFAULTS", "FACTORYCONFIGCMD", "RUNTIMERESETS", "INTERSTAGETIMER", "COMP1ONTIMER", "COMP2ONTIMER", "COMP1OFFTIMER", "COMP2OFFTIMER",
             "VACUUMMODEENABLE", "DEFROSTCHECKDELAY",
        };

        /// <summary>
        /// Status points are resolved into _activePoints but never polled as a list. UNITSTATE and
        /// KEYPADUNITCMD feed CheckMachineState, and FACTORYCONFIGSTRING is fetched on its own
        /// through GetGIDAsync.
        /// </summary>
        private readonly List<string> _statusPoints = new List<string>()
        {
            "UNITSTATE", "KEYPADUNITCMD", "FACTORYCONFIGSTRING"
        };

        /// <summary>
        /// Wires things up in a fixed order: expander state, event subscriptions, commands, point
        /// lists, LoadData, the Dashboard, visibility, a machine-state check, the polling timer,
        /// and last the first reads for a connected device in the Application state. A null
        /// portNumber skips those initial reads.
        /// </summary>
        public DW_DiagnosticViewModel(IDeviceDataService deviceDataService,
                                    ISerialCommsDataService serialCommsDataService,
                                    IMessageDialogService messageDialogService,
                                    IEventAggregator eventAggregator,
                                    UsbSerialComms serialPort,
                                    string portNumber)
                                : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            // Kept so that every request below goes through the connection passed in.
            _usbSerialComms = serialPort;
            PortNumber = portNumber;

            BackToHome = new DelegateCommand(ExecuteBackToHome);

            String view = "DW_DiagnosticView";
            // Assigns the backing fields directly instead of the isExpanderN setters, so restoring
            // the saved layout does not write it straight back or raise PropertyChanged.
            _isExpanded1 = App.ExpanderStateService.GetState(view, "Expander1");
            _isExpanded2 = App.ExpanderStateService.GetState(view, "Expander2");
            _isExpanded3 = App.ExpanderStateService.GetState(view, "Expander3");
            _isExpanded4 = App.ExpanderStateService.GetState(view, "Expander4");
            _isExpanded5 = App.ExpanderStateService.GetState(view, "Expander5");
            _isExpanded6 = App.ExpanderStateService.GetState(view, "Expander6");
            _isExpanded7 = App.ExpanderStateService.GetState(view, "Expander7");
            _isExpanded8 = App.ExpanderStateService.GetState(view, "Expander8");
            _isExpanded9 = App.ExpanderStateService.GetState(view, "Expander9");

            // Six aggregator subscriptions, all undone in Dispose. ReadDone drives the
            // load-and-poll cycle through OnReadDone.
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Subscribe(OnSignOut);
            _eventAggregator.GetEvent<WriteDone>().Subscribe(OnWriteDone);

            // Assigned here because the HasChanges setter casts SaveCommand to DelegateCommand on
            // every assignment.
            SaveCommand = new DelegateCommand(OnSaveExecute, OnSaveCanExecute);

            RefreshCommand = new DelegateCommand(OnRefreshExecute, OnRefreshCanExecute);

            // Both lists are resolved before LoadData, because LoadData and the reads below look
            // names up in _activePoints. The returned GID lists are what the reads and writes
            // send.
            _gidPointsToRead = CreatePointList(_readDataPoints, ref _activePoints);
            _gidPointsToWrite = CreatePointList(_writeDataPoints, ref _activePoints);
            // Only the _activePoints entries matter for the status points, so the returned list is
            // discarded.
            CreatePointList(_statusPoints, ref _activePoints);

            // Fills every bound property, real or placeholder, before SetObjectReadWriteVisibility
            // reads the user-level lists.
            LoadData();

            InitialLoadCheck("Diagnostics");
            // Built with the same services and serial instance, and disposed together with this
            // view model.
            Dashboard = new DW_StatusViewModel(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator, serialPort, portNumber);

            // Applies CurrentUser's access to the lists LoadData filled. OnSignOut repeats this
            // call.
            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _userLevelMultistateObjList, _stringObjList);

            // Synchronous Polling -- Check the machine state when the user navigates to this page
            CheckMachineState();

            // Polling timer will poll and read points
            pollingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) }; // Polling interval 1000ms
            // Ticks run on the dispatcher thread. The timer is not started here; OnReadDone starts
            // it once the first read cycle has been counted.
            pollingTimer.Tick += OnTimerTick;

            // The initial reads need a known port, a connected link and a device in the
            // Application state. Otherwise the first reads come from OnConnected.
            if (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                // Worked count: with FACTORYCONFIGSTRING, three requests go out and the count
                // starts at 2. The first two matching ReadDone events take it to 1 and then 0, and
                // the third triggers the load in OnReadDone. Without it, the count drops to 1
                // below for the two remaining requests.
                _readCount = 2;
                // Do a one time factoryconfigstr GID Read
                if(_activePoints.ContainsKey("FACTORYCONFIGSTRING"))
                {
                    // Sent on the thread pool and not awaited, so the requests may finish in any
                    // order. OnReadDone counts the replies and does not tell them apart.
                    _ = Task.Run(() => _usbSerialComms.GetGIDAsync(_activePoints["FACTORYCONFIGSTRING"], 0, GetType().Name));
                }
                else
                {
                    _readCount--;
                }
                
                // Both the read and write lists are requested at start-up, so each bound point has
                // a device value before the first poll.
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name));
                _ = Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name));
            }
        }

        /// <summary>
        /// Looks each name up in _activePoints for its GID and fetches the point object from the
        /// device data service. Defined read points go only into the user-level lists; defined
        /// write points also go into _analogObjList or _multistateObjList, which feed Save's error
        /// check and value-change tracking. Undefined names get a hidden placeholder, so the view
        /// always binds to an object. An exception stops the sequence and leaves the properties not
        /// yet reached null.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Diagnostic Page 
                if (_activePoints.ContainsKey("CALCPWM"))
                {
                    // The GID is passed in string form, which is the form all the Get*Obj calls
                    // here take.
                    calculatedPWM = _deviceDataService.GetAnalogObj(_activePoints["CALCPWM"].ToString());
                    _userLevelAnalogObjList.Add(calculatedPWM);
                }
                else
                {
                    // If the point is not available/defined, create a temporary point with default visibility set to false
                    //  This will ensure that the UI does not display partial or misleading data
                    calculatedPWM = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CALCCFM"))
                {
                    calcCFM = _deviceDataService.GetAnalogObj(_activePoints["CALCCFM"].ToString());
                    _userLevelAnalogObjList.Add(calcCFM);
                }
                else
                {
                    calcCFM = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MINCFM"))
                {
                    minCFM = _deviceDataService.GetAnalogObj(_activePoints["MINCFM"].ToString());
                    _userLevelAnalogObjList.Add(minCFM);
                }
                else
                {
                    minCFM = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LOWLINEVOLTAGE"))
                {
                    LowLineVoltage = _deviceDataService.GetAnalogObj(_activePoints["LOWLINEVOLTAGE"].ToString());
                    _userLevelAnalogObjList.Add(LowLineVoltage);
                }
                else
                {
                    LowLineVoltage = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MANUALALARMOVRDTIMER"))
                {
                    ManAlarmOverrideTm = _deviceDataService.GetAnalogObj(_activePoints["MANUALALARMOVRDTIMER"].ToString());
                    _userLevelAnalogObjList.Add(ManAlarmOverrideTm);
                }
                else
                {
                    ManAlarmOverrideTm = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ALARMOUT"))
                {
                    alarmOutput = _deviceDataService.GetAnalogObj(_activePoints["ALARMOUT"].ToString());
                    _userLevelAnalogObjList.Add(alarmOutput);
                }
                else
                {
                    alarmOutput = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRPERROR"))
                {
                    HGRpErr = _deviceDataService.GetAnalogObj(_activePoints["HGRPERROR"].ToString());
                    _userLevelAnalogObjList.Add(HGRpErr);
                }
                else
                {
                    HGRpErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRIERROR"))
                {
                    HGRiErr = _deviceDataService.GetAnalogObj(_activePoints["HGRIERROR"].ToString());
                    _userLevelAnalogObjList.Add(HGRiErr);
                }
                else
                {
                    HGRiErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRDERROR"))
                {
                    HGRdErr = _deviceDataService.GetAnalogObj(_activePoints["HGRDERROR"].ToString());
                    _userLevelAnalogObjList.Add(HGRdErr);
                }
                else
                {
                    HGRdErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRKP"))
                {
                    HGRKp = _deviceDataService.GetAnalogObj(_activePoints["HGRKP"].ToString());
                    _userLevelAnalogObjList.Add(HGRKp);
                }
                else
                {
                    HGRKp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRKI"))
                {
                    HGRKi = _deviceDataService.GetAnalogObj(_activePoints["HGRKI"].ToString());
                    _userLevelAnalogObjList.Add(HGRKi);
                }
                else
                {
                    HGRKi = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRKD"))
                {
                    HGRKd = _deviceDataService.GetAnalogObj(_activePoints["HGRKD"].ToString());
                    _userLevelAnalogObjList.Add(HGRKd);
                }
                else
                {
                    HGRKd = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRACCUMULATEDVALUE"))
                {
                    HGRAccum = _deviceDataService.GetAnalogObj(_activePoints["HGRACCUMULATEDVALUE"].ToString());
                    _userLevelAnalogObjList.Add(HGRAccum);
                }
                else
                {
                    HGRAccum = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRCORRECTIONVALUE"))
                {
                    HGRCorr = _deviceDataService.GetAnalogObj(_activePoints["HGRCORRECTIONVALUE"].ToString());
                    _userLevelAnalogObjList.Add(HGRCorr);
                }
                else
                {
                    HGRCorr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRMANUAL"))
                {
                    HGRManualMode = _deviceDataService.GetAnalogObj(_activePoints["HGRMANUAL"].ToString());
                    _userLevelAnalogObjList.Add(HGRManualMode);
                }
                else
                {
                    HGRManualMode = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("VACUUMMODEOPENTIMER"))
                {
                    VacuumModeTimer = _deviceDataService.GetAnalogObj(_activePoints["VACUUMMODEOPENTIMER"].ToString());
                    _userLevelAnalogObjList.Add(VacuumModeTimer);
                }
                else
                {
                    VacuumModeTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("STARTTIMER"))
                {
                    StartupTimer = _deviceDataService.GetAnalogObj(_activePoints["STARTTIMER"].ToString());
                    _userLevelAnalogObjList.Add(StartupTimer);
                }
                else
                {
                    StartupTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SATEVAPTEMP"))
                {
                    SaturatedEvapTemp = _deviceDataService.GetAnalogObj(_activePoints["SATEVAPTEMP"].ToString());
                    _userLevelAnalogObjList.Add(SaturatedEvapTemp);
                }
                else
                {
                    SaturatedEvapTemp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMPONTIMER"))
                {
                    CompOnTimer = _deviceDataService.GetAnalogObj(_activePoints["COMPONTIMER"].ToString());
                    _userLevelAnalogObjList.Add(CompOnTimer);
                }
                else
                {
                    CompOnTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMPOFFTIMER"))
                {
                    CompOffTimer = _deviceDataService.GetAnalogObj(_activePoints["COMPOFFTIMER"].ToString());
                    _userLevelAnalogObjList.Add(CompOffTimer);
                }
                else
                {
                    CompOffTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PMPONTIMER"))
                {
                    PumpOnTimer = _deviceDataService.GetAnalogObj(_activePoints["PMPONTIMER"].ToString());
                    _userLevelAnalogObjList.Add(PumpOnTimer);
                }
                else
                {
                    PumpOnTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SATCONDTEMP"))
                {
                    SaturatedCondTemp = _deviceDataService.GetAnalogObj(_activePoints["SATCONDTEMP"].ToString());
                    _userLevelAnalogObjList.Add(SaturatedCondTemp);
                }
                else
                {
                    SaturatedCondTemp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PTSAVGERAGE"))
                {
                    PTSAvg = _deviceDataService.GetAnalogObj(_activePoints["PTSAVGERAGE"].ToString());
                    _userLevelAnalogObjList.Add(PTSAvg);
                }
                else
                {
                    PTSAvg = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                // This literal comparison decides how ENABLEEEV is typed: analog when AppVersion
                // matches, multistate otherwise. The other property always gets a hidden
                // placeholder, so both bindings resolve.
                if (Utilities.AppVersion == "01.00.00")
                {
                    if (_activePoints.ContainsKey("ENABLEEEV"))
                    {
                        EEV_EnableAnalog = _deviceDataService.GetAnalogObj(_activePoints["ENABLEEEV"].ToString());
                        _userLevelAnalogObjList.Add(EEV_EnableAnalog);
                    }
                    else
                    {
                        EEV_EnableAnalog = new AnalogObj()
                        {
                            PresentValue = "0",
                            EnglishUnits = "",
                            Visibility = false
                        };
                    }

                    // Placeholder for the multistate binding, which this branch leaves unused.
                    EEV_EnableMultistate = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                else
                {
                    if (_activePoints.ContainsKey("ENABLEEEV"))
                    {
                        EEV_EnableMultistate = _deviceDataService.GetMultistateObj(_activePoints["ENABLEEEV"].ToString());
                        _userLevelMultistateObjList.Add(EEV_EnableMultistate);
                    }
                    else
                    {
                        EEV_EnableMultistate = new MultistateObj()
                        {
                            PresentValue = "0",
                            States = new List<string> { "---" },
                            Visibility = false
                        };
                    }

                    // Placeholder for the analog binding, which this branch leaves unused.
                    EEV_EnableAnalog = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("CALCPRESSUREDIFF"))
                {
                    CalcPrsDiff = _deviceDataService.GetAnalogObj(_activePoints["CALCPRESSUREDIFF"].ToString());
                    _userLevelAnalogObjList.Add(CalcPrsDiff);
                }
                else
                {
                    CalcPrsDiff = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVPERROR"))
                {
                    EEVpErr = _deviceDataService.GetAnalogObj(_activePoints["EEVPERROR"].ToString());
                    _userLevelAnalogObjList.Add(EEVpErr);
                }
                else
                {
                    EEVpErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVIERROR"))
                {
                    EEViErr = _deviceDataService.GetAnalogObj(_activePoints["EEVIERROR"].ToString());
                    _userLevelAnalogObjList.Add(EEViErr);
                }
                else
                {
                    EEViErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVDERROR"))
                {
                    EEVdErr = _deviceDataService.GetAnalogObj(_activePoints["EEVDERROR"].ToString());
                    _userLevelAnalogObjList.Add(EEVdErr);
                }
                else
                {
                    EEVdErr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVMANUAL"))
                {
                    EEVManualMode = _deviceDataService.GetAnalogObj(_activePoints["EEVMANUAL"].ToString());
                    _userLevelAnalogObjList.Add(EEVManualMode);
                }
                else
                {
                    EEVManualMode = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                //prev#MSM
                if (_activePoints.ContainsKey("PREVIOUSMSM"))
                {
                    // The four previous-state points are read multistate points, so they only join
                    // the user-level list.
                    prev1MSM = _deviceDataService.GetMultistateObj(_activePoints["PREVIOUSMSM"].ToString());
                    _userLevelMultistateObjList.Add(prev1MSM);
                }
                else
                {
                    prev1MSM = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SECONDPREVIOUSMSM"))
                {
                    prev2MSM = _deviceDataService.GetMultistateObj(_activePoints["SECONDPREVIOUSMSM"].ToString());
                    _userLevelMultistateObjList.Add(prev2MSM);
                }
                else
                {
                    prev2MSM = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("THIRDPREVIOUSMSM"))
                {
                    prev3MSM = _deviceDataService.GetMultistateObj(_activePoints["THIRDPREVIOUSMSM"].ToString());
                    _userLevelMultistateObjList.Add(prev3MSM);
                }
                else
                {
                    prev3MSM = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FOURTHPREVIOUSMSM"))
                {
                    prev4MSM = _deviceDataService.GetMultistateObj(_activePoints["FOURTHPREVIOUSMSM"].ToString());
                    _userLevelMultistateObjList.Add(prev4MSM);
                }
                else
                {
                    prev4MSM = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                // SAVEPARAMETERS is in the read list, yet when it is defined its GID is also
                // passed to WriteNumericValueAsync by OnSaveExecute and Dispose.
                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                {
                    SaveConfigParams = _deviceDataService.GetMultistateObj(_activePoints["SAVEPARAMETERS"].ToString());
                    _userLevelMultistateObjList.Add(SaveConfigParams);
                }
                else
                {
                    SaveConfigParams = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("INTERNALSCHEDULE"))
                {
                    IntSched = _deviceDataService.GetMultistateObj(_activePoints["INTERNALSCHEDULE"].ToString());
                    _userLevelMultistateObjList.Add(IntSched);
                }
                else
                {
                    IntSched = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SDSTATUS"))
                {
                    SDStatus = _deviceDataService.GetMultistateObj(_activePoints["SDSTATUS"].ToString());
                    _userLevelMultistateObjList.Add(SDStatus);
                }
                else
                {
                    SDStatus = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("REVERSINGVALVECMD"))
                {
                    ReversingValveCmd = _deviceDataService.GetMultistateObj(_activePoints["REVERSINGVALVECMD"].ToString());
                    _userLevelMultistateObjList.Add(ReversingValveCmd);
                }
                else
                {
                    ReversingValveCmd = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("REVERSINGVALVESTATUS"))
                {
                    ReversingValveStatus = _deviceDataService.GetMultistateObj(_activePoints["REVERSINGVALVESTATUS"].ToString());
                    _userLevelMultistateObjList.Add(ReversingValveStatus);
                }
                else
                {
                    ReversingValveStatus = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PUMPCMD"))
                {
                    PumpCmd = _deviceDataService.GetMultistateObj(_activePoints["PUMPCMD"].ToString());
                    _userLevelMultistateObjList.Add(PumpCmd);
                }
                else
                {
                    PumpCmd = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                // Status
                if (_activePoints.ContainsKey("FACTORYCONFIGSTRING"))
                {
                    // The string point goes into the base _stringObjList, which is also handed to
                    // SetObjectReadWriteVisibility.
                    FactoryConfigString = _deviceDataService.GetStringObj(_activePoints["FACTORYCONFIGSTRING"].ToString());
                    _stringObjList.Add(FactoryConfigString);
                }
                else
                {
                    FactoryConfigString = new StringObj()
                    {
                        PresentValue = "---",
                        Visibility = false
                    };
                }

                // Diagnostic Write
                if (_activePoints.ContainsKey("FANRUNTIME"))
                {
                    FanRunTime = _deviceDataService.GetAnalogObj(_activePoints["FANRUNTIME"].ToString());
                    // Adding a write point to _analogObjList puts it in OnSaveCanExecute's error
                    // scan and in the value-change subscription set up by OnReadDone.
                    _analogObjList.Add(FanRunTime);
                    _userLevelAnalogObjList.Add(FanRunTime);
                }
                else
                {
                    // If write point is not available/defined, create a temporary point with default visibility set to false
                    //  This will ensure that the UI does not display partial or misleading data
                    FanRunTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMP1RUNTIME"))
                {
                    Compr1RunTime = _deviceDataService.GetAnalogObj(_activePoints["COMP1RUNTIME"].ToString());
                    _analogObjList.Add(Compr1RunTime);
                    _userLevelAnalogObjList.Add(Compr1RunTime);
                }
                else
                {
                    Compr1RunTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("COMP2RUNTIME"))
                {
                    Compr2RunTime = _deviceDataService.GetAnalogObj(_activePoints["COMP2RUNTIME"].ToString());
                    _analogObjList.Add(Compr2RunTime);
                    _userLevelAnalogObjList.Add(Compr2RunTime);
                }
                else
                {
                    Compr2RunTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FORCEPWM"))
                {
                    ForcePWM = _deviceDataService.GetAnalogObj(_activePoints["FORCEPWM"].ToString());
                    _analogObjList.Add(ForcePWM);
                    _userLevelAnalogObjList.Add(ForcePWM);
                }
                else
                {
                    ForcePWM = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LINEVOLTAGESP"))
                {
                    // BrownoutVoltage is keyed LINEVOLTAGESP.
                    BrownoutVoltage = _deviceDataService.GetAnalogObj(_activePoints["LINEVOLTAGESP"].ToString());
                    _analogObjList.Add(BrownoutVoltage);
                    _userLevelAnalogObjList.Add(BrownoutVoltage);
                }
                else
                {
                    BrownoutVoltage = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MANUALALARMTEST"))
                {
                    ManualAlarmTest = _deviceDataService.GetAnalogObj(_activePoints["MANUALALARMTEST"].ToString());
                    _analogObjList.Add(ManualAlarmTest);
                    _userLevelAnalogObjList.Add(ManualAlarmTest);
                }
                else
                {
                    ManualAlarmTest = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DEFROSTTIMER"))
                {
                    DefrostTimer = _deviceDataService.GetAnalogObj(_activePoints["DEFROSTTIMER"].ToString());
                    _analogObjList.Add(DefrostTimer);
                    _userLevelAnalogObjList.Add(DefrostTimer);
                }
                else
                {
                    DefrostTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PRESSSUREDIFFSP"))
                {
                    PrsDiffSpt = _deviceDataService.GetAnalogObj(_activePoints["PRESSSUREDIFFSP"].ToString());
                    _analogObjList.Add(PrsDiffSpt);
                    _userLevelAnalogObjList.Add(PrsDiffSpt);
                }
                else
                {
                    PrsDiffSpt = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKP"))
                {
                    EEVKp = _deviceDataService.GetAnalogObj(_activePoints["EEVKP"].ToString());
                    _analogObjList.Add(EEVKp);
                    _userLevelAnalogObjList.Add(EEVKp);
                }
                else
                {
                    EEVKp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKI"))
                {
                    EEVKi = _deviceDataService.GetAnalogObj(_activePoints["EEVKI"].ToString());
                    _analogObjList.Add(EEVKi);
                    _userLevelAnalogObjList.Add(EEVKi);
                }
                else
                {
                    EEVKi = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVKD"))
                {
                    EEVKd = _deviceDataService.GetAnalogObj(_activePoints["EEVKD"].ToString());
                    _analogObjList.Add(EEVKd);
                    _userLevelAnalogObjList.Add(EEVKd);
                }
                else
                {
                    EEVKd = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVMIN"))
                {
                    EEVMin = _deviceDataService.GetAnalogObj(_activePoints["EEVMIN"].ToString());
                    _analogObjList.Add(EEVMin);
                    _userLevelAnalogObjList.Add(EEVMin);
                }
                else
                {
                    EEVMin = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVMAX"))
                {
                    EEVMax = _deviceDataService.GetAnalogObj(_activePoints["EEVMAX"].ToString());
                    _analogObjList.Add(EEVMax);
                    _userLevelAnalogObjList.Add(EEVMax);
                }
                else
                {
                    EEVMax = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVACCUMULATEDVALUE"))
                {
                    EEVAccum = _deviceDataService.GetAnalogObj(_activePoints["EEVACCUMULATEDVALUE"].ToString());
                    _analogObjList.Add(EEVAccum);
                    _userLevelAnalogObjList.Add(EEVAccum);
                }
                else
                {
                    EEVAccum = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("EEVCORRECTIONVALUE"))
                {
                    EEVCorr = _deviceDataService.GetAnalogObj(_activePoints["EEVCORRECTIONVALUE"].ToString());
                    _analogObjList.Add(EEVCorr);
                    _userLevelAnalogObjList.Add(EEVCorr);
                }
                else
                {
                    EEVCorr = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRMIN"))
                {
                    HGRMin = _deviceDataService.GetAnalogObj(_activePoints["HGRMIN"].ToString());
                    _analogObjList.Add(HGRMin);
                    _userLevelAnalogObjList.Add(HGRMin);
                }
                else
                {
                    HGRMin = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HGRMAX"))
                {
                    HGRMax = _deviceDataService.GetAnalogObj(_activePoints["HGRMAX"].ToString());
                    _analogObjList.Add(HGRMax);
                    _userLevelAnalogObjList.Add(HGRMax);
                }
                else
                {
                    HGRMax = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("INTERSTAGETIMER"))
                {
                    InterStageTime = _deviceDataService.GetAnalogObj(_activePoints["INTERSTAGETIMER"].ToString());
                    _analogObjList.Add(InterStageTime);
                    _userLevelAnalogObjList.Add(InterStageTime);
                }
                else
                {
                    InterStageTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMP1ONTIMER"))
                {
                    C1MinOnTimer = _deviceDataService.GetAnalogObj(_activePoints["COMP1ONTIMER"].ToString());
                    _analogObjList.Add(C1MinOnTimer);
                    _userLevelAnalogObjList.Add(C1MinOnTimer);
                }
                else
                {
                    C1MinOnTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("COMP2ONTIMER"))
                {
                    C2MinOnTimer = _deviceDataService.GetAnalogObj(_activePoints["COMP2ONTIMER"].ToString());
                    _analogObjList.Add(C2MinOnTimer);
                    _userLevelAnalogObjList.Add(C2MinOnTimer);
                }
                else
                {
                    C2MinOnTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMP1OFFTIMER"))
                {
                    C1MinOffTimer = _deviceDataService.GetAnalogObj(_activePoints["COMP1OFFTIMER"].ToString());
                    _analogObjList.Add(C1MinOffTimer);
                    _userLevelAnalogObjList.Add(C1MinOffTimer);
                }
                else
                {
                    C1MinOffTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("COMP2OFFTIMER"))
                {
                    C2MinOffTimer = _deviceDataService.GetAnalogObj(_activePoints["COMP2OFFTIMER"].ToString());
                    _analogObjList.Add(C2MinOffTimer);
                    _userLevelAnalogObjList.Add(C2MinOffTimer);
                }
                else
                {
                    C2MinOffTimer = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OVRDRESETDELAY"))
                {
                    OrResetDelay = _deviceDataService.GetAnalogObj(_activePoints["OVRDRESETDELAY"].ToString());
                    _analogObjList.Add(OrResetDelay);
                    _userLevelAnalogObjList.Add(OrResetDelay);
                }
                else
                {
                    OrResetDelay = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ALARMCHECKDELAY"))
                {
                    alarmCheckDelay = _deviceDataService.GetAnalogObj(_activePoints["ALARMCHECKDELAY"].ToString());
                    _analogObjList.Add(alarmCheckDelay);
                    _userLevelAnalogObjList.Add(alarmCheckDelay);
                }
                else
                {
                    alarmCheckDelay = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("REMAININGLOCKOUTTIME"))
                {
                    LockoutTime = _deviceDataService.GetAnalogObj(_activePoints["REMAININGLOCKOUTTIME"].ToString());
                    _analogObjList.Add(LockoutTime);
                    _userLevelAnalogObjList.Add(LockoutTime);
                }
                else
                {
                    LockoutTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("SDFILENUMBER"))
                {
                    ConfigFileNumb = _deviceDataService.GetAnalogObj(_activePoints["SDFILENUMBER"].ToString());
                    _analogObjList.Add(ConfigFileNumb);
                    _userLevelAnalogObjList.Add(ConfigFileNumb);
                }
                else
                {
                    ConfigFileNumb = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LOCALSPSHIFT"))
                {
                    SetpointShift = _deviceDataService.GetAnalogObj(_activePoints["LOCALSPSHIFT"].ToString());
                    _analogObjList.Add(SetpointShift);
                    _userLevelAnalogObjList.Add(SetpointShift);
                }
                else
                {
                    SetpointShift = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MINUNITOFFTIME"))
                {
                    UnitMinOffTime = _deviceDataService.GetAnalogObj(_activePoints["MINUNITOFFTIME"].ToString());
                    _analogObjList.Add(UnitMinOffTime);
                    _userLevelAnalogObjList.Add(UnitMinOffTime);
                }
                else
                {
                    UnitMinOffTime = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("ALARMENABLE"))
                {
                    alarmEnables = _deviceDataService.GetAnalogObj(_activePoints["ALARMENABLE"].ToString());
                    _analogObjList.Add(alarmEnables);
                    _userLevelAnalogObjList.Add(alarmEnables);
                }
                else
                {
                    alarmEnables = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MINCHANGEOVERDELTA"))
                {
                    MinChgOverDelta = _deviceDataService.GetAnalogObj(_activePoints["MINCHANGEOVERDELTA"].ToString());
                    _analogObjList.Add(MinChgOverDelta);
                    _userLevelAnalogObjList.Add(MinChgOverDelta);
                }
                else
                {
                    MinChgOverDelta = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MAXCHANGEOVERDELTA"))
                {
                    MaxChgOverDelta = _deviceDataService.GetAnalogObj(_activePoints["MAXCHANGEOVERDELTA"].ToString());
                    _analogObjList.Add(MaxChgOverDelta);
                    _userLevelAnalogObjList.Add(MaxChgOverDelta);
                }
                else
                {
                    MaxChgOverDelta = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMP1STARTS"))
                {
                    comp1Starts = _deviceDataService.GetAnalogObj(_activePoints["COMP1STARTS"].ToString());
                    _analogObjList.Add(comp1Starts);
                    _userLevelAnalogObjList.Add(comp1Starts);
                }
                else
                {
                    comp1Starts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMP2STARTS"))
                {
                    comp2Starts = _deviceDataService.GetAnalogObj(_activePoints["COMP2STARTS"].ToString());
                    _analogObjList.Add(comp2Starts);
                    _userLevelAnalogObjList.Add(comp2Starts);
                }
                else
                {
                    comp2Starts = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DATCOOLINGDB"))
                {
                    DATClDb = _deviceDataService.GetAnalogObj(_activePoints["DATCOOLINGDB"].ToString());
                    _analogObjList.Add(DATClDb);
                    _userLevelAnalogObjList.Add(DATClDb);
                }
                else
                {
                    DATClDb = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DATHEATINGDB"))
                {
                    DATHtDb = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGDB"].ToString());
                    _analogObjList.Add(DATHtDb);
                    _userLevelAnalogObjList.Add(DATHtDb);
                }
                else
                {
                    DATHtDb = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DEHUMIDLCTDB"))
                {
                    DehumLCTDb = _deviceDataService.GetAnalogObj(_activePoints["DEHUMIDLCTDB"].ToString());
                    _analogObjList.Add(DehumLCTDb);
                    _userLevelAnalogObjList.Add(DehumLCTDb);
                }
                else
                {
                    DehumLCTDb = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("REHEATDB"))
                {
                    ReheatDb = _deviceDataService.GetAnalogObj(_activePoints["REHEATDB"].ToString());
                    _analogObjList.Add(ReheatDb);
                    _userLevelAnalogObjList.Add(ReheatDb);
                }
                else
                {
                    ReheatDb = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LCTCOOLINGSP1"))
                {
                    LCTClgSp1 = _deviceDataService.GetAnalogObj(_activePoints["LCTCOOLINGSP1"].ToString());
                    _analogObjList.Add(LCTClgSp1);
                    _userLevelAnalogObjList.Add(LCTClgSp1);
                }
                else
                {
                    LCTClgSp1 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DATHEATINGSP1"))
                {
                    DATHtgSp1 = _deviceDataService.GetAnalogObj(_activePoints["DATHEATINGSP1"].ToString());
                    _analogObjList.Add(DATHtgSp1);
                    _userLevelAnalogObjList.Add(DATHtgSp1);
                }
                else
                {
                    DATHtgSp1 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LCTLOWLIMIT"))
                {
                    LCTLowLim = _deviceDataService.GetAnalogObj(_activePoints["LCTLOWLIMIT"].ToString());
                    _analogObjList.Add(LCTLowLim);
                    _userLevelAnalogObjList.Add(LCTLowLim);
                }
                else
                {
                    LCTLowLim = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LCTDEHUMIDDB1"))
                {
                    LCTDehumDB1 = _deviceDataService.GetAnalogObj(_activePoints["LCTDEHUMIDDB1"].ToString());
                    _analogObjList.Add(LCTDehumDB1);
                    _userLevelAnalogObjList.Add(LCTDehumDB1);
                }
                else
                {
                    LCTDehumDB1 = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HIGHCONDTEMPSP"))
                {
                    HiCondTSp = _deviceDataService.GetAnalogObj(_activePoints["HIGHCONDTEMPSP"].ToString());
                    _analogObjList.Add(HiCondTSp);
                    _userLevelAnalogObjList.Add(HiCondTSp);
                }
                else
                {
                    HiCondTSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LOWCONDTEMPSP"))
                {
                    LoCondTSp = _deviceDataService.GetAnalogObj(_activePoints["LOWCONDTEMPSP"].ToString());
                    _analogObjList.Add(LoCondTSp);
                    _userLevelAnalogObjList.Add(LoCondTSp);
                }
                else
                {
                    LoCondTSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HIGHEVAPTEMPSP"))
                {
                    HiEvapTSp = _deviceDataService.GetAnalogObj(_activePoints["HIGHEVAPTEMPSP"].ToString());
                    _analogObjList.Add(HiEvapTSp);
                    _userLevelAnalogObjList.Add(HiEvapTSp);
                }
                else
                {
                    HiEvapTSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("LOWEVAPTEMPSP"))
                {
                    LoEvapTSp = _deviceDataService.GetAnalogObj(_activePoints["LOWEVAPTEMPSP"].ToString());
                    _analogObjList.Add(LoEvapTSp);
                    _userLevelAnalogObjList.Add(LoEvapTSp);
                }
                else
                {
                    LoEvapTSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MINPUMPONTIME"))
                {
                    MnPmpOnTm = _deviceDataService.GetAnalogObj(_activePoints["MINPUMPONTIME"].ToString());
                    _analogObjList.Add(MnPmpOnTm);
                    _userLevelAnalogObjList.Add(MnPmpOnTm);
                }
                else
                {
                    MnPmpOnTm = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("HIGHDRTSP"))
                {
                    HiDRTSetpt = _deviceDataService.GetAnalogObj(_activePoints["HIGHDRTSP"].ToString());
                    _analogObjList.Add(HiDRTSetpt);
                    _userLevelAnalogObjList.Add(HiDRTSetpt);
                }
                else
                {
                    HiDRTSetpt = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("MAXSRTSP"))
                {
                    MaxSRTSp = _deviceDataService.GetAnalogObj(_activePoints["MAXSRTSP"].ToString());
                    _analogObjList.Add(MaxSRTSp);
                    _userLevelAnalogObjList.Add(MaxSRTSp);
                }
                else
                {
                    MaxSRTSp = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("COMPSHUTDOWNPRESSURE"))
                {
                    CmpSDpsi = _deviceDataService.GetAnalogObj(_activePoints["COMPSHUTDOWNPRESSURE"].ToString());
                    _analogObjList.Add(CmpSDpsi);
                    _userLevelAnalogObjList.Add(CmpSDpsi);
                }
                else
                {
                    CmpSDpsi = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("DEFROSTCHECKDELAY"))
                {
                    DefrostCheckDelay = _deviceDataService.GetAnalogObj(_activePoints["DEFROSTCHECKDELAY"].ToString());
                    _analogObjList.Add(DefrostCheckDelay);
                    _userLevelAnalogObjList.Add(DefrostCheckDelay);
                }
                else
                {
                    DefrostCheckDelay = new AnalogObj()
                    {
                        PresentValue = "0",
                        EnglishUnits = "",
                        Visibility = false
                    };
                }


                // MultiState Points
                if (_activePoints.ContainsKey("APPLICATIONDEFAULTS"))
                {
                    // Write multistate points go into _multistateObjList. That list is
                    // change-tracked and resubscribed by CheckMachineState, but OnSaveCanExecute
                    // does not scan it for errors.
                    ApplicationDefaults = _deviceDataService.GetMultistateObj(_activePoints["APPLICATIONDEFAULTS"].ToString());
                    _multistateObjList.Add(ApplicationDefaults);
                    _userLevelMultistateObjList.Add(ApplicationDefaults);
                }
                else
                {
                    ApplicationDefaults = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("OVRDALARM"))
                {
                    OverrideAlarm = _deviceDataService.GetMultistateObj(_activePoints["OVRDALARM"].ToString());
                    _multistateObjList.Add(OverrideAlarm);
                    _userLevelMultistateObjList.Add(OverrideAlarm);
                }
                else
                {
                    OverrideAlarm = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("TENANTOVRDRESETALARM"))
                {
                    TenantOverrideResetAlarm = _deviceDataService.GetMultistateObj(_activePoints["TENANTOVRDRESETALARM"].ToString());
                    _multistateObjList.Add(TenantOverrideResetAlarm);
                    _userLevelMultistateObjList.Add(TenantOverrideResetAlarm);
                }
                else
                {
                    TenantOverrideResetAlarm = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("RUNTIMERESETS"))
                {
                    timerResets = _deviceDataService.GetMultistateObj(_activePoints["RUNTIMERESETS"].ToString());
                    _multistateObjList.Add(timerResets);
                    _userLevelMultistateObjList.Add(timerResets);
                }
                else
                {
                    timerResets = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("VACUUMMODEENABLE"))
                {
                    // The placeholder also passes CheckMachineState's null test. That test sees
                    // null only if LoadData stopped on an exception before this assignment.
                    VacuumModeEnable = _deviceDataService.GetMultistateObj(_activePoints["VACUUMMODEENABLE"].ToString());
                    _multistateObjList.Add(VacuumModeEnable);
                    _userLevelMultistateObjList.Add(VacuumModeEnable);
                }
                else
                {
                    VacuumModeEnable = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("FACTORYCONFIGCMD"))
                {
                    FactoryConfigStrCmd = _deviceDataService.GetMultistateObj(_activePoints["FACTORYCONFIGCMD"].ToString());
                    _multistateObjList.Add(FactoryConfigStrCmd);
                    _userLevelMultistateObjList.Add(FactoryConfigStrCmd);
                }
                else
                {
                    FactoryConfigStrCmd = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }

                if (_activePoints.ContainsKey("PRODUCTCATEGORY"))
                {
                    ProductType = _deviceDataService.GetMultistateObj(_activePoints["PRODUCTCATEGORY"].ToString());
                    _multistateObjList.Add(ProductType);
                    _userLevelMultistateObjList.Add(ProductType);
                }
                else
                {
                    ProductType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("MODELTYPE"))
                {
                    ModelType = _deviceDataService.GetMultistateObj(_activePoints["MODELTYPE"].ToString());
                    _multistateObjList.Add(ModelType);
                    _userLevelMultistateObjList.Add(ModelType);
                }
                else
                {
                    ModelType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("CONFIGTYPE"))
                {
                    Configuration = _deviceDataService.GetMultistateObj(_activePoints["CONFIGTYPE"].ToString());
                    _multistateObjList.Add(Configuration);
                    _userLevelMultistateObjList.Add(Configuration);
                }
                else
                {
                    Configuration = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("UNITTYPE"))
                {
                    UnitSize = _deviceDataService.GetMultistateObj(_activePoints["UNITTYPE"].ToString());
                    _multistateObjList.Add(UnitSize);
                    _userLevelMultistateObjList.Add(UnitSize);
                }
                else
                {
                    UnitSize = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("VOLTAGETYPE"))
                {
                    VoltageType = _deviceDataService.GetMultistateObj(_activePoints["VOLTAGETYPE"].ToString());
                    _multistateObjList.Add(VoltageType);
                    _userLevelMultistateObjList.Add(VoltageType);
                }
                else
                {
                    VoltageType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("VINTAGETYPE"))
                {
                    VintageType = _deviceDataService.GetMultistateObj(_activePoints["VINTAGETYPE"].ToString());
                    _multistateObjList.Add(VintageType);
                    _userLevelMultistateObjList.Add(VintageType);
                }
                else
                {
                    VintageType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("RATDATTYPE"))
                {
                    ReturnDischargeAirType = _deviceDataService.GetMultistateObj(_activePoints["RATDATTYPE"].ToString());
                    _multistateObjList.Add(ReturnDischargeAirType);
                    _userLevelMultistateObjList.Add(ReturnDischargeAirType);
                }
                else
                {
                    ReturnDischargeAirType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("COILTYPE"))
                {
                    WaterCoilType = _deviceDataService.GetMultistateObj(_activePoints["COILTYPE"].ToString());
                    _multistateObjList.Add(WaterCoilType);
                    _userLevelMultistateObjList.Add(WaterCoilType);
                }
                else
                {
                    WaterCoilType = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("CONTROLOPTION1"))
                {
                    ControlOption1 = _deviceDataService.GetMultistateObj(_activePoints["CONTROLOPTION1"].ToString());
                    _multistateObjList.Add(ControlOption1);
                    _userLevelMultistateObjList.Add(ControlOption1);
                }
                else
                {
                    ControlOption1 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("FANTYPE"))
                {
                    FanConfig = _deviceDataService.GetMultistateObj(_activePoints["FANTYPE"].ToString());
                    _multistateObjList.Add(FanConfig);
                    _userLevelMultistateObjList.Add(FanConfig);
                }
                else
                {
                    FanConfig = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("SOUNDPACKAGE"))
                {
                    SoundPackage = _deviceDataService.GetMultistateObj(_activePoints["SOUNDPACKAGE"].ToString());
                    _multistateObjList.Add(SoundPackage);
                    _userLevelMultistateObjList.Add(SoundPackage);
                }
                else
                {
                    SoundPackage = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("PREHEATOPTION"))
                {
                    PreheatOptions = _deviceDataService.GetMultistateObj(_activePoints["PREHEATOPTION"].ToString());
                    _multistateObjList.Add(PreheatOptions);
                    _userLevelMultistateObjList.Add(PreheatOptions);
                }
                else
                {
                    PreheatOptions = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("FILTERRACKOPTION"))
                {
                    FilterRackOptions = _deviceDataService.GetMultistateObj(_activePoints["FILTERRACKOPTION"].ToString());
                    _multistateObjList.Add(FilterRackOptions);
                    _userLevelMultistateObjList.Add(FilterRackOptions);
                }
                else
                {
                    FilterRackOptions = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("CONTROLOPTION2"))
                {
                    ControlOption2 = _deviceDataService.GetMultistateObj(_activePoints["CONTROLOPTION2"].ToString());
                    _multistateObjList.Add(ControlOption2);
                    _userLevelMultistateObjList.Add(ControlOption2);
                }
                else
                {
                    ControlOption2 = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("STDSPECIAL"))
                {
                    StdSpecial = _deviceDataService.GetMultistateObj(_activePoints["STDSPECIAL"].ToString());
                    _multistateObjList.Add(StdSpecial);
                    _userLevelMultistateObjList.Add(StdSpecial);
                }
                else
                {
                    StdSpecial = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("TRANSFORMERTYPE"))
                {
                    Transformer = _deviceDataService.GetMultistateObj(_activePoints["TRANSFORMERTYPE"].ToString());
                    _multistateObjList.Add(Transformer);
                    _userLevelMultistateObjList.Add(Transformer);
                }
                else
                {
                    Transformer = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("CORROSIONTYPE"))
                {
                    CorrosionProtection = _deviceDataService.GetMultistateObj(_activePoints["CORROSIONTYPE"].ToString());
                    _multistateObjList.Add(CorrosionProtection);
                    _userLevelMultistateObjList.Add(CorrosionProtection);
                }
                else
                {
                    CorrosionProtection = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("DISCONNECTSWITCH"))
                {
                    DisconnectSwitch = _deviceDataService.GetMultistateObj(_activePoints["DISCONNECTSWITCH"].ToString());
                    _multistateObjList.Add(DisconnectSwitch);
                    _userLevelMultistateObjList.Add(DisconnectSwitch);
                }
                else
                {
                    DisconnectSwitch = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
                if (_activePoints.ContainsKey("EXTENDEDWARRANTY"))
                {
                    ExtendedWarranty = _deviceDataService.GetMultistateObj(_activePoints["EXTENDEDWARRANTY"].ToString());
                    _multistateObjList.Add(ExtendedWarranty);
                    _userLevelMultistateObjList.Add(ExtendedWarranty);
                }
                else
                {
                    ExtendedWarranty = new MultistateObj()
                    {
                        PresentValue = "0",
                        States = new List<string> { "---" },
                        Visibility = false
                    };
                }
            }
            catch (Exception ex)
            {
                // Reports the exception under this class name; any property not yet assigned stays
                // null.
                ShowDataPointExceptionMessage(GetType().Name, ex);
            }
        }

        /// <summary>
        /// Refresh depends only on a selected, connected port; pending edits do not disable it.
        /// </summary>
        private bool OnRefreshCanExecute()
        {
            return PortNumber != null && _commsDataService.IsConnected(PortNumber);
        }

        private async void OnRefreshExecute()
        {
            // Only Yes proceeds; No and Cancel both leave the page untouched.
            if (MessageBox.Show("Do you want to refresh the Diagnostic? This action cannot be undone.", "Refresh", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Reads only the write points, with the flag set to true, and awaits the call
                // before the success alert. The read points keep updating through polling.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), true, GetType().Name);
                _messageDialogService.ShowAlertDialog("Diagnostic has been successfully refreshed!", "Success", MessageIcon.Information);
            }
        }

        /// <summary>
        /// Also sets HasErrors as a side effect, judged from the analog write points only. Example:
        /// one analog write point with HasError true gives HasErrors true and disables Save, even
        /// with HasChanges true and the port connected.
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
            // All four conditions must hold. PortNumber is tested first, so IsConnected never
            // receives null.
            return PortNumber != null && !HasErrors && HasChanges && _commsDataService.IsConnected(PortNumber);
        }

        /// <summary>
        /// Confirms with the user, brings VacuumModeEnable's ReadWrite up to date through
        /// CheckMachineState, then writes the whole write GID list.
        /// </summary>
        private async void OnSaveExecute()
        {
            if (MessageBox.Show("Changes have been made. Do you want to save the changes?",
                "Save Changes",
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The result is discarded; the call updates VacuumModeEnable.ReadWrite from the
                // current unit state before the write.
                CheckMachineState();

                if (_activePoints.ContainsKey("SAVEPARAMETERS"))
                {
                    // With SAVEPARAMETERS defined, its GID is passed with the third argument true
                    // and the fifth false.
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints["SAVEPARAMETERS"], false);
                }
                else
                {
                    // Without SAVEPARAMETERS, null is passed with the third argument false and the
                    // fifth true.
                    await _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, false, null, true);
                }
                // Shown once the awaited write call returns. HasChanges is not cleared here;
                // OnReadDone clears it on a ReadDone flagged AfterWrite.
                ShowChangesSaved();            
            }
        }

        /// <summary>
        /// Stores the new port and re-queries both commands, because both can-execute checks depend
        /// on PortNumber.
        /// </summary>
        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs for each DeviceVerified event and reads only if that event's port is connected,
        /// which need not be PortNumber. Both commands are re-queried either way.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs args)
        {
            if (_commsDataService.IsConnected(args.PortNumber))
            {
                // Worked count: two awaited reads follow. The first matching ReadDone takes the
                // count from 1 to 0, and the second runs the load or resume logic in OnReadDone.
                _readCount = 1;
                // When connecting to the device and refreshing the page for a new device, you need
                //  to read the write points so the proper active view will show.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToWrite.ToArray(), false, GetType().Name);
                // Awaited after the write-point read, so the two requests go out one after the
                // other, unlike the constructor's parallel tasks.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
            }

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Marks the page unloaded, so the next complete read cycle repeats the first-load steps in
        /// OnReadDone.
        /// </summary>
        private void OnDisconnected()
        {
            // Must come before _viewLoaded is cleared. The setter ignores assignments once
            // _viewLoaded is false, which would leave a stale true.
            HasChanges = false;

            _viewLoaded = false;

            // Stops value-change tracking on the write points until OnReadDone subscribes again.
            // The polling timer is not stopped here, but OnReadDone will not restart it while the
            // port is disconnected.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);

            ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handles every ReadDone on the aggregator. It filters by class name, clears HasChanges
        /// after writes, uses up the _readCount count, and then either performs the first load or
        /// resumes polling.
        /// </summary>
        private void OnReadDone(ReadDoneEventArgs args)
        {
            // Replies tagged with another view model's name are ignored entirely, including for
            // counting.
            if (args.ViewModel == GetType().Name)
            {
                if (_viewLoaded)
                { 
                    // A read flagged AfterWrite marks the device values as current and clears the
                    // dirty state. Before the first load this step is skipped.
                    if(args.AfterWrite)
                    {
                        HasChanges = false;
                    }
                }

                // Events are acted on only once the counter reaches zero. It then stays at zero,
                // so each later matching event acts until a new request cycle sets it again.
                if (_readCount <= 0)
                {
                    //// Verify that the device is still connected and resume polling after a read has returned 
                    //// Note: pollingTimer.start when disconnected will create a non-functioning UI when NOT connected to a device
                    if (pollingTimer != null && _commsDataService.IsConnected(PortNumber) && !pollingTimer.IsEnabled && !args.AfterWrite && _viewLoaded)
                    {
                        // If the Vacuum Mode is disabled while the page is loaded, Polling will discontinue and UI will be buggy.
                        // This fixes the issue if the page is loaded with the VacuumMode point enabled
                        //  and resuming polling as needed.
                        CheckMachineState();
                        // Resumes polling only when the timer exists and is idle, the port is
                        // connected, the read is not AfterWrite and the view has loaded. On the
                        // first cycle _viewLoaded is still false, so the first-load block below
                        // starts the timer instead.
                        pollingTimer.Start();
                    }

                    // Runs on the first complete read cycle after construction or a disconnect.
                    if (!_viewLoaded)
                    {
                        // Set before HasChanges is cleared, so the setter accepts that assignment
                        // and re-queries Save.
                        _viewLoaded = true;
                        // Subscribing only now keeps the values filled in by the initial reads
                        // from counting as edits.
                        SubscribeValueChanged(_analogObjList, _multistateObjList);
                        HasChanges = false;

                        // This is the initial entry to the screen.  Start the polling timer after the first
                        //  Read Done is received
                        if (pollingTimer != null && !pollingTimer.IsEnabled)
                        {
                            // The first tick fires one second after this start, and OnTimerTick
                            // stops the timer again.
                            pollingTimer.Start();
                        }
                    }
                }
                else
                {
                    // Uses up one expected reply of the current cycle.
                    --_readCount;
                }
            }
        }

        private async void OnWriteDone(WriteDoneArgs args)
        {
            if(args.ViewModel == GetType().Name)
            {
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Base sign-out runs first, then visibility is recomputed for CurrentUser over the same
        /// three lists used in the constructor.
        /// </summary>
        protected override void OnSignOut()
        {
            base.OnSignOut();

            SetObjectReadWriteVisibility(CurrentUser, _userLevelAnalogObjList, _userLevelMultistateObjList, _stringObjList);
        }

        #region Back to Home Page logic

        private void ExecuteBackToHome()
        {
            // Publishes the Home menu entry's name as the tool view to switch to.
            _eventAggregator.GetEvent<ChangeToolsView>().Publish(new ChangeToolsViewArgs() { ViewModelName = ToolMenu.Home.ToString() });
        }

        #endregion

        #region Synchronous Polling 

        /// <summary>
        /// Uses UNITSTATE to decide whether VacuumModeEnable may be edited and returns that
        /// decision. It is called by the constructor, before saving and before polling resumes, and
        /// none of these callers uses the return value. Labels are matched by exact text in each
        /// point's States list.
        /// </summary>
        private bool CheckMachineState()
        {
            // The present value is the state index as text. int.Parse throws on any non-integer
            // text, and this method does not catch it. The value is -1 when UNITSTATE is
            // undefined.
            int machineState = _activePoints.ContainsKey("UNITSTATE") ? int.Parse(_deviceDataService.GetMultistatePV(_activePoints["UNITSTATE"].ToString())) : -1;
            // IndexOf returns -1 when a label is absent, so a missing label never equals a
            // non-negative parsed index. Example: if States were Off, Running, Off Alarm, Vacuum
            // Mode, these three would be 0, 2 and 3.
            int machineStateOff = _activePoints.ContainsKey("UNITSTATE") ? _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString()).States.IndexOf("Off") : -1;
            int unitAlarmOff = _activePoints.ContainsKey("UNITSTATE") ? _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString()).States.IndexOf("Off Alarm") : -1;
            int unitVacuumMode = _activePoints.ContainsKey("UNITSTATE") ? _deviceDataService.GetMultistateObj(_activePoints["UNITSTATE"].ToString()).States.IndexOf("Vacuum Mode") : -1;

            // Index of "Off" in the keypad command's states. It is used only in the resubscribe
            // test below.
            int keypadCmdOffIndex = _activePoints.ContainsKey("KEYPADUNITCMD") ? _deviceDataService.GetMultistateObj(_activePoints["KEYPADUNITCMD"].ToString()).States.IndexOf("Off") : -1;

            // Needs both status points and VacuumModeEnable; the placeholder created in LoadData
            // passes the null test.
            if (_activePoints.ContainsKey("UNITSTATE") && _activePoints.ContainsKey("KEYPADUNITCMD") && VacuumModeEnable != null)
            {
                // && binds tighter than ||, so this reads: unit in none of the three states, OR
                // keypad command not at its Off index. With the example indexes, unit 1 with
                // keypad Off is true, and unit 0 with keypad not Off is also true.
                if ((machineState != machineStateOff) && (machineState != unitAlarmOff) && (machineState != unitVacuumMode) ||
                    int.Parse(_deviceDataService.GetMultistatePV(_activePoints["KEYPADUNITCMD"].ToString())) != keypadCmdOffIndex)
                {
                    // If the UI already sees that the VacuumMode point is visible, we need to refresh the Multistate UI to show as readonly
                    if (VacuumModeEnable.PresentValue == "1")
                    {
                        // Drops and re-adds the value-changed handlers on the write multistate
                        // points when VacuumModeEnable's value is "1"; passing null skips the
                        // analog list.
                        UnsubscribeValueChanged(null, _multistateObjList);
                        SubscribeValueChanged(null, _multistateObjList);
                    }
                }
                
                // Editability depends only on the unit state being Off, Off Alarm or Vacuum Mode.
                // Example: a unit state of 3 with "Vacuum Mode" at index 3 sets ReadWrite true and
                // returns true.
                if ((machineState == machineStateOff) || (machineState == unitAlarmOff) || (machineState == unitVacuumMode))
                {
                    VacuumModeEnable.ReadWrite = true;
                    return true;
                }
                // Any other state makes VacuumModeEnable read-only and returns false.
                VacuumModeEnable.ReadWrite = false;
                return false;
            }
            // If a required point is missing, ReadWrite is left unchanged.
            return false;
        }

        // Synchronous Polling Method
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Timer ticks pass the DispatcherTimer as sender, so the reads run; a call with a null
            // sender does nothing.
            if (sender != null)
            {
                // Stopping first keeps ticks from piling up while the reads are outstanding.
                // OnReadDone restarts the timer, so one cycle lasts one second plus the time the
                // reads take.
                pollingTimer.Stop();

                // Worked count: with FACTORYCONFIGSTRING, the GID reply takes the count from 1 to
                // 0 and the read-list reply triggers OnReadDone's resume logic. Without it, the
                // count drops to 0 and the single read reply triggers it.
                _readCount = 1;

                // Do a one time factoryconfigstr GID Read
                if (_activePoints.ContainsKey("FACTORYCONFIGSTRING"))
                {
                    // Awaited before the read list is sent, so the two requests are sequential,
                    // and the string is fetched again on every tick.
                    await _usbSerialComms.GetGIDAsync(_activePoints["FACTORYCONFIGSTRING"], 0, GetType().Name);
                }
                else
                {
                    _readCount--;
                }

                // Only the read list is polled. Write points are read again only at start-up, on
                // connect or on refresh.
                await _usbSerialComms.ReadNumericValueAsync(_gidPointsToRead.ToArray(), false, GetType().Name);
            }
        }

        #endregion

        /// <summary>
        /// This method is called when the loading service is disposed
        /// </summary>
        public void Dispose()
        {
            // All six subscriptions are dropped first, so none of these handlers runs for this
            // instance during or after the teardown below.
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(OnDisconnected);
            _eventAggregator.GetEvent<SignOutEvent>().Unsubscribe(OnSignOut);
            _eventAggregator.GetEvent<WriteDone>().Unsubscribe(OnWriteDone);

            // Pending changes are offered for saving once more. HasChanges can be true only if the
            // view had loaded.
            if(HasChanges)
            {
                if (_messageDialogService.ShowYesNoDialog("Changes have been made.  Do you wish to save the changes?" +
                    Environment.NewLine, "Save Changes", MessageIcon.Question) == MessageDialogResult.Yes)
                {
                    // Started on the thread pool and not awaited, so Dispose neither waits for the
                    // write nor sees it fail, and this instance has already left ReadDone and
                    // WriteDone. The third and fifth arguments are true whether or not
                    // SAVEPARAMETERS is defined; only the GID argument switches to null.
                    _ = Task.Run(() => _usbSerialComms.WriteNumericValueAsync(_gidPointsToWrite.ToArray(), GetType().Name, true, _activePoints.ContainsKey("SAVEPARAMETERS") ? _activePoints["SAVEPARAMETERS"] : null, true));
                }
            }

            // Cleared before _viewLoaded for the same reason as in OnDisconnected: the setter
            // ignores assignments while _viewLoaded is false.
            HasChanges = false;
            SaveToEEPROM = false;
            _viewLoaded = false;
            // Detaches the value-change handlers on the write lists, as OnDisconnected does.
            UnsubscribeValueChanged(_analogObjList, _multistateObjList);
            // The nested dashboard view model built in the constructor is disposed along with this
            // one.
            Dashboard.Dispose();
        }
    }
}

/*
 * Runs a firmware download from a chosen .bin file to a controller over USB serial, and shows
 * prompts and busy text while it works. When the controller is running its application and the
 * unit is not off, the unit is shut down first. That happens either through a yes/no dialog or
 * through a published ShowShutdownMsg whose answer comes back as a ShutdownMsgResult event.
 * DownloadSequence then checks the CRC, resets into the boot loader, requests the download, sends
 * 512-byte blocks, confirms completion and resets back to the application. Each step waits by
 * polling a response flag, the connection or the device state, counted by the shared _count field,
 * and failures put the unit's shutdown command back.
 */
using BelroLia.Model.DataObjects;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelroLia.UI.ViewModels
{
    /// <summary>
    /// Point addresses are looked up by name when the view model is built. An address of 0 means
    /// the point was not found, and the steps that need that point are skipped.
    /// </summary>
    public class DownloadViewModel : BaseViewModel, IDisposable
    {

        public System.Windows.Input.ICommand BrowseCommand { get; private set; }
        public System.Windows.Input.ICommand DownloadCommand { get; private set; }

        /// <summary>
        /// Set by the constructor and by PortSelectedEvent. A null or empty value disables the
        /// download command, and every wait loop stops once it turns null.
        /// </summary>
        public string PortNumber { get; set; }

        private string _fileName;
        /// <summary>
        /// Setting this re-evaluates the download command, so clearing it to an empty string
        /// disables downloading until a file is chosen again.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
                ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
            }
        }

        private string _saveFileName;
        public string SaveFileName
        {
            get => _saveFileName;
            set { _saveFileName = value; OnPropertyChanged("SaveFileName"); }
        }

        /// <summary>
        /// Used only when the selected file passes IsUV1_05OrLaterVersion, to compare the file's
        /// last two bytes with the CRC computed over its contents.
        /// </summary>
        private readonly CRCCheck _crcCheck = new CRCCheck();

        private readonly UsbSerialComms _usbSerialComms;

        private byte[] CRCBytes;
        /// <summary>
        /// These transfer and polling fields are static, so every instance of the view model shares
        /// them. _count is set to 0 before each wait loop that uses it as a timeout counter.
        /// </summary>
        private static int _count;
        private static int _bytesRemaining;
        /// <summary>
        /// Holds the whole file. It is filled for the CRC check and again just before the transfer.
        /// </summary>
        private static byte[] _fileBytes;
        private static int _blockSize;
        private static int _fileBytesPtr;
        private static int _sentBlocks;
        private static int _totalBlocks;
        /// <summary>
        /// Sequence number sent with each block; it runs 0 to 255 and then wraps to 0.
        /// </summary>
        private static int _seq;
        /// <summary>
        /// Set by OnReadDone when the read started in CheckUnitState reports back for this view
        /// model.
        /// </summary>
        private static bool _stateUpdated;

        /// <summary>
        /// Names resolved to addresses by CreatePointList in the constructor: the unit state, the
        /// keypad unit command written to shut down, the shutdown override written on the e-stop
        /// path, and the sub-state.
        /// </summary>
        private List<string> _dataPoints = new List<string> { "UNITSTATE", "KEYPADUNITCMD", "SHUTDOWNOVRD", "SUBSTATE" };

        private int _msmAddress;
        private int _shutdownGID;
        private int _estopGID;
        /// <summary>
        /// Indexes into the multistate label lists, or -1 when a label is missing. They are filled
        /// in by DownloadApplicationMT2205 before any shutdown uses them.
        /// </summary>
        private int _offStateIndex;
        private int _offCmdIndex;
        private int _alarmOffIdx;
        private int _currentState;
        private int _subStateAddress;
        /// <summary>
        /// Points polled while waiting for shutdown; set only in the constructor when already
        /// connected in application mode.
        /// </summary>
        private int[] _readGids;
        private string _shortFileName;
        private bool _isBusy;

        /// <summary>
        /// Raises a change notification for the view; BusyText carries the message shown with it.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private string _busyText;

        public string BusyText
        {
            get => _busyText;
            set { _busyText = value; OnPropertyChanged("BusyText"); }
        }

        #region Constructor

        /// <summary>
        /// Subscribes to port, connection, boot-load and shutdown-answer events and resolves the
        /// point addresses. When already connected in application mode, it also starts a background
        /// read of the unit state, plus the sub-state if present.
        /// </summary>
        public DownloadViewModel(IDeviceDataService deviceDataService, ISerialCommsDataService serialCommsDataService,
            IMessageDialogService messageDialogService, Prism.Events.IEventAggregator eventAggregator, UsbSerialComms serialPort, string portNumber)
            : base(deviceDataService, serialCommsDataService, messageDialogService, eventAggregator)
        {
            PortNumber = portNumber;
            _usbSerialComms = serialPort;

            Utilities.CurrentScreen = GetType().Name;

            BrowseCommand = new Prism.Commands.DelegateCommand(ExecuteBrowseCmd);
            DownloadCommand = new Prism.Commands.DelegateCommand(ExecuteDownloadAsync, CanExecuteDownload);
            _eventAggregator.GetEvent<PortSelectedEvent>().Subscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<DeviceVerified>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<AfterConnectionBootLoad>().Subscribe(OnConnectionBootLoad);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(OnDisconnect);
            _eventAggregator.GetEvent<ShutdownMsgResult>().Subscribe(OnShutdownMsgResult);

            // _activePoints comes from the base class and maps each found name to its address.
            CreatePointList(_dataPoints, ref _activePoints);

            _msmAddress = _activePoints.ContainsKey("UNITSTATE") ? _activePoints["UNITSTATE"] : 0;
            _shutdownGID = _activePoints.ContainsKey("KEYPADUNITCMD") ? _activePoints["KEYPADUNITCMD"] : 0;
            _estopGID = _activePoints.ContainsKey("SHUTDOWNOVRD") ? _activePoints["SHUTDOWNOVRD"] : 0;
            // The sub-state is used only while the controller runs its application; in any other
            // state its address stays 0.
            _subStateAddress = _activePoints.ContainsKey("SUBSTATE") && _deviceDataService.GetDeviceState() == DeviceState.Application ? _activePoints["SUBSTATE"] : 0;

            // This must come after DownloadCommand is created, because the setter casts that
            // command and raises its CanExecuteChanged.
            FileName = "";
            IsBusy = false;

            _count = 0;

            if (PortNumber != null)
            {
                // Read the current unit state
                if (_commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() == DeviceState.Application)
                {
                    if (_subStateAddress != 0)
                    {
                        _readGids = new[] { _msmAddress, _subStateAddress };
                    }
                    else
                    {
                        _readGids = new[] { _msmAddress };
                    }

                    // Started without awaiting, so the constructor does not block on the serial
                    // read.
                    Task.Run(() => _usbSerialComms.ReadNumericValueAsync(_readGids, false, GetType().Name));
                }
            }
        }
        #endregion

        #region OnConnected / OnDisonnect / OnConnectionBootLoad / OnSelectedPortChanged

        /// <summary>
        /// async void so the handler can await the read. Outside application mode it skips the read
        /// and only re-evaluates the command.
        /// </summary>
        private async void OnConnected(DeviceVerifiedEventArgs obj)
        {
            if (_deviceDataService.GetDeviceState() == DeviceState.Application)
            {
                await _usbSerialComms.ReadNumericValueAsync(new int[] { _msmAddress }, false, GetType().Name);
            }
            ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
        }

        private void OnDisconnect()
        {
            ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
            // Clearing FileName also raises CanExecuteChanged, so a file must be browsed again
            // after reconnecting.
            FileName = "";
        }

        private void OnConnectionBootLoad(ConnectBootLoadEventArgs args)
        {
            ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
        }

        private void OnSelectedPortChanged(PortSelectedEventArgs obj)
        {
            PortNumber = obj.PortNumber;
            ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Receives the answer to the ShowShutdownMsg published for DOAS_WSHP units. Yes shuts down
        /// with the off command, No takes the e-stop path, and any other result cancels with a
        /// message.
        /// </summary>
        private async void OnShutdownMsgResult(ShutdownMsgResultArgs args)
        {
            if (args.result == MessageDialogResult.Yes)
            {
                await ShutdownSelected(false);
            }
            else if (args.result == MessageDialogResult.No)
            {
                await ShutdownSelected(true);
            }
            else
            {
                _messageDialogService.ShowAlertDialog("Download cancelled.", "Download", MessageIcon.Information);
            }
        }
        #endregion

        #region Execute Browse and Download Commands

        private void ExecuteBrowseCmd()
        {
            // Keeps the earlier file when the dialog returns an empty string.
            string filename = _messageDialogService.ShowOpenFile("File to Download", "bin files (*.bin)|*.bin");

            if (filename != "")
            {
                FileName = filename;
            }
        }

        /// <summary>
        /// Enabled only with a non-empty port, a non-empty file name and a live connection on that
        /// port.
        /// </summary>
        private bool CanExecuteDownload()
        {
            if (PortNumber != null && PortNumber != "")
            {
                if (FileName != "" && _commsDataService.IsConnected(PortNumber))
                {
                   return true;
                }
            }
            return false;
        }

        /// <summary>
        /// async void because Prism's DelegateCommand takes an Action; exceptions inside
        /// DownloadApplicationMT2205 are caught there.
        /// </summary>
        private async void ExecuteDownloadAsync()
        {
            await DownloadApplicationMT2205();
        }

        #endregion

        #region DownloadApplication

        /// <summary>
        /// Checks the file, asks for confirmation and decides whether a shutdown must come first.
        /// Any exception shows its message and puts the shutdown command back.
        /// </summary>
        private async Task DownloadApplicationMT2205()
        {
            DeviceName deviceName = _deviceDataService.GetDeviceName();

            try
            {
                // Keeps the part after the last backslash, so C:\fw\app.bin gives app.bin. With no
                // backslash, i is -1 and the whole name is kept.
                int i = FileName.LastIndexOf('\\');
                _shortFileName = FileName.Substring(i + 1);

                // EndsWith here is case-sensitive, so a name ending in .BIN goes to the wrong-type
                // warning.
                if (_shortFileName.EndsWith(".bin"))
                {
                    if (_messageDialogService.ShowYesNoDialog("Are you sure you want to download " + _shortFileName, "Verify Download", MessageIcon.Question) == MessageDialogResult.Yes)
                    {
                        // Shutdown checks run only in application mode, with both the unit state
                        // and shutdown command points present and MainViewModel.unsupVersionFlag
                        // clear. Otherwise the download starts at once with unitStateOk true.
                        if (_deviceDataService.GetDeviceState() == DeviceState.Application &&  _msmAddress != 0 && _shutdownGID != 0 && !MainViewModel.unsupVersionFlag)
                        {
                            IsBusy = true;
                            // CheckUnitState sets _count to 0, so the loop below waits up to 10 ×
                            // 100 ms, about one second, for OnReadDone. On timeout it carries on
                            // with whatever value the data service holds.
                            await CheckUnitState(_msmAddress);

                            while (!_stateUpdated && _count < 10)
                            {
                                await Task.Delay(100);
                                _count += 1;
                            }

                            IsBusy = false;

                            // Each IndexOf gives -1 when the label is absent. For example, unit
                            // states Off, Running, Off Alarm give _offStateIndex 0 and
                            // _alarmOffIdx 2.
                            _offStateIndex = _deviceDataService.GetMultistateObj(_msmAddress.ToString()).States.IndexOf("Off");
                            _offCmdIndex = _deviceDataService.GetMultistateObj(_shutdownGID.ToString()).States.IndexOf("Off");
                            _alarmOffIdx = _deviceDataService.GetMultistateObj(_msmAddress.ToString()).States.IndexOf("Off Alarm");

                            // The present value is an index into the state list, which is how
                            // ShutdownUnit uses it too, so it compares directly with the indexes
                            // above.
                            _currentState = int.Parse(_deviceDataService.GetMultistatePV(_msmAddress.ToString()));

                            // A shutdown is needed only when an off command exists, at least one
                            // off state exists, and the unit is in neither off state. Continuing
                            // the example, a current state of 1 (Running) needs a shutdown, while
                            // 0 or 2 goes straight to the download.
                            if (_offCmdIndex != -1 && (_offStateIndex != -1 || _alarmOffIdx != -1) && (_currentState != _offStateIndex && _currentState != _alarmOffIdx))
                            {
                                if (deviceName == DeviceName.DOAS_WSHP)
                                {
                                    // The answer arrives later through OnShutdownMsgResult, so
                                    // this path returns without downloading.
                                    _eventAggregator.GetEvent<ShowShutdownMsg>().Publish(new ShowShutdownMsgArgs() { saveConfig = false });
                                }
                                else
                                {
                                    if (_messageDialogService.ShowYesNoDialog("Unit must be shutdown to download the application.  Clicking Yes will shutdown the unit and download the application.  Clicking No will abort the download process." + Environment.NewLine +
                                        Environment.NewLine + "Do you want to continue?", "Download Application", MessageIcon.Question) == MessageDialogResult.Yes)
                                    {
                                        // Answering No leaves the unit running and ends here, with
                                        // no download and no message.
                                        await ShutdownSelected(false);
                                    }
                                }
                                return;
                            }
                            else
                            {
                                await DownloadSequence(true);
                                return;
                            }
                        }
                        else
                        {
                            await DownloadSequence(true);
                            return;
                        }
                    }
                    else
                    {
                        _messageDialogService.ShowAlertDialog("Download file not accepted", "End Download", MessageIcon.Stop);
                        return;
                    }
                }
                else
                {
                    _messageDialogService.ShowAlertDialog("Incorrect file type selected.  File must be of type bin (*.bin)", "Selected file", MessageIcon.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowAlertDialog(ex.Message, "Download MT2205", MessageIcon.Error);
                // Puts the shutdown command back in case it was changed before the exception.
                await CheckForShutdownCmd(_shutdownGID);
            }
        }

        /// <summary>
        /// Runs ShutdownUnit with the indexes found earlier, then always continues into
        /// DownloadSequence, which cancels when the shutdown failed or threw. With estop true it
        /// takes the e-stop path instead of sending the off command.
        /// </summary>
        private async Task ShutdownSelected(bool estop)
        {
            bool unitStateOk = false;

            // Downloading is published as in progress while the unit shuts down and cleared
            // afterwards; DownloadSequence publishes it again for the transfer.
            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = true, Complete = false });
            IsBusy = true;

            // Shutdown unit
            try
            {
                if (await ShutdownUnit(_offStateIndex, _msmAddress, _shutdownGID, _offCmdIndex, _alarmOffIdx, estop, _estopGID, _subStateAddress, _readGids))
                {
                    unitStateOk = true;
                }
            }
            catch (Exception ex)
            {
                // A throw is logged and then treated like a failed shutdown.
                Utilities.AddLogMessage("ShutdownUnit failed: " + ex.Message, MessageIcon.Error);
            }

            IsBusy = false;
            _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = false, Complete = false });

            await DownloadSequence(unitStateOk);
        }

        /// <summary>
        /// The CRC check runs first in every case. With unitStateOk false, the method then only
        /// reports the cancel and puts the shutdown command back.
        /// </summary>
        private async Task DownloadSequence(bool unitStateOk)
        {
            bool inBootLoader = false;
            bool failed = false;
            bool complete = false;

            // CRC Check
            if (_crcCheck.IsUV1_05OrLaterVersion(FileName))
            {
                // The file's last two bytes are compared, in order, with the first two bytes
                // BitConverter gives for the computed CRC. On a little-endian machine that is the
                // low byte first.
                _fileBytes = File.ReadAllBytes(FileName);
                CRCBytes = BitConverter.GetBytes(_crcCheck.GetMessageCRC(_fileBytes));

                if (CRCBytes[0] != _fileBytes[_fileBytes.Length - 2] || CRCBytes[1] != _fileBytes[_fileBytes.Length - 1])
                {
                    _messageDialogService.ShowAlertDialog("Download ERROR: Failed to CRC Check.", "Download", MessageIcon.Error);
                    // A CRC mismatch stops before any reset, so the controller stays in its
                    // current mode.
                    await CheckForShutdownCmd(_shutdownGID);
                    return;
                }
            }

            if (unitStateOk)
            {
                _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = true, Complete = false });
                IsBusy = true;

                // A controller already in the boot loader skips the reset.
                if (_deviceDataService.GetDeviceState() == DeviceState.BootLoader)
                {
                    inBootLoader = true;
                }
                else if (await ResetToBootLoader())
                {
                    inBootLoader = true;
                }
                else
                {
                    IsBusy = false;
                    _messageDialogService.ShowAlertDialog("Unable to download because controller is not in Boot Loader.", "Download Error", MessageIcon.Error);
                    failed = true;
                }

                // Each step below runs only if the one before it succeeded, and each failure
                // clears IsBusy before showing its alert.
                if (inBootLoader)
                {
                    if (await RequestToDownload())
                    {
                        // Read again because the CRC branch above runs only for some files, so
                        // _fileBytes may not be set yet or may still hold an earlier file.
                        _fileBytes = File.ReadAllBytes(FileName);

                        if (await DownloadApplication())
                        {
                            if (await DownloadComplete())
                            {
                                Utilities.AddLogMessage("Download " + FileName + " Complete. Resetting controller to run application", MessageIcon.Information);
                                string msg = "Download Complete" + Environment.NewLine + "resetting controller to run application ...";

                                if (await ResetToApplication(msg))
                                {
                                    // The success path leaves IsBusy set here; it is cleared
                                    // below.
                                    BusyText = "Application Restarted";
                                    complete = true;
                                }
                                else
                                {
                                    IsBusy = false;
                                    _messageDialogService.ShowAlertDialog("Error restarting application", "Restart Error", MessageIcon.Warning);
                                    failed = true;
                                }
                            }
                            else
                            {
                                IsBusy = false;
                                _messageDialogService.ShowAlertDialog("Verification of downloaded application failed.", "Download Error", MessageIcon.Error);
                                failed = true;
                            }
                        }
                        else
                        {
                            IsBusy = false;
                            _messageDialogService.ShowAlertDialog("Downloading application failed.", "Download Error", MessageIcon.Error);
                            failed = true;
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        _messageDialogService.ShowAlertDialog("Download request failed.", "Download Error", MessageIcon.Error);
                        failed = true;
                    }
                }

                // Clears busy for the success path, since each failure branch has already cleared
                // it.
                if (IsBusy)
                {
                    IsBusy = false;
                }
                // Complete is true only when the reset back to the application succeeded.
                _eventAggregator.GetEvent<Downloading>().Publish(new DownloadingEventArgs() { InProgress = false, Complete = complete});
                // Clearing the file name disables the download command until a file is chosen
                // again.
                FileName = "";
                ((Prism.Commands.DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
            }
            else
            {
                _messageDialogService.ShowAlertDialog("Download cancelled.", "Download", MessageIcon.Information);
                failed = true;
            }

            // Every failure, including a cancel, puts the shutdown command back through
            // CheckForShutdownCmd.
            if (failed)
            {
                await CheckForShutdownCmd(_shutdownGID);
            }
        }

        /// <summary>
        /// Sends the reset, waits 8 s, then pings every 250 ms up to 60 times (about 15 s more)
        /// until the device state shows the boot loader. It returns true only if the boot loader
        /// was reached within that limit. A lost connection or null port ends the loop early, and
        /// then the state check decides the result.
        /// </summary>
        private async Task<bool> ResetToBootLoader()
        {
            BusyText = "Please wait" + Environment.NewLine + "Resetting controller to start download ...";
            await _usbSerialComms.ResetToBootLoaderAsync();

            await Task.Delay(8000);

            _count = 0;

            while (PortNumber != null && (_commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() != DeviceState.BootLoader && _count < 60))
            {
                await _usbSerialComms.PingController(PortNumber, GetType().Name);

                await Task.Delay(250);
                _count += 1;
            }

            return !(_count >= 60 || _deviceDataService.GetDeviceState() != DeviceState.BootLoader);
        }

        /// <summary>
        /// Clears the port's response flag before sending, so an earlier response cannot satisfy
        /// this wait. It then polls the flag every 100 ms for up to 300 tries, about 30 s, and
        /// returns false on timeout or when the port turns null.
        /// </summary>
        private async Task<bool> RequestToDownload()
        {
            _count = 0;

            BusyText = "Please wait" + Environment.NewLine + "Requesting to download application ...";
            if (PortNumber != null)
            {
                _commsDataService.SetResponse(PortNumber, false);
            }
            await _usbSerialComms.DownloadRequestAsync();

            while (_count < 300 && ( PortNumber != null && !_commsDataService.GetResponse(PortNumber)))
            {
                await Task.Delay(100);
                _count += 1;
            }

            return !(_count >= 300 || PortNumber == null);
        }

        /// <summary>
        /// Sends _fileBytes in 512-byte blocks, waiting up to 200 × 50 ms (about 10 s) for a
        /// response after each. It returns false on timeout or disconnect. For example, 1300 bytes
        /// give blocks of 512, 512 and 276, with _bytesRemaining going 1300, 788, 276, 0.
        /// </summary>
        private async Task<bool> DownloadApplication()
        {
            _bytesRemaining = _fileBytes.Length;
            _fileBytesPtr = 0;
            _blockSize = 0;
            _sentBlocks = 1;
            // Rounds up: 1300 % 512 is 276, which is above 0, so 1300 / 512 = 2 plus 1 gives 3
            // blocks.
            _totalBlocks = _bytesRemaining % 512 > 0 ? (_bytesRemaining / 512) + 1 : _bytesRemaining / 512;
            _seq = 0;

            while (_bytesRemaining > 0)
            {
                // _sentBlocks starts at 1 and the text is set before the send, so it names the
                // block about to go. With 3 blocks, the first reads 1 of 3 and 33% (100 / 3 in
                // integer math).
                BusyText = "Please wait, application is downloading" +
                           Environment.NewLine + _sentBlocks + " of " + _totalBlocks + " blocks, " + ((_sentBlocks * 100) / _totalBlocks) + "% complete";

                // Size of the next block
                if (_bytesRemaining > 512)
                {
                    _blockSize = 512;
                }
                else
                {
                    _blockSize = _bytesRemaining;
                }

                // Send block to controller
                byte[] block = new byte[_blockSize];

                // _fileBytesPtr is the offset of the next unsent byte.
                Array.Copy(_fileBytes, _fileBytesPtr, block, 0, _blockSize);

                _count = 0;

                if (PortNumber != null)
                {
                    // Reset before sending, so only a response to this block ends the wait below.
                    _commsDataService.SetResponse(PortNumber, false);
                }

                await _usbSerialComms.DownloadBlocksAsync(block, (byte)_seq);

                // Stops on a response, after 200 tries, on disconnect, or when the port turns
                // null.
                while (_count < 200 && (PortNumber != null && (!_commsDataService.GetResponse(PortNumber) && _commsDataService.IsConnected(PortNumber))))
                {
                    await Task.Delay(50);
                    _count += 1;
                }

                // The block counts as acknowledged only if the loop ended before the limit with
                // the port still set and connected.
                if (_count < 200 && PortNumber != null && _commsDataService.IsConnected(PortNumber))
                {
                    _sentBlocks++;
                    _fileBytesPtr += _blockSize;
                    // Only the last block can be shorter than 512, so this reaches exactly 0 after
                    // it.
                    _bytesRemaining = _bytesRemaining > 512 ? _bytesRemaining - 512 : 000;
                    // Block 1 gets 0 and block 256 gets 255; block 257 wraps back to 0, so the
                    // value always fits the byte cast.
                    _seq = (_seq += 1) > 255 ? 0 : _seq;
                }
                else
                {
                    // There is no retry: one missed response aborts the whole transfer.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the completion message with the whole file, then waits up to 100 × 100 ms (about
        /// 10 s) for the response flag. It returns false on timeout or when the port is null.
        /// </summary>
        private async Task<bool> DownloadComplete()
        {
            _count = 0;

            BusyText = "Please wait" + Environment.NewLine + "Confirming download is complete ...";
            if (PortNumber != null)
            {
                _commsDataService.SetResponse(PortNumber, false);
            }
            await _usbSerialComms.DownloadCompleteAsync(_fileBytes);

            while (_count < 100 && (PortNumber != null && !_commsDataService.GetResponse(PortNumber)))
            {
                await Task.Delay(100);
                _count += 1;
            }

            return !(_count >= 100 || PortNumber == null);
        }

        /// <summary>
        /// Sends the reset only when not already in application mode, waits 8 s, then pings every
        /// 250 ms up to 80 times (about 20 s) until the application state is seen. It returns true
        /// when the loop ended before the limit with the port still connected, without checking the
        /// final state again.
        /// </summary>
        private async Task<bool> ResetToApplication(string msg)
        {
            if (_deviceDataService.GetDeviceState() != DeviceState.Application)
            {
                BusyText = msg;
                await _usbSerialComms.ResetToApplicationAsync();
            }

            await Task.Delay(8000);

            _count = 0;

            while (PortNumber != null && _commsDataService.IsConnected(PortNumber) && _deviceDataService.GetDeviceState() != DeviceState.Application && _count < 80)
            {
                await _usbSerialComms.PingController(PortNumber, GetType().Name);
                await Task.Delay(250);
                _count += 1;
            }
            return !(_count >= 80 || PortNumber == null || !_commsDataService.IsConnected(PortNumber));
        }
        #endregion

        #region Shutdown Unit

        /// <summary>
        /// Commands the unit off, either by writing the off index to the shutdown command point or,
        /// on the e-stop path, by writing 2 to the estop point. It then reads readGids once a
        /// second for up to 600 tries (about 10 minutes) until the state is off or off alarm. The
        /// e-stop path needs the off-alarm index and the normal path needs the off index; if the
        /// needed index is missing, nothing is written and the result depends only on the
        /// connection.
        /// </summary>
        private async Task<bool> ShutdownUnit(int offState, int stateGID, int shutdownGID, int offCmdIndex, int alarmOffState, bool eStop, int estopGID, int subStateGID, int[] readGids)
        {
            MultistateObj currentState = _deviceDataService.GetMultistateObj(stateGID.ToString());
            _count = 0;

            if (((alarmOffState != -1) && eStop) || (offState != -1 && !eStop))
            {
                if (eStop)
                {
                    // Both paths start with the current state's label and add the sub-state label
                    // only when its value is not 0. The normal path also adds a countdown.
                    BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + currentState.States[int.Parse(currentState.PresentValue)];
                    if (subStateGID != 0)
                    {
                        BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))] : BusyText;
                    }
                }
                else
                {
                    BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + currentState.States[int.Parse(currentState.PresentValue)];
                    if (subStateGID != 0)
                    {
                        BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))] + Environment.NewLine
                            + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                    else
                    {
                        // Shows the remaining seconds as minutes and seconds; 600 - 5 = 595 gives
                        // 9m 55s.
                        BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                    }
                }

                if (eStop)
                {
                    // The e-stop path sets the value 2 in the local model first, then sends that
                    // point to the controller.
                    _deviceDataService.UpdateValue(estopGID.ToString(), "2", ObjectType.Analog);
                    await _usbSerialComms.WriteNumericValueAsync(new[] { estopGID }, GetType().Name, false);
                }
                else
                {
                    // Saves the current command so CheckForShutdownCmd can put it back if the
                    // download fails.
                    Utilities.SavedState = int.Parse(_deviceDataService.GetMultistatePV(shutdownGID.ToString()));
                    _deviceDataService.UpdateValue(shutdownGID.ToString(), offCmdIndex.ToString(), ObjectType.Multistate);
                    await _usbSerialComms.WriteNumericValueAsync(new[] { shutdownGID }, GetType().Name, false);
                }

                // currentState is the object fetched before the loop. The exit test reads its
                // PresentValue, while the text below reads fresh values through the data service.
                while ((int.Parse(currentState.PresentValue) != offState && int.Parse(currentState.PresentValue) != alarmOffState) && PortNumber != null && _commsDataService.IsConnected(PortNumber) && _count < 600)
                {
                    // Reads the points in readGids so the next check and the busy text see new
                    // values.
                    await _usbSerialComms.ReadNumericValueAsync(readGids, false, GetType().Name);
                    await Task.Delay(1000);
                    _count += 1;

                    if (eStop)
                    {
                        BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + _deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))];
                        if (subStateGID != 0)
                        {
                            BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))] : BusyText;
                        }
                    }
                    else
                    {
                        BusyText = "Waiting for unit to shutdown." + Environment.NewLine + "Current State: " + _deviceDataService.GetMultistateObj(stateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(stateGID.ToString()))];
                        if (subStateGID != 0)
                        {
                            BusyText = int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString())) != 0 ? BusyText + " - " + _deviceDataService.GetMultistateObj(subStateGID.ToString()).States[int.Parse(_deviceDataService.GetMultistatePV(subStateGID.ToString()))] + Environment.NewLine
                                + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s") : BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                        }
                        else
                        {
                            BusyText = BusyText + Environment.NewLine + "Time Remaining: " + TimeSpan.FromSeconds(600 - _count).ToString(@"m\m\ ss\s");
                        }
                    }
                }
            }
            // True only when the loop stayed under 600 tries and the port is still set and
            // connected. When nothing was written, _count stays 0.
            return !(_count >= 600 || PortNumber == null || !_commsDataService.IsConnected(PortNumber));
        }

        /// <summary>
        /// Clears _stateUpdated and _count, sends the read, then subscribes OnReadDone so the reply
        /// can be flagged. The subscription is made after the awaited read.
        /// </summary>
        private async Task CheckUnitState(int stateGID)
        {
            BusyText = "Checking unit state";
            _stateUpdated = false;
            _count = 0;
            await _usbSerialComms.ReadNumericValueAsync(new[] { stateGID }, false, GetType().Name);
            _eventAggregator.GetEvent<ReadDone>().Subscribe(OnReadDone);
        }

        private void OnReadDone(ReadDoneEventArgs args)
        {
            // ReadDone carries the name of the view model that asked, so only events tagged with
            // this class count. The handler unsubscribes itself after the first match.
            if (args.ViewModel == GetType().Name)
            {
                _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
                _stateUpdated = true;
            }
        }
        #endregion

        #region Shutdown Command on Error

        /// <summary>
        /// Runs after failures. In application mode, with a shutdown command point whose value is
        /// not 0, it puts back the command saved in Utilities.SavedState. It writes 0 instead when
        /// nothing was saved (-1) or the saved value was the off command, then sends the point to
        /// the controller.
        /// </summary>
        private async Task CheckForShutdownCmd(int shutdownGID)
        {
            if (shutdownGID != 0 && _deviceDataService.GetDeviceState() == DeviceState.Application && int.Parse(_deviceDataService.GetMultistatePV(shutdownGID.ToString())) != 0)
            {
                if (Utilities.SavedState != -1 && Utilities.SavedState != _offCmdIndex)
                {
                    _deviceDataService.UpdateValue(_shutdownGID.ToString(), Utilities.SavedState.ToString(), ObjectType.Multistate);
                }
                else
                {
                    _deviceDataService.UpdateValue(_shutdownGID.ToString(), "0", ObjectType.Multistate);
                }
                await _usbSerialComms.WriteNumericValueAsync(new[] { shutdownGID }, GetType().Name, false);
            }
        }
        #endregion

        /// <summary>
        /// Removes the subscriptions listed below, including OnReadDone in case a state read never
        /// answered.
        /// </summary>
        public void Dispose()
        {
            _eventAggregator.GetEvent<PortSelectedEvent>().Unsubscribe(OnSelectedPortChanged);
            _eventAggregator.GetEvent<DeviceVerified>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<AfterConnectionBootLoad>().Unsubscribe(OnConnectionBootLoad);
            _eventAggregator.GetEvent<ReadDone>().Unsubscribe(OnReadDone);
            _eventAggregator.GetEvent<ShutdownMsgResult>().Unsubscribe(OnShutdownMsgResult);
        }
    }
}

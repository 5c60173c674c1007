using BelroLia.Model.DataObjects;
using BelroLia.UI.DataServices;
using BelroLia.UI.Event;
using BelroLia.UI.UtilityFunctions;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelroLia.UI.Communications.Serial.UsbSerial
{
    /// <summary>
    /// Talks to the unit controller on the USB serial port, shared by every screen. Requests go
    /// into one queue and a single worker sends them, so one request is on the wire at a time; a
    /// method returns once its request is queued, and its result arrives through the data services
    /// and the events (ReadDone, WriteDone, PingDone, AfterConnection, AfterConnectionBootLoad,
    /// AlarmTableReadEvent, DisconnectOnError). The viewModel argument is echoed back in the event
    /// so each screen picks out its own replies.
    ///
    /// Wire format (host = this class, unit = the controller; one request on the wire at a time,
    /// the unit answers each request except the two resets, and sends nothing unasked):
    ///
    ///   offset 0    1 byte   0xA5, start of frame
    ///   offset 1    1 byte   command: the Command enum value; a reply repeats the request's
    ///   offset 2    2 bytes  N, payload length
    ///   offset 4    N bytes  payload
    ///   offset 4+N  2 bytes  CRCCheck.GetMessageCRC of the frame (bytes 0 .. 3+N)
    ///
    /// Numbers are little-endian. The shortest frame is 6 bytes, the port's ReceivedBytesThreshold.
    /// Every reply payload starts with a status byte: 0 = done (ACK), 1 = refused (NAK: unknown
    /// GID, wrong mode, wrong sequence, bad CRC). A frame with a bad CRC or start byte is dropped.
    /// Numeric values are 4 bytes in the point's DataTypes: Float as IEEE-754 single, Int as int32,
    /// Uint as uint32; a multistate value is its state index as uint32. Text is ASCII; a unit may
    /// pad it with NULs.
    ///
    ///   Connect, Ping        request: -                       reply: status, mode (1 = boot loader, 2 = application)
    ///   ReadNumeric,         request: n u16, n x gid u16       reply: status, n u16, n x (gid u16, value)
    ///   ReadAfterWrite                                         (GIDs the unit has no numeric point for are left out)
    ///   WriteNumeric         request: n u16, n x (gid u16, value)   reply: status (NAK if any GID is unknown; the known ones are written)
    ///   GetInfo              request: n u16, n x gid u16       reply: status, n u16, n x (gid u16, label, min, max, states, value)
    ///                        label, min and max: u8 length + text; states: u16 length + text, the
    ///                        state names joined by ';', empty for an analog point; value: the
    ///                        present value as in ReadNumeric (0 for a text point)
    ///   GetAlarms            request: -                       reply: status, n u8, n x alarm code u8 (the alarm history, newest first)
    ///   GetGID               request: gid u16, option u8       reply: status, gid u16, u8 length + text
    ///   SetGID               request: gid u16, u8 length + text   reply: status
    ///   ResetToBoot,         request: -                       no reply: the unit restarts in its boot loader or its application
    ///   ResetToApp
    ///   FileXferReq          request: -                       reply: status (ACK in the boot loader)
    ///   Download             request: sequence u8, block (up to 512 bytes)   reply: status (ACK when the sequence is the one expected: 0 first, then +1, 255 wraps to 0)
    ///   FileXferDone         request: image length u32         reply: status (ACK when that many bytes came and, on a
    ///                                                           UV unit, the image's last two bytes hold the CRC of the
    ///                                                           rest; a DOAS unit takes its image as it is)
    ///
    /// A request unanswered for 5 s (the base class's timer) fails: its event carries status 2.
    /// Three such failures in a row mean the unit is gone, and DisconnectOnError is published.
    /// </summary>
    public class UsbSerialComms : SerialCommsPort
    {
        private const int BaudRate = 115200;
        private const int ReadTimeOut = 500;
        private const int WriteTimeOut = 500;
        private const int BufferSize = 4096;
        private const byte StartOfFrame = 0xA5;
        private const byte Ack = 0;
        private const int MaxTimeouts = 3;
        private const int NoReplyPause = 100;

        private readonly ISerialCommsDataService _commsDataService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IDeviceDataService _deviceDataService;
        private readonly IEventAggregator _eventAggregator;
        private readonly CRCCheck _crcCheck = new CRCCheck();

        private readonly ConcurrentQueue<Job> _queue = new ConcurrentQueue<Job>();
        private readonly SemaphoreSlim _pending = new SemaphoreSlim(0);
        private readonly object _receiveLock = new object();

        /// <summary>
        /// The request on the wire and the reply it waits for; Idle between requests.
        /// </summary>
        private Command _command;
        private TaskCompletionSource<byte[]> _reply;
        private int _received;
        private int _timeouts;
        private string _portNumber;

        private sealed class Job
        {
            public Func<Task> Work;
            public TaskCompletionSource<string> Done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public UsbSerialComms(ISerialCommsDataService serialCommsDataService, IMessageDialogService messageDialogService,
            IDeviceDataService deviceDataService, IEventAggregator eventAggregator)
            : base(BaudRate, ReadTimeOut, WriteTimeOut, BufferSize)
        {
            _commsDataService = serialCommsDataService;
            _messageDialogService = messageDialogService;
            _deviceDataService = deviceDataService;
            _eventAggregator = eventAggregator;
            _ = Task.Run(WorkAsync);
        }

        #region Connection

        /// <summary>
        /// Opens the port and shakes hands with the unit. On an answer the port counts as connected
        /// and AfterConnection (application) or AfterConnectionBootLoad (boot loader) follows; a port
        /// that won't open or a unit that doesn't answer gives DisconnectOnError. Returns null on
        /// success, otherwise the reason.
        /// </summary>
        public async Task<string> ConnectToDeviceAsync(string portNumber)
        {
            if (string.IsNullOrEmpty(portNumber))
            {
                return "No port selected";
            }
            ClearQueue();
            string error = null;
            try
            {
                OpenPort(portNumber);
                _portNumber = portNumber;
                _timeouts = 0;
                byte[] reply = null;
                await Enqueue(async () => reply = await TransactAsync(Command.Connect, Array.Empty<byte>()), true);
                if (IsAck(reply) && reply.Length >= 2)
                {
                    _commsDataService.SetConnected(portNumber, true);
                    DeviceState state = ToDeviceState(reply[1]);
                    _deviceDataService.SetDeviceState(state);
                    if (state == DeviceState.BootLoader)
                    {
                        _eventAggregator.GetEvent<AfterConnectionBootLoad>().Publish(new ConnectBootLoadEventArgs { PortNumber = portNumber });
                    }
                    else
                    {
                        _eventAggregator.GetEvent<AfterConnection>().Publish(new ConnectEventArgs { PortNumber = portNumber });
                    }
                    return null;
                }
                error = "The unit on " + portNumber + " did not answer.";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            _messageDialogService.ShowAlertDialog(error, "Connection Error", MessageIcon.Error);
            _eventAggregator.GetEvent<DisconnectOnError>().Publish();
            return error;
        }

        /// <summary>
        /// Drops what is queued, closes the port and marks it disconnected before returning. Safe
        /// to call again on a closed port.
        /// </summary>
        public async Task<string> DisconnectAsync(string portNumber)
        {
            ClearQueue();
            commsTimeout.Stop();
            _reply?.TrySetResult(null);
            _portNumber = null;
            if (CommPort != null && CommPort.IsOpen)
            {
                await ClosePortAsync();
            }
            if (portNumber != null)
            {
                _commsDataService.SetConnected(portNumber, false);
            }
            _deviceDataService.SetDeviceState(DeviceState.None);
            return null;
        }

        /// <summary>
        /// Drops every request still waiting; the one on the wire finishes.
        /// </summary>
        public void ClearQueue()
        {
            while (_queue.TryDequeue(out Job job))
            {
                job.Done.TrySetResult("Queue cleared");
            }
        }

        /// <summary>
        /// Asks the unit which program runs, sets the device state from the answer and publishes
        /// PingDone.
        /// </summary>
        public Task<string> PingController(string portNumber, string viewModel)
        {
            if (portNumber == null || portNumber != _portNumber)
            {
                return Task.FromResult("Port Not Open");
            }
            return Enqueue(async () =>
            {
                byte[] reply = await TransactAsync(Command.Ping, Array.Empty<byte>());
                if (IsAck(reply) && reply.Length >= 2)
                {
                    _deviceDataService.SetDeviceState(ToDeviceState(reply[1]));
                    _eventAggregator.GetEvent<PingDone>().Publish(new PingDoneEventArgs { ViewModel = viewModel });
                }
            });
        }

        #endregion

        #region Points

        /// <summary>
        /// Reads analog and multistate values in one request and publishes one ReadDone. A refresh
        /// is a user's re-read that replaces what the screen shows, so like a read-back its ReadDone
        /// has AfterWrite set.
        /// </summary>
        public Task<string> ReadNumericValueAsync(int[] gids, bool refresh, string viewModel)
        {
            return Enqueue(async () =>
            {
                bool ok = ApplyValues(await TransactAsync(Command.ReadNumeric, GidList(gids)), null);
                PublishReadDone(viewModel, refresh, ok);
            });
        }

        /// <summary>
        /// Writes the values the device data service holds for the GIDs and publishes one WriteDone
        /// when all is done. writeVerification reads the values back and fails the write when the
        /// unit holds other values; saveParams names the save-parameters GID, set to 1 afterwards
        /// to commit the values; eeprom, the default for settings, reads the points back and
        /// publishes that read as ReadDone with AfterWrite, the sign screens wait for that the unit
        /// holds what they show (a transient command such as the keypad command during a shutdown
        /// passes false); releaseComPort false keeps the caller waiting until the write is done
        /// instead of returning once it is queued.
        /// </summary>
        public Task<string> WriteNumericValueAsync(int[] gids, string viewModel, bool writeVerification = false, int? saveParams = null, bool eeprom = true, bool releaseComPort = true)
        {
            return Enqueue(async () =>
            {
                var sent = new Dictionary<int, byte[]>();
                foreach (int gid in gids ?? Array.Empty<int>())
                {
                    byte[] value = EncodeValue(gid);
                    if (value != null)
                    {
                        sent[gid] = value;
                    }
                }
                bool ok = IsAck(await TransactAsync(Command.WriteNumeric, ValueList(sent)));
                bool readBack = false;
                if (ok && (writeVerification || eeprom))
                {
                    readBack = ApplyValues(await TransactAsync(Command.ReadAfterWrite, GidList(sent.Keys.ToArray())), writeVerification ? sent : null);
                    ok = readBack || !writeVerification;
                }
                if (ok && saveParams.HasValue)
                {
                    ok = await SaveParametersAsync(saveParams.Value);
                }
                _eventAggregator.GetEvent<WriteDone>().Publish(new WriteDoneArgs { ViewModel = viewModel, Status = ok ? 1 : 2 });
                if (eeprom && readBack)
                {
                    PublishReadDone(viewModel, true, true);
                }
            }, !releaseComPort);
        }

        /// <summary>
        /// Reads one text point into the device data service and publishes one ReadDone. option is
        /// passed to the unit as it is (1 asks for a point's live text, such as the active alarms).
        /// </summary>
        public Task<string> GetGIDAsync(int gid, int option, string viewModel)
        {
            return Enqueue(async () =>
            {
                byte[] reply = await TransactAsync(Command.GetGID, new byte[] { (byte)gid, (byte)(gid >> 8), (byte)option });
                string text = ReadText(reply);
                if (text != null)
                {
                    _deviceDataService.UpdateValue(gid.ToString(), text, ObjectType.String);
                }
                PublishReadDone(viewModel, false, text != null);
            });
        }

        /// <summary>
        /// Writes the text the device data service holds for a text point, cut to the point's
        /// length, and publishes one WriteDone. writeVerification reads it back and compares;
        /// saveParams commits as for WriteNumericValueAsync.
        /// </summary>
        public Task<string> SetGIDAsync(int gid, ObjectType objectType, string viewModel, bool writeVerification = false, int? saveParams = null)
        {
            return Enqueue(async () =>
            {
                string text = _deviceDataService.GetStringPV(gid.ToString()) ?? "";
                int maxLength = _deviceDataService.GetStringObj(gid.ToString())?.MaxLength ?? 0;
                if (maxLength > 0 && text.Length > maxLength)
                {
                    text = text.Substring(0, maxLength);
                }
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                var payload = new List<byte> { (byte)gid, (byte)(gid >> 8), (byte)bytes.Length };
                payload.AddRange(bytes);
                bool ok = IsAck(await TransactAsync(Command.SetGID, payload.ToArray()));
                if (ok && writeVerification)
                {
                    ok = ReadText(await TransactAsync(Command.GetGID, new byte[] { (byte)gid, (byte)(gid >> 8), 0 })) == text;
                }
                if (ok && saveParams.HasValue)
                {
                    ok = await SaveParametersAsync(saveParams.Value);
                }
                _eventAggregator.GetEvent<WriteDone>().Publish(new WriteDoneArgs { ViewModel = viewModel, Status = ok ? 1 : 2 });
            });
        }

        /// <summary>
        /// Reads label, limits, states and present value of the points and stores them in the device
        /// data service; no event follows.
        /// </summary>
        public Task<string> GetParameterInfoAsync(int[] gids)
        {
            return Enqueue(async () =>
            {
                byte[] reply = await TransactAsync(Command.GetInfo, GidList(gids));
                if (!IsAck(reply) || reply.Length < 3)
                {
                    return;
                }
                int count = BitConverter.ToUInt16(reply, 1);
                int at = 3;
                for (int i = 0; i < count; i++)
                {
                    string address = BitConverter.ToUInt16(reply, at).ToString();
                    at += 2;
                    string label = ReadField(reply, ref at, 1);
                    string min = ReadField(reply, ref at, 1);
                    string max = ReadField(reply, ref at, 1);
                    string states = ReadField(reply, ref at, 2);
                    StoreValue(address, reply, at);
                    at += 4;
                    if (_deviceDataService.GetAnalogObj(address) != null)
                    {
                        _deviceDataService.UpdateLabel(address, label, ObjectType.Analog);
                        _deviceDataService.UpdateMinValue(address, min);
                        _deviceDataService.UpdateMaxValue(address, max);
                    }
                    else if (_deviceDataService.GetMultistateObj(address) != null)
                    {
                        _deviceDataService.UpdateLabel(address, label, ObjectType.Multistate);
                        if (states.Length > 0)
                        {
                            _deviceDataService.SetStates(address, states.Split(';').ToList());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads the unit's alarm history into the device data service, each code with its text,
        /// then publishes AlarmTableReadEvent, also after a failed read so the alarm screen keeps
        /// polling.
        /// </summary>
        public Task<string> ReadAlarmValuesAsync()
        {
            return Enqueue(async () =>
            {
                byte[] reply = await TransactAsync(Command.GetAlarms, Array.Empty<byte>());
                if (IsAck(reply) && reply.Length >= 2)
                {
                    List<string> texts = _deviceDataService.GetDeviceName() == DeviceName.DOAS_WSHP ? Utilities.dw_alarms : Utilities.uv_alarms;
                    var alarms = new ObservableCollection<AlarmObj>();
                    for (int i = 0; i < reply[1] && i + 2 < reply.Length; i++)
                    {
                        int code = reply[i + 2];
                        alarms.Add(new AlarmObj { Code = code, Description = code < texts.Count ? texts[code] : "Alarm " + code });
                    }
                    _deviceDataService.AddAlarms(alarms);
                }
                _eventAggregator.GetEvent<AlarmTableReadEvent>().Publish();
            });
        }

        #endregion

        #region Firmware download

        /// <summary>
        /// Restarts the unit in its boot loader; the unit doesn't answer, the caller pings.
        /// </summary>
        public Task<string> ResetToBootLoaderAsync()
        {
            return Enqueue(() => TransactAsync(Command.ResetToBoot, Array.Empty<byte>(), false));
        }

        public Task<string> ResetToApplicationAsync()
        {
            return Enqueue(() => TransactAsync(Command.ResetToApp, Array.Empty<byte>(), false));
        }

        /// <summary>
        /// Asks the boot loader to take an image; its acceptance sets the port's response flag.
        /// </summary>
        public Task<string> DownloadRequestAsync()
        {
            return Enqueue(async () => SetResponseOnAck(await TransactAsync(Command.FileXferReq, Array.Empty<byte>())));
        }

        /// <summary>
        /// Sends one block of the image; the unit's acceptance sets the port's response flag.
        /// </summary>
        public Task<string> DownloadBlocksAsync(byte[] block, byte sequence)
        {
            byte[] payload = new byte[block.Length + 1];
            payload[0] = sequence;
            Array.Copy(block, 0, payload, 1, block.Length);
            return Enqueue(async () => SetResponseOnAck(await TransactAsync(Command.Download, payload)));
        }

        /// <summary>
        /// Tells the boot loader the whole image has been sent; it accepts when the length matches
        /// and, on a UV unit, the image's CRC is right, which sets the port's response flag.
        /// </summary>
        public Task<string> DownloadCompleteAsync(byte[] image)
        {
            return Enqueue(async () => SetResponseOnAck(await TransactAsync(Command.FileXferDone, BitConverter.GetBytes((uint)image.Length))));
        }

        #endregion

        #region Queue and wire

        /// <summary>
        /// Queues a job for the worker. Returns once it is queued, or when wait is set once it has
        /// run; the result is null or the error text.
        /// </summary>
        private Task<string> Enqueue(Func<Task> work, bool wait = false)
        {
            var job = new Job { Work = work };
            _queue.Enqueue(job);
            _pending.Release();
            return wait ? job.Done.Task : Task.FromResult<string>(null);
        }

        private async Task WorkAsync()
        {
            while (true)
            {
                await _pending.WaitAsync();
                if (!_queue.TryDequeue(out Job job))
                {
                    continue;
                }
                try
                {
                    await job.Work();
                    job.Done.TrySetResult(null);
                }
                catch (Exception e)
                {
                    job.Done.TrySetResult(e.Message);
                }
            }
        }

        /// <summary>
        /// Sends one frame and waits for its reply payload; null when the port is closed or the
        /// unit did not answer in time.
        /// </summary>
        private async Task<byte[]> TransactAsync(Command command, byte[] payload, bool expectReply = true)
        {
            int length = payload.Length + 6;
            byte[] frame = new byte[length];
            frame[0] = StartOfFrame;
            frame[1] = (byte)command;
            frame[2] = (byte)payload.Length;
            frame[3] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, frame, 4, payload.Length);
            ushort crc = _crcCheck.GetMessageCRC(frame);
            frame[length - 2] = (byte)crc;
            frame[length - 1] = (byte)(crc >> 8);

            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_receiveLock)
            {
                commsTimeout.Stop();
                _received = 0;
                _command = command;
                _reply = expectReply ? reply : null;
                Array.Copy(frame, sndBfr, length);
            }
            string error = await SendMessageAsync(length, expectReply);
            if (error != null || !expectReply)
            {
                _command = Command.Idle;
                if (error == null)
                {
                    // The next send discards what is still in the output buffer, so a frame
                    // without a reply is given time to leave.
                    await Task.Delay(NoReplyPause);
                }
                return error == null ? Array.Empty<byte>() : null;
            }
            byte[] answer = await reply.Task;
            commsTimeout.Stop();
            _command = Command.Idle;
            if (answer != null)
            {
                _timeouts = 0;
            }
            return answer;
        }

        /// <summary>
        /// Collects the reply in rcvBfr. The event comes once a few bytes are there, so the rest of
        /// the frame is read here until it is whole or the read times out.
        /// </summary>
        protected override void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort port = (SerialPort)sender;
                lock (_receiveLock)
                {
                    while (port.IsOpen)
                    {
                        int wanted = port.BytesToRead > 0 ? port.BytesToRead : 1;
                        _received += port.Read(rcvBfr, _received, Math.Min(wanted, rcvBfr.Length - _received));
                        if (TakeFrame() || _received == rcvBfr.Length)
                        {
                            _received = 0;
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A read timeout leaves the partial frame for the next event; a closed port ends here.
            }
        }

        /// <summary>
        /// True once rcvBfr holds a whole frame; a frame with a good CRC answering the request on
        /// the wire completes it. Bytes before a start byte are dropped.
        /// </summary>
        private bool TakeFrame()
        {
            int start = Array.IndexOf(rcvBfr, StartOfFrame, 0, _received);
            if (start < 0)
            {
                _received = 0;
                return false;
            }
            if (start > 0)
            {
                Array.Copy(rcvBfr, start, rcvBfr, 0, _received - start);
                _received -= start;
            }
            if (_received < 4)
            {
                return false;
            }
            int length = rcvBfr[2] | (rcvBfr[3] << 8);
            if (length + 6 > rcvBfr.Length)
            {
                return true;
            }
            if (_received < length + 6)
            {
                return false;
            }
            byte[] frame = new byte[length + 6];
            Array.Copy(rcvBfr, frame, frame.Length);
            ushort crc = _crcCheck.GetMessageCRC(frame);
            if (frame[1] == (byte)_command && frame[length + 4] == (byte)crc && frame[length + 5] == (byte)(crc >> 8))
            {
                commsTimeout.Stop();
                _reply?.TrySetResult(frame.Skip(4).Take(length).ToArray());
            }
            return true;
        }

        /// <summary>
        /// The unit did not answer in 5 s: the request fails, and after three such failures in a
        /// row DisconnectOnError is published.
        /// </summary>
        protected override void OnTimeOut(object sender, EventArgs e)
        {
            commsTimeout.Stop();
            TaskCompletionSource<byte[]> reply = _reply;
            if (reply != null && reply.TrySetResult(null) && ++_timeouts >= MaxTimeouts)
            {
                _timeouts = 0;
                _eventAggregator.GetEvent<DisconnectOnError>().Publish();
            }
        }

        /// <summary>
        /// Makes a new port for each connection, since closing disposes the old one.
        /// </summary>
        private void OpenPort(string portNumber)
        {
            if (CommPort != null)
            {
                CommPort.DataReceived -= DataReceivedHandler;
                CommPort.Dispose();
            }
            CommPort = new SerialPort
            {
                PortName = portNumber,
                BaudRate = BaudRate,
                ReadTimeout = ReadTimeOut,
                WriteTimeout = WriteTimeOut,
                ReceivedBytesThreshold = 6,
                Encoding = Encoding.UTF8
            };
            CommPort.DataReceived += DataReceivedHandler;
            CommPort.Open();
        }

        #endregion

        #region Encoding

        /// <summary>
        /// Writes 1 to the save-parameters point, which has the unit keep the values written.
        /// </summary>
        private async Task<bool> SaveParametersAsync(int saveParamsGid)
        {
            return IsAck(await TransactAsync(Command.WriteNumeric, ValueList(new Dictionary<int, byte[]> { { saveParamsGid, BitConverter.GetBytes(1u) } })));
        }

        private static bool IsAck(byte[] reply)
        {
            return reply != null && reply.Length > 0 && reply[0] == Ack;
        }

        private static DeviceState ToDeviceState(byte mode)
        {
            return mode == 1 ? DeviceState.BootLoader : DeviceState.Application;
        }

        private void SetResponseOnAck(byte[] reply)
        {
            if (IsAck(reply) && _portNumber != null)
            {
                _commsDataService.SetResponse(_portNumber, true);
            }
        }

        private void PublishReadDone(string viewModel, bool afterWrite, bool ok)
        {
            _eventAggregator.GetEvent<ReadDone>().Publish(new ReadDoneEventArgs { ViewModel = viewModel, AfterWrite = afterWrite, Status = ok ? 1 : 2 });
        }

        private static byte[] GidList(int[] gids)
        {
            gids ??= Array.Empty<int>();
            var payload = new List<byte> { (byte)gids.Length, (byte)(gids.Length >> 8) };
            foreach (int gid in gids)
            {
                payload.Add((byte)gid);
                payload.Add((byte)(gid >> 8));
            }
            return payload.ToArray();
        }

        private static byte[] ValueList(Dictionary<int, byte[]> values)
        {
            var payload = new List<byte> { (byte)values.Count, (byte)(values.Count >> 8) };
            foreach (var value in values)
            {
                payload.Add((byte)value.Key);
                payload.Add((byte)(value.Key >> 8));
                payload.AddRange(value.Value);
            }
            return payload.ToArray();
        }

        /// <summary>
        /// Stores each value of a numeric reply as the point's text: a float with the point's decimal
        /// digits, an int or an unsigned int as the analog point's data type says, a state index for
        /// a multistate point. With
        /// expected, also checks each value is the one sent. False for a failed or refused reply.
        /// </summary>
        private bool ApplyValues(byte[] reply, Dictionary<int, byte[]> expected)
        {
            if (!IsAck(reply) || reply.Length < 3)
            {
                return false;
            }
            bool same = true;
            int count = BitConverter.ToUInt16(reply, 1);
            for (int i = 0, at = 3; i < count && at + 6 <= reply.Length; i++, at += 6)
            {
                int gid = BitConverter.ToUInt16(reply, at);
                string address = gid.ToString();
                if (expected != null && expected.TryGetValue(gid, out byte[] sent) && !sent.SequenceEqual(reply.Skip(at + 2).Take(4)))
                {
                    same = false;
                }
                StoreValue(address, reply, at + 2);
            }
            return same;
        }

        /// <summary>
        /// Stores the 4-byte value at data[at] as the point's text (see ApplyValues).
        /// </summary>
        private void StoreValue(string address, byte[] data, int at)
        {
            switch (_deviceDataService.GetAnalogDataType(address))
            {
                case DataTypes.Float:
                    _deviceDataService.UpdateValue(address, BitConverter.ToSingle(data, at).ToString("F" + _deviceDataService.GetDecimalDigits(address)), ObjectType.Analog);
                    break;
                case DataTypes.Int:
                    _deviceDataService.UpdateValue(address, BitConverter.ToInt32(data, at).ToString(), ObjectType.Analog);
                    break;
                case DataTypes.Uint:
                    _deviceDataService.UpdateValue(address, BitConverter.ToUInt32(data, at).ToString(), ObjectType.Analog);
                    break;
                default:
                    _deviceDataService.UpdateValue(address, BitConverter.ToUInt32(data, at).ToString(), ObjectType.Multistate);
                    break;
            }
        }

        /// <summary>
        /// The 4 bytes of a point's cached value in its data type, or null when the point is not a
        /// numeric point or its value is not a number.
        /// </summary>
        private byte[] EncodeValue(int gid)
        {
            string address = gid.ToString();
            DataTypes type = _deviceDataService.GetAnalogDataType(address);
            string text = type == DataTypes.None ? _deviceDataService.GetMultistatePV(address) : _deviceDataService.GetAnalogPV(address);
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                return null;
            }
            switch (type)
            {
                case DataTypes.Float:
                    return BitConverter.GetBytes((float)value);
                case DataTypes.Int:
                    return BitConverter.GetBytes((int)Math.Round(value));
                default:
                    return BitConverter.GetBytes((uint)Math.Round(value));
            }
        }

        /// <summary>
        /// The text of a GetGID reply without its NUL padding and blanks, or null when refused.
        /// </summary>
        private static string ReadText(byte[] reply)
        {
            if (!IsAck(reply) || reply.Length < 4)
            {
                return null;
            }
            int at = 3;
            return ReadField(reply, ref at, 1).Trim('\0', ' ');
        }

        /// <summary>
        /// Reads a text field with a length prefix of the given size and moves past it.
        /// </summary>
        private static string ReadField(byte[] data, ref int at, int prefix)
        {
            int length = prefix == 1 ? data[at] : BitConverter.ToUInt16(data, at);
            at += prefix;
            length = Math.Min(length, data.Length - at);
            string text = Encoding.ASCII.GetString(data, at, length);
            at += length;
            return text;
        }

        #endregion
    }
}

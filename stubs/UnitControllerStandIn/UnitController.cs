// Stand-in for the unit controller (a device that can't be had here), used to run the program and
// its tests without one. It plays the unit on a serial port: it answers the service tool's framed
// requests from the points of a GID table, keeps an alarm history, switches between boot loader
// and application and takes a firmware image.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using BelroLia.UI.Communications.Serial.UsbSerial;

namespace BelroLia.Stubs.UnitController
{
    /// <summary>
    /// Plays one unit controller on a serial port (115200 8N1). Frames: 0xA5, command, payload
    /// length u16, payload, CRC u16 (CRCCheck.GetMessageCRC of the frame, low byte first). Each
    /// reply repeats the request's command and starts its payload with a status byte (0 ACK, 1
    /// NAK). Starts in application mode (2); ResetToBoot / ResetToApp switch to the boot loader (1)
    /// and back without a reply. A UV unit's boot loader takes only an image that ends in its CRC; a
    /// DOAS unit's (MODELNAME "DOAS") takes a complete image as it is. All state belongs to the
    /// instance, so several can run in one process.
    /// </summary>
    public sealed class UnitController : IDisposable
    {
        public const int BootLoaderMode = 1;
        public const int ApplicationMode = 2;

        private const byte StartByte = 0xA5;
        private const byte Ack = 0;
        private const byte Nak = 1;
        private const int MaxBlock = 512;
        // A partial frame that gets no new byte for this long is taken for noise: its start byte is
        // dropped and the reader looks for the next one.
        private static readonly TimeSpan StaleFrame = TimeSpan.FromMilliseconds(100);

        private readonly object sync = new object();
        private readonly CRCCheck crc = new CRCCheck();
        private readonly Dictionary<int, Point> points;
        private readonly Dictionary<string, Point> byLabel = new Dictionary<string, Point>();
        private readonly List<byte> alarms = new List<byte>();

        private SerialPort port;
        private Thread thread;
        private volatile bool stopping;

        private int mode = ApplicationMode;
        private MemoryStream image;         // the image being received, null when no transfer runs
        private byte nextSequence;
        private byte[] installedImage;
        private readonly bool checksImageCrc; // a UV unit's boot loader checks the image's CRC trailer, a DOAS unit's doesn't
        private double? unitStateBeforeStop; // UNITSTATE before KEYPADUNITCMD / SHUTDOWNOVRD stopped it

        /// <param name="gidTablePath">The GID table CSV the unit's points come from.</param>
        /// <param name="alarmCodes">The alarm history, newest first; each code 0..255.</param>
        public UnitController(string gidTablePath, IEnumerable<int> alarmCodes)
        {
            points = GidTable.Load(gidTablePath);
            foreach (Point p in points.Values)
            {
                if (!byLabel.ContainsKey(p.Label))
                {
                    byLabel.Add(p.Label, p);
                }
            }
            checksImageCrc = !(byLabel.TryGetValue("MODELNAME", out Point model) && model.Text == "DOAS");
            foreach (int code in alarmCodes ?? new int[0])
            {
                if (code < 0 || code > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(nameof(alarmCodes), code, "An alarm code is one byte (0..255).");
                }
                alarms.Add((byte)code);
            }
        }

        /// <summary>1 = boot loader, 2 = application.</summary>
        public int Mode
        {
            get { lock (sync) { return mode; } }
        }

        /// <summary>The last image whose FileXferDone was ACKed (CRC slot included), or null.</summary>
        public byte[] InstalledImage
        {
            get { lock (sync) { return installedImage; } }
        }

        /// <summary>Opens the port (115200 8N1) and answers requests on a background thread until disposed.</summary>
        public void Start(string portName)
        {
            if (port != null)
            {
                throw new InvalidOperationException("The unit controller stand-in is already started.");
            }
            var sp = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None,
                ReadTimeout = 50,
                WriteTimeout = 2000,
            };
            sp.Open();
            // Like a unit that has just powered up, ignore whatever was sent before it listened.
            sp.DiscardInBuffer();
            port = sp;
            thread = new Thread(Run) { IsBackground = true, Name = "UnitController " + portName };
            thread.Start();
        }

        public void Dispose()
        {
            stopping = true;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(2000);
            }
            if (port != null)
            {
                try { port.Dispose(); } catch (IOException) { }
            }
        }

        // ---- serial side -------------------------------------------------------------------

        private void Run()
        {
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            DateTime lastByte = DateTime.UtcNow;
            while (!stopping)
            {
                int n = 0;
                try
                {
                    n = port.Read(chunk, 0, chunk.Length);
                }
                catch (TimeoutException)
                {
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    if (stopping || !port.IsOpen)
                    {
                        return;
                    }
                    Thread.Sleep(100);
                }
                if (n > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        buffer.Add(chunk[i]);
                    }
                    lastByte = DateTime.UtcNow;
                }
                else if (buffer.Count > 0 && DateTime.UtcNow - lastByte > StaleFrame)
                {
                    buffer.RemoveAt(0);
                    lastByte = DateTime.UtcNow;
                }
                TakeFrames(buffer);
            }
        }

        /// <summary>Answers every whole frame at the front of the buffer and removes it.</summary>
        private void TakeFrames(List<byte> buffer)
        {
            while (true)
            {
                int start = buffer.IndexOf(StartByte);
                if (start < 0)
                {
                    buffer.Clear();
                    return;
                }
                buffer.RemoveRange(0, start);
                if (buffer.Count < 6)
                {
                    return;
                }
                int length = buffer[2] | (buffer[3] << 8);
                if (buffer.Count < length + 6)
                {
                    return;
                }
                byte[] frame = buffer.GetRange(0, length + 6).ToArray();
                ushort sum = crc.GetMessageCRC(frame);
                if (frame[length + 4] != (byte)sum || frame[length + 5] != (byte)(sum >> 8))
                {
                    // Bad CRC: no reply; resync on the next start byte.
                    buffer.RemoveAt(0);
                    continue;
                }
                buffer.RemoveRange(0, length + 6);
                var payload = new byte[length];
                Array.Copy(frame, 4, payload, 0, length);
                byte[] reply;
                lock (sync)
                {
                    reply = Handle(frame[1], payload);
                }
                if (reply != null)
                {
                    Send(frame[1], reply);
                }
            }
        }

        private void Send(byte command, byte[] payload)
        {
            var frame = new byte[payload.Length + 6];
            frame[0] = StartByte;
            frame[1] = command;
            frame[2] = (byte)payload.Length;
            frame[3] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, frame, 4, payload.Length);
            ushort sum = crc.GetMessageCRC(frame);
            frame[frame.Length - 2] = (byte)sum;
            frame[frame.Length - 1] = (byte)(sum >> 8);
            try
            {
                port.Write(frame, 0, frame.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is TimeoutException)
            {
                // The host went away; the next request (if any) gets a reply again.
            }
        }

        // ---- the unit ----------------------------------------------------------------------

        /// <summary>The reply payload for one request, or null for none (the resets).</summary>
        private byte[] Handle(byte command, byte[] payload)
        {
            var r = new Reader(payload);
            try
            {
                switch ((Command)command)
                {
                    case Command.Connect:
                    case Command.Ping:
                        return new[] { Ack, (byte)mode };
                    case Command.ResetToBoot:
                        mode = BootLoaderMode;
                        image = null;
                        return null;
                    case Command.ResetToApp:
                        mode = ApplicationMode;
                        image = null;
                        return null;
                    case Command.FileXferReq:
                    case Command.Download:
                    case Command.FileXferDone:
                        if (mode != BootLoaderMode)
                        {
                            return new[] { Nak };
                        }
                        return Transfer((Command)command, r);
                    case Command.ReadNumeric:
                    case Command.ReadAfterWrite:
                    case Command.WriteNumeric:
                    case Command.GetInfo:
                    case Command.GetAlarms:
                    case Command.GetGID:
                    case Command.SetGID:
                        if (mode != ApplicationMode)
                        {
                            return new[] { Nak };
                        }
                        return PointCommand((Command)command, r);
                    default:
                        // Idle, ReadString, WriteString and unknown numbers are not part of the protocol.
                        return new[] { Nak };
                }
            }
            catch (EndOfStreamException)
            {
                // The request payload was too short for its command.
                return new[] { Nak };
            }
        }

        private byte[] PointCommand(Command command, Reader r)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply); // little-endian
            switch (command)
            {
                case Command.ReadNumeric:
                case Command.ReadAfterWrite:
                {
                    int[] gids = ReadGids(r);
                    var items = new List<Point>();
                    foreach (int gid in gids)
                    {
                        Point p;
                        if (points.TryGetValue(gid, out p) && p.IsNumeric)
                        {
                            items.Add(p);
                        }
                    }
                    w.Write(Ack);
                    w.Write((ushort)items.Count);
                    foreach (Point p in items)
                    {
                        w.Write((ushort)p.Gid);
                        WriteValue(w, p);
                    }
                    break;
                }
                case Command.WriteNumeric:
                {
                    int n = r.U16();
                    var gids = new int[n];
                    var values = new byte[n][];
                    for (int i = 0; i < n; i++)
                    {
                        gids[i] = r.U16();
                        values[i] = r.Bytes(4);
                    }
                    bool allKnown = true;
                    for (int i = 0; i < n; i++)
                    {
                        Point p;
                        if (points.TryGetValue(gids[i], out p) && p.IsNumeric)
                        {
                            p.Number = DecodeValue(p, values[i]);
                            FollowCommand(p);
                        }
                        else
                        {
                            allKnown = false;
                        }
                    }
                    w.Write(allKnown ? Ack : Nak);
                    break;
                }
                case Command.GetInfo:
                {
                    int[] gids = ReadGids(r);
                    var items = new List<Point>();
                    foreach (int gid in gids)
                    {
                        Point p;
                        if (points.TryGetValue(gid, out p))
                        {
                            items.Add(p);
                        }
                    }
                    w.Write(Ack);
                    w.Write((ushort)items.Count);
                    foreach (Point p in items)
                    {
                        w.Write((ushort)p.Gid);
                        WriteText8(w, p.Label);
                        WriteText8(w, p.Min);
                        WriteText8(w, p.Max);
                        byte[] states = Ascii(p.Kind == PointKind.Multistate ? string.Join(";", p.States) : "", ushort.MaxValue);
                        w.Write((ushort)states.Length);
                        w.Write(states);
                        WriteValue(w, p);
                    }
                    break;
                }
                case Command.GetAlarms:
                {
                    int n = Math.Min(alarms.Count, byte.MaxValue);
                    w.Write(Ack);
                    w.Write((byte)n);
                    for (int i = 0; i < n; i++)
                    {
                        w.Write(alarms[i]);
                    }
                    break;
                }
                case Command.GetGID:
                {
                    int gid = r.U16();
                    // An option byte after the GID, if sent, is not used.
                    Point p;
                    if (points.TryGetValue(gid, out p) && p.Kind == PointKind.Text)
                    {
                        w.Write(Ack);
                        w.Write((ushort)gid);
                        WriteText8(w, p.Text);
                    }
                    else
                    {
                        w.Write(Nak);
                        w.Write((ushort)gid);
                        w.Write((byte)0);
                    }
                    break;
                }
                case Command.SetGID:
                {
                    int gid = r.U16();
                    int length = r.U8();
                    string text = Encoding.ASCII.GetString(r.Bytes(length));
                    int nul = text.IndexOf('\0');
                    if (nul >= 0)
                    {
                        text = text.Substring(0, nul);
                    }
                    Point p;
                    if (points.TryGetValue(gid, out p) && p.Kind == PointKind.Text)
                    {
                        p.Text = text;
                        w.Write(Ack);
                    }
                    else
                    {
                        w.Write(Nak);
                    }
                    break;
                }
            }
            w.Flush();
            return reply.ToArray();
        }

        private byte[] Transfer(Command command, Reader r)
        {
            switch (command)
            {
                case Command.FileXferReq:
                    image = new MemoryStream();
                    nextSequence = 0;
                    return new[] { Ack };
                case Command.Download:
                {
                    byte sequence = r.U8();
                    byte[] block = r.Rest();
                    if (image == null || sequence != nextSequence || block.Length > MaxBlock)
                    {
                        return new[] { Nak };
                    }
                    image.Write(block, 0, block.Length);
                    nextSequence = unchecked((byte)(nextSequence + 1));
                    return new[] { Ack };
                }
                default: // FileXferDone
                {
                    uint length = r.U32();
                    bool ok = false;
                    if (image != null && image.Length == length && length >= 2)
                    {
                        byte[] data = image.ToArray();
                        ushort sum = crc.GetMessageCRC(data);
                        ok = !checksImageCrc || data[data.Length - 2] == (byte)sum && data[data.Length - 1] == (byte)(sum >> 8);
                        if (ok)
                        {
                            installedImage = data;
                        }
                    }
                    // Either way the transfer is over; a new one starts with FileXferReq.
                    image = null;
                    return new[] { ok ? Ack : Nak };
                }
            }
        }

        /// <summary>What the unit does when a command point is written.</summary>
        private void FollowCommand(Point p)
        {
            switch (p.Label)
            {
                case "CLEARALARMHISTORY":
                    if (p.Number != 0)
                    {
                        alarms.Clear();
                        p.Number = 0;
                    }
                    break;
                case "KEYPADUNITCMD":
                    int off = p.StateIndex("Off");
                    if (off < 0)
                    {
                        break;
                    }
                    if (p.Number == off)
                    {
                        StopUnit("Off");
                    }
                    else
                    {
                        RestartUnit();
                    }
                    break;
                case "SHUTDOWNOVRD":
                    if (p.Number == 2)
                    {
                        StopUnit("Off Alarm");
                    }
                    else if (p.Number == 0)
                    {
                        RestartUnit();
                    }
                    break;
            }
        }

        private void StopUnit(string stateName)
        {
            Point unitState;
            if (!byLabel.TryGetValue("UNITSTATE", out unitState) || unitState.StateIndex(stateName) < 0)
            {
                return;
            }
            bool stopped = unitState.Number == unitState.StateIndex("Off") || unitState.Number == unitState.StateIndex("Off Alarm");
            if (unitStateBeforeStop == null && !stopped)
            {
                unitStateBeforeStop = unitState.Number;
            }
            unitState.Number = unitState.StateIndex(stateName);
        }

        private void RestartUnit()
        {
            Point unitState;
            if (unitStateBeforeStop == null || !byLabel.TryGetValue("UNITSTATE", out unitState))
            {
                return;
            }
            unitState.Number = unitStateBeforeStop.Value;
            unitStateBeforeStop = null;
        }

        // ---- encoding ----------------------------------------------------------------------

        private static int[] ReadGids(Reader r)
        {
            int n = r.U16();
            var gids = new int[n];
            for (int i = 0; i < n; i++)
            {
                gids[i] = r.U16();
            }
            return gids;
        }

        private static void WriteValue(BinaryWriter w, Point p)
        {
            switch (p.Kind)
            {
                case PointKind.Float:
                    w.Write((float)p.Number);
                    break;
                case PointKind.Int:
                    w.Write((int)Math.Clamp(p.Number, int.MinValue, int.MaxValue));
                    break;
                default:
                    w.Write((uint)Math.Clamp(p.Number, 0, uint.MaxValue));
                    break;
            }
        }

        private static double DecodeValue(Point p, byte[] value)
        {
            switch (p.Kind)
            {
                case PointKind.Float:
                    return BinaryPrimitives.ReadSingleLittleEndian(value);
                case PointKind.Int:
                    return BinaryPrimitives.ReadInt32LittleEndian(value);
                default:
                    return BinaryPrimitives.ReadUInt32LittleEndian(value);
            }
        }

        private static void WriteText8(BinaryWriter w, string text)
        {
            byte[] bytes = Ascii(text, byte.MaxValue);
            w.Write((byte)bytes.Length);
            w.Write(bytes);
        }

        private static byte[] Ascii(string text, int maxLength)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");
            if (bytes.Length > maxLength)
            {
                Array.Resize(ref bytes, maxLength);
            }
            return bytes;
        }

        /// <summary>Little-endian reader over a request payload; throws EndOfStreamException when it runs short.</summary>
        private sealed class Reader
        {
            private readonly byte[] data;
            private int pos;

            public Reader(byte[] data)
            {
                this.data = data;
            }

            public byte U8()
            {
                return Bytes(1)[0];
            }

            public ushort U16()
            {
                return BinaryPrimitives.ReadUInt16LittleEndian(Bytes(2));
            }

            public uint U32()
            {
                return BinaryPrimitives.ReadUInt32LittleEndian(Bytes(4));
            }

            public byte[] Bytes(int count)
            {
                if (pos + count > data.Length)
                {
                    throw new EndOfStreamException();
                }
                var result = new byte[count];
                Array.Copy(data, pos, result, 0, count);
                pos += count;
                return result;
            }

            public byte[] Rest()
            {
                return Bytes(data.Length - pos);
            }
        }
    }
}

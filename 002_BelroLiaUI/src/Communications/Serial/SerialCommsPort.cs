/*
 * Serves as the base for serial communication. Every instance shares one static SerialPort and
 * static send and receive buffers, and each constructor call replaces them. A subclass fills
 * sndBfr, calls SendMessageAsync, and handles incoming data and the five-second timeout in its
 * abstract handlers. SendMessageAsync returns null on success or an error text. IsClosing raises
 * PropertyChanged around ClosePortAsync.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace BelroLia.UI.Communications.Serial
{
    public abstract class SerialCommsPort : INotifyPropertyChanged
    {

        #region Global Variables

        /// <summary>
        /// Static, so creating a second instance closes and replaces the port seen by all
        /// instances.
        /// </summary>
        public static SerialPort CommPort;
        protected static byte[] sndBfr;
        protected static byte[] rcvBfr;
        protected System.Timers.Timer commsTimeout;
        private bool _isClosing;
        #endregion

        #region Properties

        #region IsClosing

        public bool IsClosing
        {
            get => _isClosing;
            set
            {
                _isClosing = value;
                OnPropertyChanged(nameof(IsClosing));
            }
        }
        #endregion
        #endregion

        #region Constructor
        public SerialCommsPort(int baudRate, int readTimeOut, int writeTimeOut, int bfrSize)
        {
            if (CommPort != null && CommPort.IsOpen)
            {
                CommPort.Close();
            }
            // A ReceivedBytesThreshold of 6 raises DataReceived only once at least six bytes are
            // buffered.
            CommPort = new SerialPort
            {
                BaudRate = baudRate,
                ReadTimeout = readTimeOut,
                WriteTimeout = writeTimeOut,
                ReceivedBytesThreshold = 6,
                Encoding = Encoding.UTF8
            };
            IsClosing = false;
            sndBfr = new byte[bfrSize];
            rcvBfr = new byte[bfrSize];
            CommPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            // Runs for 5000 ms and starts only when SendMessageAsync is called with timerEnable
            // set.
            commsTimeout = new System.Timers.Timer()
            {
                Interval = 5000,
            };
            commsTimeout.Elapsed += OnTimeOut;
        }
        #endregion

        protected async Task<string> SendMessageAsync(int length, bool timerEnable)
        {
            if (!CommPort.IsOpen)
            {
                return "Port Not Open";
            }

            if (CommPort.IsOpen && CommPort.PortName != null)
            {
                try
                {
                    if (timerEnable)
                    {
                        commsTimeout.Start();
                    }
                    
                    // Clears stale bytes so any reply read afterwards belongs to this request.
                    CommPort.DiscardInBuffer();
                    CommPort.DiscardOutBuffer();
                    // Writes the first length bytes of sndBfr, so length must not exceed bfrSize.
                    await CommPort.BaseStream.WriteAsync(sndBfr, 0, length);
                    return null;
                }
                catch(Exception e)
                {
                    // Any write failure closes and disposes the port before the exception message
                    // is returned.
                    await ClosePortAsync();
                    return e.Message;
                }                
            }
            else
            {
                return "Port Not Open or Port Name does not exist";
            }
        }

        protected async Task ClosePortAsync()
        {
            IsClosing = true;
            CommPort.Close();
            // IsClosing stays true for this two-second wait between Close and Dispose.
            await Task.Delay(2000);
            CommPort.Dispose();
            IsClosing = false;
            
        }

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected abstract void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e);

        protected abstract void OnTimeOut(object sender, EventArgs e);
        #endregion
    }
}

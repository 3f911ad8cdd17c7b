using System;
using System.Linq;
using System.Threading;
using System.Timers;

namespace libRFID.Business
{
    /// <summary>
    /// Manages the comunication with an wand.
    /// </summary>
    public class WandEmulator
    {
        #region Constants

        /// <summary>
        /// The periodic interval in which the emulator checks for new commands.
        /// </summary>
        private const int _readingInterval = 100;
         
        /// <summary>
        /// The interval of time waited before the client communication is considered dead.
        /// </summary>
        private const int _inactivityTimeOut = 2000;

        /// <summary>
        /// The status reply of a wand.
        /// </summary>
        public const string StatusPattern = ".:12000002AA01AAAAAA";

        /// <summary>
        /// The ping query and reply of a wand.
        /// </summary>
        public const string PingPattern = "$:0\r\n";

        #endregion

        #region Fields

        /// <summary>
        /// Serializes text and byte writes so replies from the emulator thread and writes from
        /// callers do not interleave on the connection.
        /// </summary>
        private readonly object _writingLock = new object();

        /// <summary>
        /// Guards the termination and disconnect flags so Terminate sets both together.
        /// </summary>
        private readonly object _terminateLock = new object();

        /// <summary>
        /// Signals that the emulator must terminate operation.
        /// </summary>
        private bool _toTerminate;

        /// <summary>
        /// Signals that the emulator must disconnect.
        /// </summary>
        private bool _disconnectOnTermination;

        /// <summary>
        /// The underlying connection to the device.
        /// </summary>
        private readonly DeviceReader _deviceReader;

        /// <summary>
        /// The emulator thread.
        /// </summary>
        private Thread _mainThread;

        /// <summary>
        /// The timer measuring inactivity in the communication with the device.
        /// </summary>
        private System.Timers.Timer _inactivityTimer;

        /// <summary>
        /// Signature of the event handler that is notified when the thread terminates.
        /// </summary>
        public event EventHandler Terminated;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the emulator for the wand.
        /// </summary>
        /// <param>The reader used to read and write from and to the wand.</param>
        public WandEmulator(DeviceReader deviceReader)
        {
            _deviceReader = deviceReader;
            // A 2000 ms limit: the client must send something at least that often, or the emulator
            // disconnects.
            _inactivityTimer = new System.Timers.Timer(_inactivityTimeOut);
            _inactivityTimer.Elapsed += On_InactivityTimer_Elapsed;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Address of the device to which this reader communicates.
        /// </summary>
        public string DeviceAddress
        {
            get
            {
                return _deviceReader.DeviceAddress;
            }
        }
        /// <summary>
        /// Called when the inactivity period has elapsed.
        /// </summary>
        private void On_InactivityTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            Terminate(true);
        }

        /// <summary>
        /// Checks whether or not the emulator has available data.
        /// </summary>
        /// <returns>True if the emulator has available data, false otherwise.</returns>
        public bool CheckAvailableData()
        {
            return _deviceReader.CheckAvailableData();
        }

        /// <summary>
        /// Reads text from the device given the data read.
        /// </summary>
        /// <returns>String with the data read.</returns>
        public string Read()
        {
            // Drains everything pending into one string. The result is empty when nothing was
            // pending, and null after a read error, which has already requested termination.
            string res = String.Empty; 
            try
            {
                // Several queries that arrive together come back as one string. For example,
                // "$:06000E\r\n$:0\r\n" equals neither query and gets no reply.
                while (_deviceReader.CheckAvailableData())
                    res += _deviceReader.ReadAsText();
            }
            catch (Exception)
            {
                Terminate(true);
                return null;
            }

            return res;
        }

        /// <summary>
        /// Sends text through the connection to a device.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <returns>True if the message was sent sucessfully, false otherwise.</returns>
        public Boolean Write(string message)
        {
            // Any exception while writing stops the emulator with a disconnect.
            try
            {
                lock (_writingLock)
                    return _deviceReader.WriteText(message);
            }
            catch (Exception)
            {
                Terminate(true);
                return false;
            }
        }

        /// <summary>
        /// Sends a range of bytes through the connection to a device.
        /// </summary>
        /// <param name="data">The byte array containing the bytes to be sent.</param>
        /// <param name="numBytes">The count of bytes to be sent.</param>
        /// <returns>True if the message was sent sucessfully, false otherwise.</returns>
        public Boolean Write(byte[] data, int numBytes)
        {
            try
            {
                lock (_writingLock)
                    return _deviceReader.Write(data, numBytes);
            }
            catch (Exception)
            {
                Terminate(true);
                return false;
            }
        }

        /// <summary>
        /// Opens the connection to the device and starts the emulator thread.
        /// </summary>
        public void Start()
        {
            // Resets the flags so a terminated emulator can be started again, once its previous
            // thread has ended. The timer starts before the thread, so inactivity counts from this
            // call.
            if (_mainThread != null)
                _mainThread.Join();
            this._toTerminate = false;
            this._disconnectOnTermination = true;
            this._inactivityTimer.Start();
     

            // Creates and starts a new thread for reading.
            _mainThread = new Thread(new ThreadStart(this.MainThread));
            _mainThread.Start();
        }

        /// <summary>
        /// Main emulator thread.
        /// </summary>
        private void MainThread()
        {
            while (!this._toTerminate)
            {
                // The flag is rechecked after the sleep so a Terminate during the pause skips the
                // read.
                Thread.Sleep(_readingInterval);
                if (this._toTerminate)
                    break;

                string incomingPacket = this.Read();
                // Read may have called Terminate on an error, so the loop stops before using a
                // null result.
                if (this._toTerminate)
                    break;

                // Any non-empty input keeps the connection alive, even input that matches neither
                // query.
                if (incomingPacket != null && !incomingPacket.Equals(""))
                {
                    _inactivityTimer.Stop();
                    _inactivityTimer.Start();

                    // Exact match, trailing CRLF included; extra or partial text gets no reply.
                    if (incomingPacket.Equals(TagReader.modeQuery))
                    {
                        // The status reply is written without a trailing CRLF, while a ping is
                        // echoed back unchanged.
                        Write(StatusPattern);
                    }
                    else if (incomingPacket.Equals(PingPattern))
                    {
                        Write(PingPattern);
                    }
                }
            }

            // Stopped so the timer does not call Terminate after the thread has ended.
            _inactivityTimer.Stop();

            // With disconnect false the connection stays open and Terminated is not raised.
            if (this._disconnectOnTermination)
            {
                this._deviceReader.Disconnect();
                if (Terminated != null)
                    Terminated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Signals that the thread must be terminated.
        /// </summary>
        /// <param name="disconnect">Determines if the device must disconnect itself after termination.</param>
        public void Terminate(bool disconnect)
        {
            lock (this._terminateLock)
            {
                // The emulator thread reads these flags without the lock, so a stop takes effect
                // at its next check.
                this._toTerminate = true;
                this._disconnectOnTermination = disconnect;
            }
        }

        #endregion
    }
}

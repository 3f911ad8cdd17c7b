using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;

namespace libRFID.Business
{
    /// <summary>
    /// Represents an abstract interface which for every device: manages the communication
    /// and provides specific methods for reading the tags.
    /// </summary>
    public abstract class TagReader
    {
        #region Enumerations

        #region TagReaderType

        /// <summary>
        /// Types of tag readers.
        /// </summary>
        public enum TagReaderType
        {
            /// <summary>
            /// Returned when the device could not be identified or did not answer.
            /// </summary>
            Unknown,
            Wand,
            Board,
            Phone
        }
        #endregion

        #endregion
        
        #region Constants

        /// <summary>
        /// The mode query of a wand or a phone.
        /// </summary>
        public const string modeQuery = "$:06000E\r\n";

        /// <summary>
        /// The pattern of every RFID tag ID.
        /// </summary>
        public const string tagPattern = "E[a-zA-Z0-9]{15}";

        /// <summary>
        /// The pattern of the start of a data block.
        /// </summary>
        public const string DataPrefix = "DATA\n";

        /// <summary>
        /// The pattern of the end of a data block.
        /// </summary>
        public const string DataSuffix = "/DATA";

        /// <summary>
        /// The pattern of data received.
        /// </summary>
        private const string _dataPattern = "(DATA\n)([\\s\\S]+)(/DATA)";

        /// <summary>
        /// The instruction for making the found sound.
        /// </summary>
        private const string _foundBeep = "$:1600010190281401000000\r\n";

        /// <summary>
        /// The instruction for making the lost sound.
        /// </summary>
        private const string _lostBeep = "$:16000102BC140701000000\r\n";

        /// <summary>
        /// The periodic interval in which the reader reads for new data.
        /// </summary>
        private const int _readingInterval = 100;

        /// <summary>
        /// The interval of time waited before the sound is over.
        /// </summary>
        private const int _beepTimeOut = 2000;

        /// <summary>
        /// The interval of time waited before the client communication is considered dead.
        /// </summary>
        protected const int _inactivityTimeOut = 10000;

        #endregion

        #region Fields

        #region DelegateFields

        /// <summary>
        /// Represents an event that returns the tags read by the reader.
        /// </summary>
        public delegate void IncomingTagsEventHandler(object sender, String[] tags);

        /// <summary>
        /// Represents an event that returns the data received from phone.
        /// </summary>
        public delegate void IncomingDataEventHandler(object sender, String data);

        /// <summary>
        /// Raised on the reader thread only when ReadTags reports a change. It carries the whole
        /// current set, and an empty array means every tag was lost.
        /// </summary>
        public event IncomingTagsEventHandler IncomingTags;

        /// <summary>
        /// Raised on the reader thread with the text between the data markers. It is checked only
        /// on iterations where the tag set did not change.
        /// </summary>
        public event IncomingDataEventHandler IncomingData;
        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Guards the termination and disconnect flags so Terminate sets both together.
        /// </summary>
        private readonly Object _terminateLock = new Object();

        /// <summary>
        /// The buffer with the reply from the device.
        /// </summary>
        protected String _buffer = String.Empty;

        /// <summary>
        /// The list of all tags being read in the last iteration.
        /// </summary>
        protected HashSet<String> _lastTagsSet = new HashSet<String>();
        
        /// <summary>
        /// The list of all tags being read in the current iteration.
        /// </summary>
        protected readonly HashSet<String> _currentTagsSet = new HashSet<String>();
        
        /// <summary>
        /// Signals that the reader must terminate operation.
        /// </summary>
        private Boolean _toTerminate;
        
        /// <summary>
        /// Signals that the reader must disconnect.
        /// </summary>
        private Boolean _disconnectOnTermination;
        
        /// <summary>
        /// When set, a found or lost beep follows every reported change in the tag set.
        /// </summary>
        private readonly Boolean _makeConfirmationSound;

        /// <summary>
        /// The underlying connection to the device.
        /// </summary>
        protected readonly DeviceReader _deviceReader;
        
        /// <summary>
        /// The reader thread.
        /// </summary>
        private Thread _mainThread;

        /// <summary>
        /// The timer measuring inactivity in the communication with the device.
        /// </summary>
        protected readonly System.Timers.Timer _inactivityTimer;

        /// <summary>
        /// Signature of the event handler that is notified when the thread terminates.
        /// </summary>
        public event EventHandler Terminated;

        #endregion

        #region Constructor

        /// <summary>
        /// The timer is only armed by Start. Its Elapsed event fires on a pool thread and repeats
        /// every period until stopped. Terminate only sets flags, so repeated calls are harmless.
        /// </summary>
        protected TagReader(DeviceReader deviceReader, Boolean makeConfirmationSound)
        {
            _deviceReader = deviceReader;
            _makeConfirmationSound = makeConfirmationSound;
            
            _inactivityTimer = new System.Timers.Timer(_inactivityTimeOut);
            _inactivityTimer.Elapsed += On_InactivityTimer_Elapsed;
        }

        #endregion

        #region Methods

        #region ReadingTags

        /// <summary>
        /// Reads the tags from the device into the current set of tags.
        /// </summary>
        /// <returns>True if the set of tags read has changed, false otherwise.</returns>
        protected abstract Boolean ReadTags();
        #endregion

        /// <summary>
        /// Gets the type of the given tag reader.
        /// </summary>
        /// <param name="reader">The tag reader for which the type is searched.</param>
        /// <returns>Type of the given tag reader.</returns>
        internal static TagReaderType GetTagReaderType(TagReader reader)
        {
            // Exact type comparison, so a subclass of WandReader or BoardReader yields Unknown.
            if (reader.GetType() == typeof(WandReader))
            {
                if (!(reader as WandReader).IsPhone)
                    return TagReaderType.Wand;
                else
                    return TagReaderType.Phone;
            }
            else if (reader.GetType() == typeof(BoardReader))
                return TagReaderType.Board;
            return TagReaderType.Unknown;
        }

        /// <summary>
        /// Queries the status of a device and retrieves its type.
        /// </summary>
        /// <returns>Type of the given device.</returns>
        public static TagReaderType CheckReaderType(String deviceAddress)
        {
            // Opens a separate connection just to identify the device. The reader built here is
            // never started, and the connection is closed whatever the outcome.
            DeviceReader deviceReader = new XDeviceReader(deviceAddress);

            if (deviceReader.Connect())
            {
                TagReaderType type;
                try
                {
                    TagReader reader = TagReaderFactory.BuildTagReader(deviceReader);
                    if (reader != null)
                        type = GetTagReaderType(reader);
                    else type = TagReaderType.Unknown;
                }
                catch
                {
                    // Any failure while identifying the device is reported as Unknown rather than
                    // thrown.
                    type = TagReaderType.Unknown;
                }

                deviceReader.Disconnect();
                return type;
            }
            return TagReaderType.Unknown;
        }

        /// <summary>
        /// Address of the device to which this reader communicates.
        /// </summary>
        public String DeviceAddress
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
            // Fires when no reply has restarted the timer for 10000 ms, and ends the reader with a
            // disconnect.
            Terminate(true);
        }

        /// <summary>
        /// Check whether or not the reader has available data.
        /// </summary>
        /// <returns>True if the reader has available data, false otherwise.</returns>
        public Boolean CheckAvailableData()
        {
            return _deviceReader.CheckAvailableData();
        }

        /// <summary>
        /// Reads the data from the device and inserts them into a buffer.
        /// </summary>
        /// <param name="data">The buffer in which to put the new data read.</param>
        /// <param name="offset">The offset from where to put the new data in the buffer.</param>
        /// <returns>Number of read count of new data.</returns>
        public int Read(ref byte[] data, int offset)
        {
            return _deviceReader.Read(ref data, offset);
        }

        /// <summary>
        /// Reads the text from the device.
        /// </summary>
        /// <returns>String with the text read.</returns>
        public String ReadAsText()
        {
            return _deviceReader.ReadAsText();
        }

        /// <summary>
        /// Makes the sound produced when a tag was found or lost on this board.
        /// </summary>
        /// <param name="found">Boolean representing whether the tag was found or lost.</param>
        /// <returns>True if the sound was made wihout any problem, false otherwise.</returns>
        private Boolean MakeConfirmationSound(Boolean found)
        {
            // The reader thread sleeps for 2000 ms after a beep, so no polling happens meanwhile.
            // If the write is not accepted, there is no wait.
            if (!_deviceReader.WriteText(found ? _foundBeep : _lostBeep))
                return false;
            Thread.Sleep(_beepTimeOut);
            return true;
        }

        /// <summary>
        /// Sends text through the connection to a device.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <returns>True if the message was sent sucessfully, false otherwise.</returns>
        public Boolean Write(String message)
        {
            // An exception also stops the reader with a disconnect.
            try
            {
                // Writes the message through the connection.
                return _deviceReader.WriteText(message);
            }
            catch (Exception)
            {
                Terminate(true);
                return false;
            }
        }


        /// <summary>
        /// Opens the connection to the device and starts the reader thread.
        /// </summary>
        public void Start()
        {
            // Resets the flags so a terminated reader can be started again, once its previous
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
        /// Main reader thread.
        /// </summary>
        private void MainThread()
        {
            while (!this._toTerminate)
            {
                // The flag is rechecked after the sleep so a Terminate during the pause sends no
                // further query.
                Thread.Sleep(_readingInterval);
                if (this._toTerminate)
                    break;

                // Acquires the tags read from the device.
                if (ReadTags())
                {
                    // ToArray gives handlers a snapshot that the next read's Clear will not
                    // affect.
                    if (IncomingTags != null)
                        IncomingTags(this, _currentTagsSet.ToArray());

                    // A found beep when any tag remains, a lost beep when the set became empty.
                    if (_makeConfirmationSound)
                        MakeConfirmationSound(_currentTagsSet.Count > 0);
                }
                else
                {
                    if (Regex.IsMatch(_buffer, _dataPattern))
                        if (IncomingData != null)
                        {
                            // Group 2 is the text between the markers. The match is greedy, so
                            // with two blocks it runs from the first "DATA\n" to the last "/DATA".
                            String message = Regex.Match(_buffer, _dataPattern).Groups[2].Value;
                            IncomingData(this, message);
                        }
                }
            }

            // Stopped so the timer does not call Terminate after the thread has ended.
            _inactivityTimer.Stop();

            // With disconnect false the connection stays open and Terminated is not raised.
            if (_disconnectOnTermination)
            {
                _deviceReader.Disconnect();
                if (Terminated != null)
                    Terminated(this, new EventArgs());
            }
        }

        /// <summary>
        /// Signals that the thread must be terminated.
        /// </summary>
        /// <param name="disconnect">Determines if the device must disconnect itself after termination.</param>
        public void Terminate(Boolean disconnect)
        {
            // MainThread reads these flags without the lock, so a stop takes effect at its next
            // check.
            lock (this._terminateLock)
            {
                this._toTerminate = true;
                this._disconnectOnTermination = disconnect;
            }
        }


        #endregion
    }
}

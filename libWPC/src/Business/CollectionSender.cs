/*
 * Runs the sending side of a collection exchange over a wand emulator. Start writes the collection
 * data and launches a high-priority thread that polls the device and removes receiver polls from
 * the incoming text. The thread then reacts to whole replies: the receiver's list of existing
 * files triggers sending the database, and each OK is matched against the kind of message last
 * sent. That match either raises the next event or, for file chunks, sends the following chunk.
 * Callers drive the remaining steps from those events through WriteNumFiles, WriteFileInfo,
 * StartWritingFile and WriteEnd. Terminate only sets flags; the thread then closes any open file,
 * returns the device to reading and raises Terminated.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using libRFID.Business;
using libWPC.Model;

namespace libWPC.Business
{
    /// <summary>
    /// Class that handles collection sending
    /// </summary>
    public class CollectionSender
    {
        // Events
        public event EventHandler Started;
        public event EventHandler SentDatabase;
        public event EventHandler SentNumFiles;
        /// <summary>
        /// Raised when the receiver confirms a FILE block; the file itself is sent only after
        /// StartWritingFile.
        /// </summary>
        public event SentFileInfoEventHandler SentFileInfo;
        /// <summary>
        /// Carries the running total of bytes sent, including the chunk just written.
        /// </summary>
        public event SentFileChunkEventHandler SentFileChunk;
        /// <summary>
        /// Raised once the confirmed chunks cover the whole file length, after the file has been
        /// closed.
        /// </summary>
        public event EventHandler SentFile;
        public event TerminatedEventHandler Terminated;

        // Delegates
        public delegate void SentFileInfoEventHandler(object sender, FileInfo fileInfo);
        public delegate void SentFileChunkEventHandler(object sender, long bytesSent);
        public delegate void TerminatedEventHandler(object sender, bool succesfull, string reason);

        // Constants
        private const int _readingInterval = 10;
        /// <summary>
        /// Size of each file chunk; CollectionReceiver uses the same constant for its buffer size
        /// and its flush size.
        /// </summary>
        public const int FileChunkLength = 8092;
        /// <summary>
        /// Each message is a header, a body and an end marker; the receiver recognizes a message by
        /// its end marker and strips both markers by length.
        /// </summary>
        public const string DBData = "DATABASE\n";
        public const string EndDBData = "ENDDATABASE\n";
        public const string NumFilesData = "NUMFILES\n";
        public const string EndNumFilesData = "ENDNUMFILES\n";
        public const string FileData = "FILE\n";
        public const string EndFileData = "ENDFILE\n";
        /// <summary>
        /// Sent alone and without a newline; the receiver matches it by equality.
        /// </summary>
        public const string EndData = "END";

        // Listening thread
        private Thread _listeningThread;

        // The device to which we are sending
        private WandEmulator _targetDevice;
        // Last data sent, for checking that we are receiving the expected confirmation
        private DataSent _lastDataSent;
        // Existing files at the device
        private List<string> _existingFiles = new List<string>();
        // Received data
        private string _buffer = string.Empty;

        // Current file
        private FileInfo _currentFileInfo;
        // Current file stream
        private FileStream _currentFile;
        // Current file sent
        private long _currentFileSent = 0;
        // The buffer for the file chunks
        private byte[] _fileBuffer = new byte[FileChunkLength];

        // Transfer result
        private bool _transferSuccessful = false;
        // Indicates if the thread should terminate; set from other threads too
        private volatile bool _toTerminate = false;
        // Reason for termination
        private string _terminationReason = string.Empty;

        /// <summary>
        /// Gets the files that are already in the target
        /// </summary>
        public System.Collections.Generic.IList<string> ExistingFiles
        {
            get
            {
                // AsReadOnly wraps the list held at the time of the call; a later EXISTING message
                // replaces the list, and earlier wrappers keep showing the old one.
                return _existingFiles.AsReadOnly();
            }
        }

        /// <summary>
        /// Initializes a new instance of the CollectionSender class
        /// </summary>
        public CollectionSender(string targetDevice)
        {
            _targetDevice = WPCEnv.Instance.OutputManager.GetWandEmulator(targetDevice);
        }

        /// <summary>
        /// Starts the sending thread for a collection
        /// </summary>
        /// <param name="collectionData">The collection data to send</param>
        public void Start(string collectionData)
        {
            // The collection data goes out framed by DATA markers before the listening thread
            // exists; replies are only read once the thread starts.
            string toSend = "DATA\n" + collectionData + "/DATA";

            // Ask the receiving peer if we are ready to send
            _targetDevice.Write(toSend);
            _targetDevice.Terminate(false);

            // Flags are reset before the thread starts, so the new loop does not see a previous
            // run's termination.
            _transferSuccessful = false;
            _toTerminate = false;
            _terminationReason = string.Empty;

            // Listen
            _listeningThread = new Thread(new ThreadStart(ListeningThread));
            _listeningThread.Priority = ThreadPriority.Highest;
            _listeningThread.Start();
        }
        
        /// <summary>
        /// Listens for the start confirmation or termination
        /// </summary>
        private void ListeningThread()
        {
            // The last text read
            string read = string.Empty;

            // Ends when Terminate sets the flag or the device is reported disconnected; success
            // then depends only on whether WriteEnd was called.
            while (!_toTerminate &&
                WPCEnv.Instance.OutputManager.IsDeviceConnected(_targetDevice.DeviceAddress))
            {
                try
                {
                    // Check if the device has data available
                    if (!_targetDevice.CheckAvailableData())
                    {
                        Thread.Sleep(_readingInterval);
                        continue;
                    }

                    // The receiver's reader polls while the emulator is paused: its polls are no
                    // part of the answers and are dropped wherever they fall.
                    read = _targetDevice.Read();
                    // The buffer keeps text across reads until one of the checks below consumes
                    // it.
                    _buffer = (_buffer + read).Replace(WandEmulator.PingPattern, string.Empty);
                }
                catch (Exception ex)
                {
                    // After a caught exception, the reply checks below still run once on the
                    // current buffer before the loop sees the flag.
                    Terminate(ex.Message);
                }

                // Check if we are starting
                if (_buffer.EndsWith(CollectionReceiver.EndExistingData))
                {
                    // Remove headers
                    int dataStart = CollectionReceiver.ExistingData.Length;
                    // Example: EXISTING\na\nENDEXISTING\n is 9 + 2 + 12 = 23 characters long,
                    // giving the body a\n, which splits to one name; empty entries are dropped, so
                    // an empty list yields no names.
                    int dataLength = _buffer.Length - CollectionReceiver.ExistingData.Length - 
                        CollectionReceiver.EndExistingData.Length;
                    string fileNames = _buffer.Substring(dataStart, dataLength);
                    _existingFiles = fileNames.Split(new string[] { "\n" },
                        StringSplitOptions.RemoveEmptyEntries).ToList();
                    
                    // Clear buffer
                    _buffer = string.Empty;

                    // The database is sent straight from the thread, not by a caller, and marks
                    // Database as the last data sent.
                    WriteCollectionDatabase();
                    if (Started != null)
                        Started(this, new EventArgs());
                }
                else if (_buffer.Equals("OK"))
                {
                    // Confirmation
                    _buffer = string.Empty;

                    // OK carries no content, so its meaning comes from _lastDataSent, which each
                    // Write method sets.
                    switch (_lastDataSent)
                    {
                        case DataSent.Database:
                            if (SentDatabase != null)
                                SentDatabase(this, new EventArgs());
                            break;
                        case DataSent.NumFiles:
                            if (SentNumFiles != null)
                                SentNumFiles(this, new EventArgs());
                            break;
                        case DataSent.FileInfo:
                            if (SentFileInfo != null)
                                SentFileInfo(this, _currentFileInfo);
                            break;
                        case DataSent.FileChunk:
                            // Example with 20000 bytes: StartWritingFile sends 8092, each OK sends
                            // another chunk, bringing the total to 16184 and then 20000, and the
                            // next OK finds 20000 >= 20000, closes the file and raises SentFile.
                            if (_currentFileSent >= _currentFileInfo.Length)
                            {
                                StopWritingFile();
                                if (SentFile != null)
                                    SentFile(this, new EventArgs());
                            }
                            else
                            {
                                WriteFileChunk();
                                if (SentFileChunk != null)
                                    SentFileChunk(this, _currentFileSent);
                            }
                            break;
                        // Before anything is sent, _lastDataSent holds None, the enum's default;
                        // the OK is dropped and the loop restarts.
                        case DataSent.None:
                            // We have not yet sent anything
                            continue;
                    }
                }
                else if (_buffer.Equals("NO"))
                {
                    // Denied
                    _buffer = string.Empty;
                    // The reason names the target device as the devices view model lists it.
                    Terminate(string.Format(libWPCStrings.General.SharingDenied, ViewModel.VMMain.Instance.DevicesVM.GetDevice(_targetDevice.DeviceAddress).Name));
                }
                else if (_buffer.Equals("Terminated"))
                {
                    // Cancelled
                    _buffer = string.Empty;
                    // The receiver sends this from its own Terminate, including after END, so an
                    // empty reason together with the flag set by WriteEnd reports success.
                    Terminate(string.Empty);
                }
            }

            // After a deny or a termination the receiver's reader polls again at once. A poll read
            // after that answer never reaches the emulator, so it is answered here.
            if (read != null && read.Length > WandEmulator.PingPattern.Length && read.EndsWith(WandEmulator.PingPattern))
                _targetDevice.Write(WandEmulator.PingPattern);

            // Stop writing file if necessary, on this thread that reads it, however the loop ended
            if (_currentFile != null)
                StopWritingFile();

            // Return to read state
            _targetDevice.Start();

            // Raised on the listening thread, after the device is back in its read state.
            if (Terminated != null)
                Terminated(this, _transferSuccessful, _terminationReason);
        }

        /// <summary>
        /// Writes the collection database to the stream
        /// </summary>
        private void WriteCollectionDatabase()
        {
            string toSend = CollectionSender.DBData;
            toSend += WPCEnv.Instance.Database.SerializeOwnCollection();
            toSend += CollectionSender.EndDBData;

            // The body is the serialized own collection that the receiver passes to its import.
            _targetDevice.Write(toSend);
            _lastDataSent = DataSent.Database;
        }

        /// <summary>
        /// Writes the number of files
        /// </summary>
        /// <param name="numFiles">Number of files</param>
        public void WriteNumFiles(int numFiles)
        {
            string toSend = CollectionSender.NumFilesData;
            toSend += numFiles.ToString();
            toSend += CollectionSender.EndNumFilesData;

            _targetDevice.Write(toSend);
            _lastDataSent = DataSent.NumFiles;
        }

        /// <summary>
        /// Writes the information for a file
        /// </summary>
        /// <param name="fileInfo">Information of the file</param>
        public void WriteFileInfo(FileInfo fileInfo)
        {
            string toSend = CollectionSender.FileData;
            // Name and length each end with a newline so the receiver can read them as two lines;
            // only the file name is sent, not its directory.
            toSend += fileInfo.Name + "\n";
            toSend += fileInfo.Length.ToString() + "\n";
            toSend += CollectionSender.EndFileData;

            _targetDevice.Write(toSend);
            _lastDataSent = DataSent.FileInfo;
            // Kept for the confirmation: SentFileInfo passes it on and StartWritingFile opens it.
            _currentFileInfo = fileInfo;
        }

        /// <summary>
        /// Starts writing the file data to the stream
        /// </summary>
        public void StartWritingFile()
        {
            // Needs a prior WriteFileInfo; the first chunk is written at once, and later chunks
            // follow from each OK in the listening loop.
            _currentFile = File.OpenRead(_currentFileInfo.FullName);
            _currentFileSent = 0;

            WriteFileChunk();

            // Set after the first chunk so that the next OK is routed to the chunk branch.
            _lastDataSent = DataSent.FileChunk;
        }

        /// <summary>
        /// Writes a chunk of FileChunkLength from the current file to the stream
        /// </summary>
        private void WriteFileChunk()
        {
            // Read may return fewer bytes than the buffer holds, such as the last 3816 of a
            // 20000-byte file. A zero-length read or a failed device write ends the transfer with
            // an error reason, and only bytes that were written are counted.
            int chunkLength = _currentFile.Read(_fileBuffer, 0, _fileBuffer.Length);
            if (chunkLength <= 0 || !_targetDevice.Write(_fileBuffer, chunkLength))
                Terminate(string.Format(libWPCStrings.General.ErrorSendingFile, 
                    _currentFileInfo.Name));
            else
                _currentFileSent += chunkLength;
        }

        /// <summary>
        /// Stops writing the current file
        /// </summary>
        private void StopWritingFile()
        {
            // Called from the listening thread, which is also the thread that reads the file.
            _currentFile.Close();
            _currentFile.Dispose();
            _currentFile = null;
        }

        /// <summary>
        /// Notifies the other device that we are finished
        /// </summary>
        public void WriteEnd()
        {
            // Success is recorded before END is written; the loop ends when the receiver answers
            // with Terminated.
            _transferSuccessful = true;
            _targetDevice.Write(CollectionSender.EndData);
        }

        /// <summary>
        /// Terminates the sending process; the listening thread closes the current file
        /// </summary>
        public void Terminate(string reason)
        {
            // Writes nothing to the device and touches no file; the listening thread sees the
            // volatile flag on its next check and does the cleanup.
            _terminationReason = reason;
            _toTerminate = true;
        }

        /// <summary>
        /// Kinds of message awaiting confirmation; None means nothing has been sent yet.
        /// </summary>
        private enum DataSent
        {
            None,
            Database,
            NumFiles,
            FileInfo,
            FileChunk
        }
    }
}

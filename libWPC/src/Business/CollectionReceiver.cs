/*
 * Runs the receiving side of a collection exchange over a tag reader. Start sends the names of
 * files already at the receiving path, then launches a high-priority thread that polls the device
 * every few milliseconds. While no file stream is open, incoming text builds up in a buffer until
 * it ends with one of CollectionSender's end markers. The database block is imported, the file
 * count and file details are raised as events, and a bare END finishes the transfer. Each accepted
 * message is answered with OK so the sender can move on. Once StartReadingFile opens a file,
 * incoming bytes go to it in chunks until its announced length is reached.
 */
using System;
using System.Threading;
using System.IO;
using libWPC.Model;
using libRFID.Business;

namespace libWPC.Business
{
    /// <summary>
    /// Implements a collection receiver
    /// </summary>
    public class CollectionReceiver
    {
        // Events
        public event EventHandler ReceivedDatabase;
        /// <summary>
        /// Raised on the reading thread with the count parsed from a NUMFILES block.
        /// </summary>
        public event ReceivedNumFilesEventHandler ReceivedNumFiles;
        /// <summary>
        /// Raised on the reading thread with the name and length from a FILE block; bytes are only
        /// written to disk after StartReadingFile opens the file.
        /// </summary>
        public event ReceivedFileInfoEventHandler ReceivedFileInfo;
        /// <summary>
        /// Carries the running total of bytes received for the current file, not the size of the
        /// chunk just flushed.
        /// </summary>
        public event ReceivedFileChunkEventHandler ReceivedFileChunk;
        /// <summary>
        /// Raised once when the reading loop ends; succesfull is true only after the END message
        /// arrived.
        /// </summary>
        public event TerminatedEventHandler Terminated;
        
        // Delegates
        public delegate void ReceivedNumFilesEventHandler(object sender, int numFiles);
        public delegate void ReceivedFileInfoEventHandler(object sender, string fileName, long fileLength);
        public delegate void ReceivedFileChunkEventHandler(object sender, long bytesReceived);
        public delegate void TerminatedEventHandler(object sender, bool succesfull, string reason);

        // Constants
        private const int _readingInterval = 10;
        /// <summary>
        /// Header and end marker framing the list of existing file names sent to the sender, each
        /// name followed by a newline.
        /// </summary>
        public const string ExistingData = "EXISTING\n";
        public const string EndExistingData = "ENDEXISTING\n";

        // Reading thread
        private Thread _readingThread;

        // The sender device
        private TagReader _senderDevice;
        private string _senderName;
        // The data being received
        private string _buffer = string.Empty;

        // Last file length
        private long _currentFileLength;
        // The stream currently being received
        private Stream _currentFile;
        // The bytes received for this file
        private long _currentFileReceived;
        // The buffer for the file chunks
        private byte[] _fileBuffer = new byte[CollectionSender.FileChunkLength];
        // Chunk received
        private long _currentChunkReceived;

        // Receiving path
        private string _receivingPath = string.Empty;
        // Received file
        private string _currentFilePath = string.Empty;

        // Received successfully
        private bool _transferSuccessful = false;
        // Indicates if the thread should terminate; set from other threads too
        private volatile bool _toTerminate = false;

        // Termination reason
        private string _terminationReason = string.Empty;

        /// <summary>
        /// Initializes a new instance of the CollectionReceiver class
        /// </summary>
        public CollectionReceiver(string senderAddress, string senderName)
        {
            _senderDevice = WPCEnv.Instance.InputManager.GetTagReader(senderAddress);
            _senderName = senderName;
        }

        /// <summary>
        /// Starts the reading thread on the sender device
        /// </summary>
        /// <param name="receivingPath">The path for receiving collection files</param>
        /// <param name="existingFiles">The files already existing in the path</param>
        public void Start(string receivingPath, System.Collections.Generic.List<string> existingFiles)
        {
            // Flags and reason are cleared before the thread starts, so a previous run's result
            // does not leak into the new Terminated event.
            _transferSuccessful = false;
            _toTerminate = false;
            _terminationReason = string.Empty;
            _receivingPath = receivingPath;

            // For example, a.jpg and b.jpg give EXISTING\na.jpg\nb.jpg\nENDEXISTING\n; a null or
            // empty list sends only the two markers.
            string existingString = CollectionReceiver.ExistingData;
            if (existingFiles != null)
            {
                foreach (string file in existingFiles)
                    existingString += file + "\n";
            }
            existingString += CollectionReceiver.EndExistingData;

            // Send existing files
            _senderDevice.Write(existingString);
            // Start reading
            _readingThread = new Thread(new ThreadStart(ReadingThread));
            _readingThread.Priority = ThreadPriority.Highest;
            _readingThread.Start();
        }

        /// <summary>
        /// Reads the incoming data
        /// </summary>
        private void ReadingThread()
        {
            // Runs until Terminate sets the flag or the device is reported disconnected; a
            // disconnect ends the loop without a reason, so Terminated then reports failure with
            // an empty reason.
            while (!_toTerminate &&
                WPCEnv.Instance.InputManager.IsDeviceConnected(_senderDevice.DeviceAddress))
            {
                try
                {
                    // Check if the device has data available
                    if (!_senderDevice.CheckAvailableData())
                    {
                        Thread.Sleep(_readingInterval);
                        continue;
                    }

                    // Check if we are reading a file or data
                    if (_currentFile == null)
                    {
                        // Text is appended because one message can arrive over several reads; it
                        // is parsed only once its end marker sits at the buffer's tail.
                        _buffer += _senderDevice.ReadAsText();

                        // Check data format patterns
                        if (_buffer.EndsWith(CollectionSender.EndDBData))
                        {
                            // Remove headers
                            int dataStart = CollectionSender.DBData.Length;
                            // Strips the header and end marker by their lengths, so the buffer
                            // must start with the DATABASE header for the body to come out right.
                            int dataLength = _buffer.Length - CollectionSender.DBData.Length -
                                CollectionSender.EndDBData.Length;
                            string data = _buffer.Substring(dataStart, dataLength);
                            
                            // Clear buffer
                            _buffer = string.Empty;

                            // Try to import collection, through the view model so the app lists it
                            if (ViewModel.VMMain.Instance.DatabaseVM.ImportSerializedCollection(_senderName, _receivingPath, data) != null)
                            {
                                // OK is sent only when the import returns a collection; a null
                                // result ends the exchange with an error reason instead.
                                WriteConfirmation();
                                if (ReceivedDatabase != null)
                                    ReceivedDatabase(this, new EventArgs());
                            }
                            else
                                Terminate(libWPCStrings.General.ErrorImportingCollection);
                        }
                        else if (_buffer.EndsWith(CollectionSender.EndNumFilesData))
                        {
                            // Remove headers
                            int dataStart = CollectionSender.NumFilesData.Length;
                            // Example: NUMFILES\n3ENDNUMFILES\n is 22 characters long, so the body
                            // starts at 9 and is 22 - 9 - 12 = 1 character long, giving 3.
                            int dataLength = _buffer.Length - CollectionSender.NumFilesData.Length -
                                CollectionSender.EndNumFilesData.Length;
                            string data = _buffer.Substring(dataStart, dataLength);

                            // Clear buffer
                            _buffer = string.Empty;

                            // The OK goes out before Int32.Parse runs; a parse failure is caught
                            // below and ends the exchange.
                            WriteConfirmation();

                            int numFiles = Int32.Parse(data);
                            if (ReceivedNumFiles != null)
                                ReceivedNumFiles(this, numFiles);
                        }
                        else if (_buffer.EndsWith(CollectionSender.EndFileData))
                        {
                            // Remove headers
                            int dataStart = CollectionSender.FileData.Length;
                            int dataLength = _buffer.Length - CollectionSender.FileData.Length -
                                CollectionSender.EndFileData.Length;
                            string data = _buffer.Substring(dataStart, dataLength);

                            // Clear buffer
                            _buffer = string.Empty;

                            WriteConfirmation();

                            // Process file info
                            StringReader reader = new StringReader(data);
                            // The body holds the name on its first line and the length on its
                            // second, in the order CollectionSender.WriteFileInfo writes them.
                            string fileName = reader.ReadLine();
                            long fileSize = Int64.Parse(reader.ReadLine());
                            reader.Close();

                            if (ReceivedFileInfo != null)
                                ReceivedFileInfo(this, fileName, fileSize);
                        }
                        else if (_buffer.Equals(CollectionSender.EndData))
                        {
                            // Clear buffer
                            _buffer = string.Empty;

                            // END is matched by equality and has no newline, so it cannot be
                            // confused with the ENDxxx markers, which all end in a newline;
                            // Terminate then writes Terminated, which ends the sender's loop.
                            _transferSuccessful = true;
                            Terminate(string.Empty);
                        }
                    }
                    else
                    {
                        // Read file data
                        int bytesRead = _senderDevice.Read(ref _fileBuffer, (int)_currentChunkReceived);

                        // A read with no bytes leaves the counters alone and loops straight back
                        // without sleeping.
                        if (bytesRead <= 0)
                            continue;

                        // Read is given the number of bytes already held in the chunk buffer. The
                        // chunk count is reset after every flush, while the file count is reset
                        // only when a new file starts.
                        _currentChunkReceived += bytesRead;
                        _currentFileReceived += bytesRead;

                        // Check if we have received a full chunk or file
                        if (_currentChunkReceived >= CollectionSender.FileChunkLength ||
                            _currentFileReceived >= _currentFileLength)
                        {
                            // Write file to file system
                            _currentFile.Write(_fileBuffer, 0, (int)_currentChunkReceived);

                            // Example with a 20000-byte file: flushes happen at 8092 and 16184
                            // bytes because the chunk is full, and at 20000 because the file is
                            // complete, writing the last 3816 bytes; each flush is confirmed with
                            // OK.
                            _currentChunkReceived = 0;

                            // Check if finished file
                            if (_currentFileReceived >= _currentFileLength)
                                StopReadingFile();

                            // The OK is sent after the file may have been closed, so the sender's
                            // next message can already be another FILE block or END.
                            WriteConfirmation();

                            if (ReceivedFileChunk != null)
                                ReceivedFileChunk(this, _currentFileReceived);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, whether from device reads, parsing or file writes, ends the
                    // loop through Terminate, with the exception message as the reason.
                    Terminate(ex.Message);
                }
            }

            // Return to read state
            _senderDevice.Start();

            // Handlers run on the reading thread, after the device has been returned to reading.
            if (Terminated != null)
                Terminated(this, _transferSuccessful, _terminationReason);
        }

        /// <summary>
        /// Writes a confirmation for receiving
        /// </summary>
        private void WriteConfirmation()
        {
            _senderDevice.Write("OK");
        }

        /// <summary>
        /// Writes a deny for receiving
        /// </summary>
        public void WriteDeny()
        {
            // Refuses an exchange without starting the reading thread; the sender answers NO by
            // terminating with a sharing-denied reason.
            _senderDevice.Write("NO");
            _senderDevice.Start();
        }

        /// <summary>
        /// Notifies the other end that we are terminating the collection exchange
        /// </summary>
        private void WriteTermination()
        {
            // The sender's listening loop ends when its whole buffer equals this text.
            _senderDevice.Write("Terminated");
        }

        /// <summary>
        /// Starts reading a new file
        /// </summary>
        /// <param name="fileName">The file name</param>
        /// <param name="length">The file length</param>
        public void StartReadingFile(string fileName, long length)
        {
            // The combined path is resolved and must lie under the receiving directory, or
            // UnauthorizedAccessException is thrown before any file is created. The base gets a
            // trailing separator so that, for example, base C:\Col\ rejects C:\Collections\x under
            // the ordinal StartsWith.
            string path = Path.Combine(_receivingPath, fileName);
            string basePath = Path.GetFullPath(Path.Combine(_receivingPath, "."));
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal))
                throw new UnauthorizedAccessException("The file name is outside the receiving path: " + fileName);
            _currentFilePath = path;

            // Initialize reading data
            _currentFileLength = length;
            // FileMode.Create overwrites any file of that name; once this stream is set, the
            // reading loop treats all incoming data as file bytes rather than text.
            _currentFile = new FileStream(path, FileMode.Create);
            _currentFileReceived = 0;
        }

        /// <summary>
        /// Stops reading the current file
        /// </summary>
        public void StopReadingFile()
        {
            // Returns at once when no file is open, so a second call does nothing.
            if (_currentFile == null)
                return;

            // The length is read before closing; if fewer bytes than announced were written, as
            // when Terminate interrupts a transfer, the partial file is deleted.
            long written = _currentFile.Length;
            _currentFile.Close();
            _currentFile.Dispose();
            _currentFile = null;

            // If the whole file wasn't written, delete it
            if (written < _currentFileLength)
                File.Delete(_currentFilePath);
        }

        /// <summary>
        /// Terminates receiving
        /// </summary>
        public void Terminate(string reason)
        {
            // Sets the reason and the volatile flag the loop checks, closes and possibly deletes
            // an unfinished file, and sends Terminated to the sender.
            _terminationReason = reason;
            _toTerminate = true;

            // Stop writing file if necessary
            if (_currentFile != null)
                StopReadingFile();

            // Notify the other end
            WriteTermination();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using libWPC;
using libWPC.ViewModel;

namespace SylaNia.AppLayer
{
    /// <summary>
    /// This class is responsible for receiving a collection of files (with sound checks) that are sent by <see cref="NetCollectionSender"/>.
    /// </summary>
    public class NetCollectionReceiver
    {
        private string _senderAddress;
        private string _senderName;
        private FirebaseClient _firebaseClient;

        /// <summary>
        /// The path where the received files will be stored.
        /// </summary>
        private string _receivingPath = string.Empty;

        /// <summary>
        /// The list of files that will be received.
        /// </summary>
        private List<string> _filesToDownload;

        /// <summary>
        /// The number of the current file that is being received. -1 means none.
        /// </summary>
        private int _currentFile = -1;

        /// <summary>
        /// The termination reason. Empty when still active.
        /// </summary>
        private string _terminationReason = string.Empty;

        /// <summary>
        /// An intermediary boolean to motivate termination based on succesfull uploading of every file AND the database.
        /// </summary>
        private bool _transferSuccessful;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="senderAddress"></param>
        /// <param name="senderName"></param>
        /// <param name="firebaseClient"></param>
        public NetCollectionReceiver(string senderAddress, string senderName, FirebaseClient firebaseClient)
        {
            _senderAddress = senderAddress;
            _senderName = senderName;
            _firebaseClient = firebaseClient;
        }

        /// <summary>
        /// Received file chunk event.
        /// </summary>
        public event ReceivedFileChunkEventHandler ReceivedFileChunk;
        public delegate void ReceivedFileChunkEventHandler(object sender, long bytesReceived, long bytesTotal);

        /// <summary>
        /// Redirects data chunk event of FirebaseClient to subscribers of this class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="bytesTransferred"></param>
        /// <param name="bytesTotal"></param>
        private void On_FirebaseClient_DownloadProgress(object sender, long bytesTransferred, long bytesTotal)
        {
            ReceivedFileChunk?.Invoke(this, bytesTransferred, bytesTotal);
        }

        /// <summary>
        /// File received event.
        /// </summary>
        public event EventHandler ReceivedFile;

        /// <summary>
        /// Redirects download completed event of FirebaseClient appropriately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_FirebaseClient_DownloadCompleted(object sender, EventArgs e)
        {
            ReceivedFile?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Database received event.
        /// </summary>
        public event ReceivedDatabaseEventHandler ReceivedDatabase;
        public delegate void ReceivedDatabaseEventHandler(object sender, int numFiles);

        /// <summary>
        /// Redirects download failure event of FirebaseClient appropriately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_FirebaseClient_DownloadFailure(object sender, EventArgs e)
        {
            // Uses the index stored by StartReadingFile, so a failure that arrives before any file
            // was requested (index still -1) or before the database was imported (list still null)
            // throws here instead of terminating.
            Terminate(string.Format(libWPCStrings.General.ErrorReceivingFile, _filesToDownload[_currentFile]));
        }

        /// <summary>
        /// Terminated event.
        /// </summary>
        public event TerminatedEventHandler Terminated;
        public delegate void TerminatedEventHandler(object sender, bool succesfull, string reason);

        /// <summary>
        /// Sends a package to the sender to allow file transfer.
        /// </summary>
        public void Start(string receivingPath, List<string> existingFiles)
        {
            // Resets the outcome so a receiver started again reports failure unless
            // TerminateSuccessfully is called for this run.
            _transferSuccessful = false;
            _terminationReason = string.Empty;
            // Handlers are added on every Start and removed only in Terminate; calling Start twice
            // without terminating attaches them twice and raises each event twice.
            _firebaseClient.DownloadProgress += On_FirebaseClient_DownloadProgress;
            _firebaseClient.DownloadCompleted += On_FirebaseClient_DownloadCompleted;
            _firebaseClient.DownloadFailure += On_FirebaseClient_DownloadFailure;
            _receivingPath = receivingPath;

            // Have XmlSerializer produce an XML text of existing files' base filenames so the sender knows if a file already exists on the receiving device
            var textWriter = new StringWriter();
            var serializer = new XmlSerializer(typeof(List<string>));
            serializer.Serialize(textWriter, existingFiles);
            // The "---" marker follows the serialized list directly in the same text, so whatever
            // parses the accept message on the sender must expect this suffix and strip it before
            // deserializing the XML.
            textWriter.Write("---");

            // Sending the accept is the last step, after the handlers are attached, so progress or
            // completion events caused by the sender's reply are not missed.
            _firebaseClient.SendCollectionAccept(_senderAddress, textWriter.ToString());
        }

        /// <summary>
        /// Starts the process of setting up the database of the new collection.
        /// </summary>
        /// <param name="xmlTable64"></param>
        public void ReceiveCollectionDatabase(string xmlTable64)
        {
            // Fill a new temporary database object using the one that was sent by the other party, and merge that into the main database

            // Convert to a usable string
            byte[] fromBase64String = Convert.FromBase64String(xmlTable64);
            // The payload is Base64 of UTF-8 XML; malformed Base64 throws FormatException here,
            // before any import is attempted.
            string xmlTable = System.Text.Encoding.UTF8.GetString(fromBase64String);
            // A null result means the import failed, and the transfer ends without any file list
            // being built.
            VMCollection newCollection = VMMain.Instance.DatabaseVM.ImportSerializedCollection(_senderName, _receivingPath, xmlTable);

            // Create a list of files to download, if merging went well
            if (newCollection != null)
            {
                // Only the base file names are kept (a full path such as a folder path ending in
                // "x.wav" becomes "x.wav"); two used files with the same name in different folders
                // yield duplicate entries.
                _filesToDownload = newCollection.GetUsedFiles().Select(x => new FileInfo(x).Name).ToList();
                // The sender is told the database arrived only after the file list exists, so any
                // file request that follows can be indexed into it.
                _firebaseClient.SendCollectionReceivedDatabase(_senderAddress);
                // Subscribers get the count so they can call StartReadingFile with indices 0 to
                // count-1.
                ReceivedDatabase?.Invoke(this, _filesToDownload.Count);
            }
            else
            {
                Terminate(libWPCStrings.General.ErrorImportingCollection);
            }
        }

        /// <summary>
        /// Starts downloading a specific file from the collection.
        /// </summary>
        /// <param name="currentFile"></param>
        public string StartReadingFile(int currentFile)
        {
            // The index is stored before the download starts so a failure event can name the file;
            // an index outside the list throws before anything is downloaded.
            _currentFile = currentFile;
            var fileName = _filesToDownload[_currentFile];
            _firebaseClient.DownloadFile(_senderAddress, _receivingPath, fileName);
            return fileName;
        }

        /// <summary>
        /// Terminates the transferring process.
        /// </summary>
        public void Terminate(string reason)
        {
            _firebaseClient.DownloadProgress -= On_FirebaseClient_DownloadProgress;
            _firebaseClient.DownloadCompleted -= On_FirebaseClient_DownloadCompleted;
            _firebaseClient.DownloadFailure -= On_FirebaseClient_DownloadFailure;
            // Handlers are detached before the event is raised, so late progress or completion
            // callbacks from the client no longer reach subscribers.
            _terminationReason = reason;
            Terminated?.Invoke(this, _transferSuccessful, reason);
        }

        /// <summary>
        /// Terminates the transferring process successfully, such that it motivates the TerminatedEventHandler as being successful.
        /// </summary>
        public void TerminateSuccessfully()
        {
            // Must be set before Terminate, which reads it when raising Terminated.
            _transferSuccessful = true;
            Terminate(string.Empty);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using libWPC;
using libWPC.ViewModel;

namespace SylaNia.AppLayer
{
    /// <summary>
    /// This class is responsible for sending a collection of files (with sound checks) to <see cref="NetCollectionReceiver"/>.
    /// </summary>
    public class NetCollectionSender
    {
        private string _targetDevice;
        private FirebaseClient _firebaseClient;

        /// <summary>
        /// FileInfo of the current file that is being sent.
        /// </summary>
        private FileInfo _currentFileInfo;

        /// <summary>
        /// A list of existing files that exist in the collection.
        /// </summary>
        private List<string> _existingFiles = new List<string>();

        /// <summary>
        /// A read-only list of existing files that exist in the collection.
        /// </summary>
        public IList<string> ExistingFiles { get { return _existingFiles.AsReadOnly(); } }

        /// <summary>
        /// The termination reason. Empty when still active.
        /// </summary>
        private string _terminationReason = string.Empty;

        /// <summary>
        /// An intermediary boolean to motivate termination based on succesfull uploading of every file AND the database.
        /// </summary>
        private bool _transferSuccessful;

        public NetCollectionSender(string targetDevice, FirebaseClient firebaseClient)
        {
            _targetDevice = targetDevice;
            _firebaseClient = firebaseClient;
        }

        /// <summary>
        /// Started event.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Started sending file event.
        /// </summary>
        public event StartedSendingFileEventHandler StartedSendingFile;
        public delegate void StartedSendingFileEventHandler(object sender, FileInfo fileInfo);

        /// <summary>
        /// Sent file chunk event.
        /// </summary>
        public event SentFileChunkEventHandler SentFileChunk;
        public delegate void SentFileChunkEventHandler(object sender, long bytesSent);

        /// <summary>
        /// Redirects data chunk event of FirebaseClient to subscribers of this class.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="bytesTransferred"></param>
        private void On_FirebaseClient_UploadProgress(object sender, long bytesTransferred)
        {
            SentFileChunk?.Invoke(this, bytesTransferred);
        }

        /// <summary>
        /// File sent event.
        /// </summary>
        public event EventHandler SentFile;

        /// <summary>
        /// Redirects upload completed event of FirebaseClient appropriately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_FirebaseClient_UploadCompleted(object sender, EventArgs e)
        {
            SentFile?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Database sent event.
        /// </summary>
        public event EventHandler SentDatabase;

        /// <summary>
        /// Redirects upload failure event of FirebaseClient appropriately.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_FirebaseClient_UploadFailure(object sender, EventArgs e)
        {
            // Relies on StartWritingFile having set the current file; a failure raised before any
            // file was started would dereference null here.
            Terminate(string.Format(libWPCStrings.General.ErrorSendingFile, _currentFileInfo.Name));
        }

        /// <summary>
        /// Terminated event.
        /// </summary>
        public event TerminatedEventHandler Terminated;
        public delegate void TerminatedEventHandler(object sender, bool succesfull, string reason);

        /// <summary>
        /// Sends a package to the target device to allow file transfer.
        /// </summary>
        public void Start()
        {
            // Resets the outcome so a sender started again reports failure unless
            // TerminateSuccessfully is called for this run.
            _transferSuccessful = false;
            _terminationReason = string.Empty;
            // Handlers are attached before the ask is sent so no upload callback is missed; a
            // second Start without Terminate attaches them twice.
            _firebaseClient.UploadProgress += On_FirebaseClient_UploadProgress;
            _firebaseClient.UploadCompleted += On_FirebaseClient_UploadCompleted;
            _firebaseClient.UploadFailure += On_FirebaseClient_UploadFailure;
            // Only asks the target; files and database are sent later through PrepareSendingFiles,
            // StartWritingFile and WriteCollectionDatabase.
            _firebaseClient.SendCollectionAsk(_targetDevice);
        }

        /// <summary>
        /// Prepares collection transfer on receiver's part by VM Collection business logic.
        /// </summary>
        public void PrepareSendingFiles()
        {
            Started?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Starts to send a specific file from the collection.
        /// </summary>
        /// <param name="fileInfo"></param>
        public void StartWritingFile(FileInfo fileInfo)
        {
            // Stored before the upload starts so a failure callback fired during UploadFile can
            // already name the file.
            _currentFileInfo = fileInfo;
            _firebaseClient.UploadFile(fileInfo);
            // Raised after UploadFile returns, so if the client reports progress synchronously,
            // subscribers see chunk events before this start event.
            StartedSendingFile?.Invoke(this, _currentFileInfo);
        }

        /// <summary>
        /// Finishes the process of setting up the database of the collection.
        /// </summary>
        public void WriteCollectionDatabase()
        {
            // The collection is serialized at the moment of sending, so changes made after the
            // files were uploaded are included in the database but not in the uploaded files.
            var xmlTable = VMMain.Instance.DatabaseVM.SerializeOwnCollection();
            _firebaseClient.SendCollectionDatabase(_targetDevice, xmlTable);
            SentDatabase?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Terminates the transferring process.
        /// </summary>
        public void Terminate(string reason)
        {
            // Handlers are detached before Terminated is raised, so later upload callbacks do not
            // reach subscribers or trigger a second termination.
            _firebaseClient.UploadProgress -= On_FirebaseClient_UploadProgress;
            _firebaseClient.UploadCompleted -= On_FirebaseClient_UploadCompleted;
            _firebaseClient.UploadFailure -= On_FirebaseClient_UploadFailure;
            _terminationReason = reason;
            Terminated?.Invoke(this, _transferSuccessful, reason);
        }

        /// <summary>
        /// Terminates the transferring process successfully, such that it motivates the TerminatedEventHandler as being successful.
        /// </summary>
        public void TerminateSuccessfully()
        {
            // Must be set before Terminate, which passes it to subscribers as the success flag.
            _transferSuccessful = true;
            Terminate(string.Empty);
        }
    }
}

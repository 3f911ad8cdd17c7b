using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using SylaNia.AppLayer;

namespace SylaNia.View
{
    /// <summary>
    /// Progress dialog for the receiving side over the network. The database comes first; then
    /// each of its files is downloaded in turn, and the last one ends the transfer.
    /// </summary>
    public class FrReceivingDialogNet : FrSharingDialog
    {
        NetCollectionReceiver _collectionReceiver;
        int _numFiles;
        bool _terminated;

        protected override int NumFiles
        {
            get { return _numFiles; }
        }

        /// <summary>
        /// The caller starts the receiver after building the dialog, so no event is missed.
        /// </summary>
        public FrReceivingDialogNet(NetCollectionReceiver collectionReceiver)
        {
            _collectionReceiver = collectionReceiver;
            _collectionReceiver.ReceivedDatabase += On_NReceiver_ReceivedDatabase;
            _collectionReceiver.ReceivedFileChunk += On_NReceiver_ReceivedFileChunk;
            _collectionReceiver.ReceivedFile += On_NReceiver_ReceivedFile;
            _collectionReceiver.Terminated += On_NReceiver_Terminated;
        }

        public override Dialog OnCreateDialog(Bundle bundle)
        {
            Dialog dialog = base.OnCreateDialog(bundle);
            dialog.SetTitle(WPCStrings.General.ReceivingTitle);

            // The database always comes first, so the dialog opens with the database step shown.
            StartTransferringDatabase(WPCStrings.General.ReceivingDatabase);

            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Handlers are detached so later receiver events do not reach a fragment without an
            // activity.
            _collectionReceiver.ReceivedDatabase -= On_NReceiver_ReceivedDatabase;
            _collectionReceiver.ReceivedFileChunk -= On_NReceiver_ReceivedFileChunk;
            _collectionReceiver.ReceivedFile -= On_NReceiver_ReceivedFile;
            _collectionReceiver.Terminated -= On_NReceiver_Terminated;
        }

        protected override void On_Cancel_Click(object sender, EventArgs e)
        {
            _collectionReceiver.Terminate(libWPCStrings.General.TransferStoppedByUser);
        }

        void On_NReceiver_ReceivedDatabase(object sender, int numFiles)
        {
            // Set before any file starts; NumFiles is the divisor for the overall progress.
            _numFiles = numFiles;

            // A collection without files is complete with its database.
            if (_numFiles == 0)
            {
                _collectionReceiver.TerminateSuccessfully();
                return;
            }

            // The database is done, so both bars switch from indeterminate to counted progress.
            Activity.RunOnUiThread(() => StartTransferringFiles()); //Sottoscrizione a evento appartenente ad altro Thread

            ReadNextFile();
        }

        void On_NReceiver_ReceivedFileChunk(object sender, long bytesReceived, long bytesTotal)
        {
            _totalFileSize = bytesTotal;

            // An empty file has nothing to show (and would divide by zero).
            if (_totalFileSize <= 0) return;

            Activity.RunOnUiThread(() => UpdateTransferringFile(bytesReceived)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void On_NReceiver_ReceivedFile(object sender, EventArgs e)
        {
            // The index is zero-based: with 3 files, indexes 0 and 1 read the next file, and after
            // index 2 the transfer ends.
            if (_currentFileIndex < _numFiles - 1)
                ReadNextFile();
            else
                _collectionReceiver.TerminateSuccessfully();
        }

        private void On_NReceiver_Terminated(object sender, bool successful, string reason)
        {
            _terminated = true;
            Activity.RunOnUiThread(() => ShowEndSharing(successful, reason)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void ReadNextFile()
        {
            // The index starts at -1, so the first file becomes 0 and is shown as "1 of N".
            _currentFileIndex++;
            // The size is only known from the first chunk.
            _totalFileSize = 0;
            _previousFileSize = 0;
            _previousFileTime = DateTime.Now;

            int fileIndex = _currentFileIndex;
            string fileName = _collectionReceiver.StartReadingFile(fileIndex);

            // A download that ended inside StartReadingFile has already moved the transfer on.
            if (_terminated || fileIndex != _currentFileIndex) return;

            string operation = string.Format(WPCStrings.General.ReceivingFile, fileName);
            Activity.RunOnUiThread(() => ShowTransferringFile(operation)); //Sottoscrizione a evento appartenente ad altro Thread
        }
    }
}

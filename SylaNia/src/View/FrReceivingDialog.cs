/*
 * Shows the receiving side of a collection transfer in the shared progress dialog, driven by
 * CollectionReceiver events. The constructor creates the receiver and subscribes the handlers.
 * OnCreateDialog builds the views, shows the database phase, and starts the receiver with the
 * target path and the list of files already present. Receiver events arrive on another thread, so
 * every UI change is posted with RunOnUiThread. OnDismiss removes the subscriptions.
 * DenyCollectionRequest answers a request without opening any dialog.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using libWPC.Business;
using libWPC.Model;
using libInterfaces.ViewModel;

namespace SylaNia.View
{
    public class FrReceivingDialog : FrSharingDialog
    {
        CollectionReceiver _collectionReceiver;
        string _path;
        List<string> _existingFiles;
        /// <summary>
        /// Stays zero until the remote side sends its file count; the base class divides by
        /// NumFiles for the overall progress.
        /// </summary>
        int _numFiles;

        protected override int NumFiles
        {
            get { return _numFiles; }
        }

        /// <summary>
        /// The transfer starts in OnCreateDialog, once the fragment is attached and its views exist,
        /// so no receiver event comes before them.
        /// </summary>
        public FrReceivingDialog(VMDevice vmDevice, string path, List<string> existingFiles)
        {
            _collectionReceiver = new CollectionReceiver(vmDevice.Address, vmDevice.Name);
            _collectionReceiver.ReceivedDatabase += On_CReceiver_ReceivedDatabase;
            _collectionReceiver.ReceivedNumFiles += On_CReceiver_ReceivedNumFiles;
            _collectionReceiver.ReceivedFileInfo += On_CReceiver_ReceivedFileInfo;
            _collectionReceiver.ReceivedFileChunk += On_CReceiver_ReceivedFileChunk;
            _collectionReceiver.Terminated += On_CReceiver_Terminated;

            _path = path;
            _existingFiles = existingFiles;
        }

        /// <summary>
        /// Creates a short-lived receiver only to write the refusal to the requesting device.
        /// </summary>
        public static void DenyCollectionRequest(VMDevice vmDevice)
        {
            CollectionReceiver deny = new CollectionReceiver(vmDevice.Address, vmDevice.Name);
            deny.WriteDeny();
        }

        public override Dialog OnCreateDialog(Bundle bundle)
        {
            Dialog dialog = base.OnCreateDialog(bundle);
            dialog.SetTitle(WPCStrings.General.ReceivingTitle);

            StartTransferringDatabase(WPCStrings.General.ReceivingDatabase);
            // The receiver starts only after the database phase is on screen, so its first events
            // update views that already show that phase.
            _collectionReceiver.Start(_path, _existingFiles);

            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The handlers are detached so later receiver events no longer reach this dismissed
            // fragment or its Activity.
            _collectionReceiver.ReceivedDatabase -= On_CReceiver_ReceivedDatabase;
            _collectionReceiver.ReceivedNumFiles -= On_CReceiver_ReceivedNumFiles;
            _collectionReceiver.ReceivedFileInfo -= On_CReceiver_ReceivedFileInfo;
            _collectionReceiver.ReceivedFileChunk -= On_CReceiver_ReceivedFileChunk;
            _collectionReceiver.Terminated -= On_CReceiver_Terminated;
        }

        protected override void On_Cancel_Click(object sender, EventArgs e)
        {
            // Cancel asks the receiver to stop, giving the user-stopped reason.
            _collectionReceiver.Terminate(libWPCStrings.General.TransferStoppedByUser);
        }

        void On_CReceiver_ReceivedDatabase(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() => StartTransferringFiles()); //Sottoscrizione a evento appartenente ad altro Thread

        }

        void On_CReceiver_ReceivedNumFiles(object sender, int numFiles)
        {
            // Stored on the receiver's thread and read by the progress calculations in the base
            // class.
            _numFiles = numFiles;
        }

        /// <summary>
        /// For each incoming file, this resets the speed baseline, advances the file index, posts
        /// the new label, and then tells the receiver to read a body of the announced length.
        /// </summary>
        private void On_CReceiver_ReceivedFileInfo(object sender, string filename, long fileLength)
        {
            _totalFileSize = fileLength;
            _previousFileSize = 0;
            _previousFileTime = DateTime.Now;
            // The index starts at -1, so the first file becomes 0 and is shown as file 1 of
            // NumFiles.
            _currentFileIndex++;

            string operation = string.Format(WPCStrings.General.ReceivingFile, filename);
            Activity.RunOnUiThread(() => ShowTransferringFile(operation)); //Sottoscrizione a evento appartenente ad altro Thread

            _collectionReceiver.StartReadingFile(filename, fileLength);
        }

        void On_CReceiver_ReceivedFileChunk(object sender, long bytesReceived)
        {
            Activity.RunOnUiThread(() => UpdateTransferringFile(bytesReceived)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        private void On_CReceiver_Terminated(object sender, bool successful, string reason)
        {
            // The current file read is stopped before the result is shown, whether the transfer
            // ended well or not.
            _collectionReceiver.StopReadingFile();

            Activity.RunOnUiThread(() => ShowEndSharing(successful, reason)); //Sottoscrizione a evento appartenente ad altro Thread
        }
    }
}

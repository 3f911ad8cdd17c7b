using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using libWPC.ViewModel;
using SylaNia.AppLayer;

namespace SylaNia.View
{
    /// <summary>
    /// Progress dialog for the sending side over the network. The steps run in this order: wait for
    /// the accept, then each file, then the database; the receiver's database ack ends the transfer.
    /// </summary>
    public class FrSendingDialogNet : FrSharingDialog
    {
        NetCollectionSender _collectionSender;
        List<FileInfo> _filesToSend = new List<FileInfo>();
        bool _sendingDatabase;

        protected override int NumFiles
        {
            get { return _filesToSend.Count; }
        }

        /// <summary>
        /// The caller starts the sender after building the dialog, so no event is missed.
        /// </summary>
        public FrSendingDialogNet(NetCollectionSender collectionSender)
        {
            _collectionSender = collectionSender;
            _collectionSender.Started += On_NSender_Started;
            _collectionSender.StartedSendingFile += On_NSender_StartedSendingFile;
            _collectionSender.SentFileChunk += On_NSender_SentFileChunk;
            _collectionSender.SentFile += On_NSender_SentFile;
            _collectionSender.SentDatabase += On_NSender_SentDatabase;
            _collectionSender.Terminated += On_NSender_Terminated;
        }

        public override Dialog OnCreateDialog(Bundle bundle)
        {
            Dialog dialog = base.OnCreateDialog(bundle);
            dialog.SetTitle(WPCStrings.General.SendingTitle);

            // Until the receiver accepts, only a waiting message is shown.
            SendingWaiting(); //indica che il trasferimento è in attesa di conferma del destinatario

            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            _collectionSender.Started -= On_NSender_Started;
            _collectionSender.StartedSendingFile -= On_NSender_StartedSendingFile;
            _collectionSender.SentFileChunk -= On_NSender_SentFileChunk;
            _collectionSender.SentFile -= On_NSender_SentFile;
            _collectionSender.SentDatabase -= On_NSender_SentDatabase;
            _collectionSender.Terminated -= On_NSender_Terminated;
        }

        protected override void On_Cancel_Click(object sender, EventArgs e)
        {
            _collectionSender.Terminate(libWPCStrings.General.TransferStoppedByUser);
        }

        /// <summary>
        /// The receiver accepted: the files go first, the database last.
        /// </summary>
        void On_NSender_Started(object sender, EventArgs e)
        {
            //Impostiamo la lista di file da mandare
            List<string> uriFilesToSend = VMMain.Instance.DatabaseVM.OwnCollection.GetUsedFiles(); //Recupero lista dei file immagine da mandare
            // Stored URIs are turned into local file paths via their Path part.
            _filesToSend = uriFilesToSend.Select(x => new FileInfo(Android.Net.Uri.Parse(x).Path)).ToList();

            _filesToSend.RemoveAll(x => _collectionSender.ExistingFiles.Contains(x.Name)); //Elimina i file già presenti nel dispositivo remoto

            Activity.RunOnUiThread(() => StartTransferringFiles()); //Sottoscrizione a evento appartenente ad altro Thread

            //Invia, se ci sono, i file; altrimenti direttamente il database
            if (_filesToSend.Count > 0)
                SendNextFile();
            else
                SendDatabase();
        }

        void On_NSender_StartedSendingFile(object sender, FileInfo fileInfo)
        {
            // The event comes after the upload started, which may already have finished it and
            // moved on to the next file or the database.
            if (_sendingDatabase || fileInfo != _filesToSend[_currentFileIndex]) return;

            string operation = string.Format(WPCStrings.General.SendingFile, fileInfo.Name);
            Activity.RunOnUiThread(() => ShowTransferringFile(operation)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void On_NSender_SentFileChunk(object sender, long bytesSent)
        {
            // An empty file has nothing to show (and would divide by zero).
            if (_totalFileSize <= 0) return;

            Activity.RunOnUiThread(() => UpdateTransferringFile(bytesSent)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void On_NSender_SentFile(object sender, EventArgs e)
        {
            // The index is zero-based: with 3 files, indexes 0 and 1 send the next file, and after
            // index 2 the database is sent.
            if (_currentFileIndex < _filesToSend.Count - 1)
                SendNextFile();
            else
                SendDatabase();
        }

        void On_NSender_SentDatabase(object sender, EventArgs e)
        {
            // The transfer ends when the receiver acknowledges the database.
            Activity.RunOnUiThread(() => StartTransferringDatabase(WPCStrings.General.SendingDatabase)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        private void On_NSender_Terminated(object sender, bool successful, string reason)
        {
            Activity.RunOnUiThread(() => ShowEndSharing(successful, reason)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void SendDatabase()
        {
            _sendingDatabase = true;
            _collectionSender.WriteCollectionDatabase();
        }

        void SendNextFile()
        {
            // Moves to the next file before reading it; starting from -1, the first call reads
            // index 0.
            _currentFileIndex++;

            FileInfo currentFile = _filesToSend[_currentFileIndex];
            // A missing local file ends the whole transfer with an error instead of skipping it.
            if (currentFile.Exists)
            {
                // Counters are reset before the upload starts, since its progress may be reported
                // before StartedSendingFile.
                _totalFileSize = currentFile.Length;
                _previousFileSize = 0;
                _previousFileTime = DateTime.Now;

                _collectionSender.StartWritingFile(currentFile);
            }
            else //Terminazione con errore
            {
                string error = string.Format(WPCStrings.General.FileNotFound, currentFile.Name);
                _collectionSender.Terminate(error);
            }
        }
    }
}

/*
 * Shows the sending side of a collection transfer. The request is sent as soon as the fragment is
 * constructed, and the dialog shows a waiting state until the Started event. Each sender event
 * starts the next step. Started shows the database phase. SentDatabase builds the list of files
 * the remote device lacks and sends either their count or the end command. SentNumFiles sends the
 * first file's info. SentFileInfo writes that file's body. SentFile moves to the next file or
 * sends the end. Terminated shows the result. All UI work is posted with RunOnUiThread, because
 * the events come from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using libWPC.Business;
using libWPC.ViewModel;
using libInterfaces.ViewModel;

namespace SylaNia.View
{
    public class FrSendingDialog : FrSharingDialog
    {
        CollectionSender _collectionSender;
        /// <summary>
        /// Empty until the database has been sent; NumFiles reports its count.
        /// </summary>
        List<FileInfo> _filesToSend = new List<FileInfo>();

        protected override int NumFiles
        {
            get { return _filesToSend.Count; }
        }

        public FrSendingDialog(string deviceAddress)
        {
            _collectionSender = new CollectionSender(deviceAddress);
            _collectionSender.Started += On_CSender_Started;
            _collectionSender.SentDatabase += On_CSender_SentDatabase;
            _collectionSender.SentNumFiles += On_CSender_SentNumFiles;
            _collectionSender.SentFileInfo += On_CSender_SentFileInfo;
            _collectionSender.SentFileChunk += On_CSender_SentFileChunk;
            _collectionSender.SentFile += On_CSender_SentFile;
            _collectionSender.Terminated += On_CSender_Terminated;

            // The request goes out from the constructor, before the dialog's views exist, so the
            // first UI change waits for the Started event.
            _collectionSender.Start("COLLECTION\n");
        }

        public override Dialog OnCreateDialog(Bundle bundle)
        {
            Dialog dialog = base.OnCreateDialog(bundle);
            dialog.SetTitle(WPCStrings.General.SendingTitle);

            // Both progress bars stay indeterminate until the receiver accepts.
            SendingWaiting(); //indica che il trasferimento è in attesa di conferma del destinatario

            return dialog;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Removing every subscription stops later sender events from reaching this dismissed
            // fragment.
            _collectionSender.Started -= On_CSender_Started;
            _collectionSender.SentNumFiles -= On_CSender_SentNumFiles;
            _collectionSender.SentDatabase -= On_CSender_SentDatabase;
            _collectionSender.SentFileInfo -= On_CSender_SentFileInfo;
            _collectionSender.SentFileChunk -= On_CSender_SentFileChunk;
            _collectionSender.SentFile -= On_CSender_SentFile;
            _collectionSender.Terminated -= On_CSender_Terminated;
        }

        protected override void On_Cancel_Click(object sender, EventArgs e)
        {
            _collectionSender.Terminate(libWPCStrings.General.TransferStoppedByUser);
        }

        void On_CSender_Started(object sender, EventArgs e)
        {
            Activity.RunOnUiThread(() => StartTransferringDatabase(WPCStrings.General.SendingDatabase)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void On_CSender_SentDatabase(object sender, EventArgs e)
        {
            //Impostiamo la lista di file da mandare
            List<string> uriFilesToSend = VMMain.Instance.DatabaseVM.OwnCollection.GetUsedFiles(); //Recupero lista dei file immagine da mandare
            // Each stored URI string is parsed and only its path part is kept, giving a local
            // FileInfo.
            _filesToSend = uriFilesToSend.Select(x => new FileInfo(Android.Net.Uri.Parse(x).Path)).ToList(); 

            // Files are matched by name only, so any file whose name the remote device already has
            // is skipped.
            _filesToSend.RemoveAll(x => _collectionSender.ExistingFiles.Contains(x.Name)); //Elimina i file già presenti nel dispositivo remoto

            // The bars switch to determinate before the first file is announced.
            Activity.RunOnUiThread(() => StartTransferringFiles()); //Sottoscrizione a evento appartenente ad altro Thread

            //Invia, se ci sono, il numero di file da sincronizzare
            if (_filesToSend.Count > 0)
                _collectionSender.WriteNumFiles(_filesToSend.Count);
            else //Oppure, se non ci sono file, invia il comando di fine del trasferimento
                _collectionSender.WriteEnd();
        }

        /// <summary>
        /// Once the count has been sent, the first file's info follows.
        /// </summary>
        void On_CSender_SentNumFiles(object sender, EventArgs e)
        {
            SendFileInfo();
        }

        /// <summary>
        /// Resets the baseline for the speed calculation, posts the file label, and then starts
        /// writing the file body.
        /// </summary>
        void On_CSender_SentFileInfo(object sender, FileInfo fileInfo)
        {
            _totalFileSize = fileInfo.Length;

            _previousFileSize = 0;
            _previousFileTime = DateTime.Now;

            string operation = string.Format(WPCStrings.General.SendingFile, fileInfo.Name);
            Activity.RunOnUiThread(() => ShowTransferringFile(operation)); //Sottoscrizione a evento appartenente ad altro Thread

            _collectionSender.StartWritingFile();
        }

        void On_CSender_SentFileChunk(object sender, long bytesSent)
        {
            Activity.RunOnUiThread(() => UpdateTransferringFile(bytesSent)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        void On_CSender_SentFile(object sender, EventArgs e)
        {
            // With 3 files, the sender goes on after files 0 and 1; after file 2, the index equals
            // Count - 1, so the end command is sent.
            if (_currentFileIndex < _filesToSend.Count - 1)
                SendFileInfo();
            else
                _collectionSender.WriteEnd();
        }

        private void On_CSender_Terminated(object sender, bool successful, string reason)
        {
            Activity.RunOnUiThread(() => ShowEndSharing(successful, reason)); //Sottoscrizione a evento appartenente ad altro Thread
        }

        /// <summary>
        /// The index is advanced before it is used; it starts at -1, so the first call sends item
        /// 0.
        /// </summary>
        void SendFileInfo()
        {
            _currentFileIndex++;

            FileInfo currentFile = _filesToSend[_currentFileIndex];
            if (currentFile.Exists)
                _collectionSender.WriteFileInfo(currentFile);
            else //Terminazione con errore
            {
                // A missing local file ends the whole transfer, giving that file's name as the
                // reason.
                string error = string.Format(WPCStrings.General.FileNotFound, currentFile.Name);
                _collectionSender.Terminate(error);
            }
        }
    }
}

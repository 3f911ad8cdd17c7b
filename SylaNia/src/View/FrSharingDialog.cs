/*
 * Gives both transfer directions a shared progress dialog, inflated from the Sharing layout.
 * Subclasses call its steps in order: SendingWaiting (sender only), StartTransferringDatabase,
 * StartTransferringFiles, then ShowTransferringFile and UpdateTransferringFile for each file, and
 * finally ShowEndSharing. The protected index, size and time fields are shared with subclasses,
 * which advance the index and reset the baseline for each file. Subclasses supply the file count
 * and the cancel action. The dialog can't be dismissed by the back key or an outside touch; only
 * its Close button dismisses it.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SylaNia.View
{
    public abstract class FrSharingDialog : DialogFragment
    {
        protected AlertDialog.Builder _dialogBuilder;
        protected Android.Views.View _rootView;
        TextView _operation;
        TextView _speed;
        ProgressBar _progress;
        TextView _totalOperation;
        ProgressBar _totalProgress;
        Button _cancel;
        GridLayout _finalPart;
        ImageView _finalIcon;
        TextView _finalMessage;
        Button _close;

        /// <summary>
        /// -1 means no file has started yet; subclasses increment it before each file, so it is
        /// 0-based during a transfer.
        /// </summary>
        protected int _currentFileIndex = -1;
        /// <summary>
        /// Size of the current file, used as the divisor for that file's percentage.
        /// </summary>
        protected long _totalFileSize;
        /// <summary>
        /// The byte count and time of the last update, used to measure speed between updates.
        /// </summary>
        protected long _previousFileSize;
        protected DateTime _previousFileTime;

        protected abstract int NumFiles { get; }
        protected abstract void On_Cancel_Click(object sender, EventArgs e);

        public override Dialog OnCreateDialog(Bundle bundle)
        {
            _dialogBuilder = new AlertDialog.Builder(Activity);
            _rootView = Activity.LayoutInflater.Inflate(Resource.Layout.Sharing, null);
            _dialogBuilder.SetView(_rootView);

            _operation = _rootView.FindViewById<TextView>(Resource.Id.Layout_Operation);
            _speed = _rootView.FindViewById<TextView>(Resource.Id.Layout_Speed);
            _progress = _rootView.FindViewById<ProgressBar>(Resource.Id.Layout_Progress);
            _totalOperation = _rootView.FindViewById<TextView>(Resource.Id.Layout_totalOperation);
            _totalProgress = _rootView.FindViewById<ProgressBar>(Resource.Id.Layout_totalProgress);
            _cancel = _rootView.FindViewById<Button>(Resource.Id.Layout_Cancel);
            _finalPart = _rootView.FindViewById<GridLayout>(Resource.Id.Layout_FinalPart);
            _finalIcon = _rootView.FindViewById<ImageView>(Resource.Id.Layout_FinalIcon);
            _finalMessage = _rootView.FindViewById<TextView>(Resource.Id.Layout_FinalMessage);
            _close = _rootView.FindViewById<Button>(Resource.Id.Layout_Close);

            _speed.Text = string.Empty; //Nella parte iniziale non è ancora calcolata la velocità
            _progress.Indeterminate = true;
            _totalProgress.Indeterminate = true;

            //Gestione eventi
            _cancel.Click += On_Cancel_Click;
            _close.Click += On_Close_Click;

            AlertDialog dialog = _dialogBuilder.Create();
            dialog.SetCanceledOnTouchOutside(false);
            // Together with the outside-touch setting, this stops the back key from closing the
            // dialog mid-transfer.
            this.Cancelable = false;

            return dialog;
        }

        protected void On_Close_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        protected void SendingWaiting() //In attesa di conferma destinatario
        {
            _operation.Text = WPCStrings.General.SendingWaiting;

            _progress.Indeterminate = true;
            _totalProgress.Indeterminate = true;
        }

        //All'inizio del trasferimento viene trasferito il database
        protected void StartTransferringDatabase(string operation)
        {
            _operation.Text = operation;

            _progress.Indeterminate = true;
            _totalProgress.Indeterminate = true;
        }

        //Operazioni vere e proprie
        protected void StartTransferringFiles()
        {
            _progress.Indeterminate = false;
            _progress.Progress = 0;
            _totalProgress.Indeterminate = false;
            _totalProgress.Progress = 0;
        }

        protected void ShowTransferringFile(string operation)
        {
            _operation.Text = operation;
            _progress.Progress = 0;

            _totalOperation.Text = string.Format(WPCStrings.General.TotalOperation, _currentFileIndex + 1, NumFiles);
            // The overall bar shows the share of files already finished; at index 2 of 5 files it
            // shows 40.
            _totalProgress.Progress = _currentFileIndex * 100 / NumFiles;

            _speed.Text = string.Empty; //Nella parte iniziale non è ancora calcolata la velocità
        }

        protected void UpdateTransferringFile(long bytesReceived)
        {
            DateTime now = DateTime.Now;
            // For example, 512000 bytes of a 1024000-byte file gives 50.
            int progress = (int)(bytesReceived * 100 / _totalFileSize);
            // Bytes per millisecond divided by 1.024 gives kibibytes per second; for example,
            // 102400 bytes in 100 ms gives 1000.
            int speed = (int)((bytesReceived - _previousFileSize) / 1.024 / (now - _previousFileTime).TotalMilliseconds); //Formula ottenuta sperimentalmente

            _previousFileTime = now;
            _previousFileSize = bytesReceived;

            _progress.Progress = progress;

            // Each file counts as one even share of the overall bar; at index 2 of 5 files with
            // the current file at 50, this gives (200 + 50) / 5 = 50.
            int totalProgress = (_currentFileIndex * 100 + progress) / NumFiles;
            _totalProgress.Progress = totalProgress;

            _speed.Text = string.Format(WPCStrings.General.SharingSpeed, progress, speed);
        }

        protected void ShowEndSharing(bool successful, string reason)
        {
            // The Cancel button is replaced by the result area, whose Close button is then the way
            // out.
            _cancel.Visibility = ViewStates.Gone;
            _finalPart.Visibility = ViewStates.Visible;
            int iconResource = successful ? Android.Resource.Drawable.IcDialogInfo : Android.Resource.Drawable.IcDialogAlert;
            _finalIcon.SetImageResource(iconResource);

            _progress.Indeterminate = false;
            _totalProgress.Indeterminate = false;

            string finalMessage = successful ? WPCStrings.General.TransferSuccessful : string.Format(WPCStrings.General.TransferUnsuccessful, reason);
            // Only on success are both bars set to full; on failure they stay where the transfer
            // stopped.
            if (successful)
            {
                _progress.Progress = 100;
                _totalProgress.Progress = 100;
            }
            _finalMessage.Text = finalMessage;
        }
    }
}

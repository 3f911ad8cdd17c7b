/*
 * Shows the user preferences loaded from an XML resource and keeps most checkbox and text options
 * in step with the main view model through binding objects. It also handles the options that are
 * actions rather than values: changing language, opening the editors for uncategorized items and
 * the unknown card, and backing up or restoring the database. OnCreate looks up every preference
 * by key and wires the handlers and bindings; OnDestroy unsubscribes the bindings. Backup copies
 * the live database file to a name the user types, in the same folder. Restore lists the other
 * files in that folder, copies the chosen one over the live file, reconnects, and rebuilds the
 * main screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Common;
using libWPC.ViewModel;
using libWPC.Model;
using SylaNia.AppLayer;
using Plugin.CurrentActivity;

namespace SylaNia.View
{
    [Activity]
    public class FrPreferences : PreferenceFragment
    {
        /// <summary>
        /// Main view model taken from the application object; every setting shown here is read from
        /// it and written back to it.
        /// </summary>
        VMMain                      _vmMain;
        ListPreference              _language;
        CheckBoxPreference          _startInputOnBoot;
        CheckBoxPreference          _startOutputOnBoot;
        CheckBoxPreference          _playRingtone;
        CheckBoxPreference          _vibrate;
        CheckBoxPreference          _previewCard;
        CheckBoxPreference          _readMessage;
        CheckBoxPreference          _playMedia;
        CheckBoxPreference          _chooseCardButton;
        EditTextPreference          _slideshowTime;
        Preference                  _editUncategorized;
        Preference                  _editUnknownCard;
        Preference                  _backupDatabase;
        /// <summary>
        /// Text field of the most recent backup dialog; it is replaced each time that dialog opens,
        /// and the OK handler reads the target file name from it.
        /// </summary>
        EditText                    _backupDatabaseFile;
        Preference                  _restoreDatabase;

        /// <summary>
        /// Kept so OnDestroy can detach every binding's event subscriptions when the fragment goes
        /// away.
        /// </summary>
        protected List<AndroidBinding> _bindings = new List<AndroidBinding>(); //Contiene la lista dei data binding per le proprietà
        /// <summary>
        /// File names shown in the restore dialog, in the order shown; the selection handler uses
        /// the clicked position as an index into this list.
        /// </summary>
        List<string>                _databaseFiles = new List<string>(); //Elenco file di database disponibili

        public override void OnCreate(Bundle bundle)
        {
            //Inizializzazione
            base.OnCreate(bundle); //Inizializzazione base
            // Assumes the hosting application is a WPCApp.
            _vmMain = ((WPCApp)Activity.Application).MainVM; //Recupero ViewModel principale

            // The preferences must be loaded before the FindPreference lookups below; a key not
            // found in the resource gives null, and the cast or event hookup on it then fails.
            AddPreferencesFromResource(Resource.Xml.UserPreferences); //Caricamento opzioni utente
            _language = (ListPreference)FindPreference("Language");
            _startInputOnBoot = (CheckBoxPreference)FindPreference("StartInputOnBoot");
            _startOutputOnBoot = (CheckBoxPreference)FindPreference("StartOutputOnBoot");
            _playRingtone = (CheckBoxPreference)FindPreference("PlayRingtone");
            _vibrate = (CheckBoxPreference)FindPreference("Vibrate");
            _previewCard = (CheckBoxPreference)FindPreference("PreviewCard");
            _readMessage = (CheckBoxPreference)FindPreference("ReadMessage");
            _playMedia = (CheckBoxPreference)FindPreference("PlayMedia");
            _chooseCardButton = (CheckBoxPreference)FindPreference("ChooseCardButton");
            _slideshowTime = (EditTextPreference)FindPreference("SlideshowTime");
            _editUncategorized = FindPreference("EditUncategorized");
            _editUnknownCard = FindPreference("EditUnknownCard");
            _backupDatabase = FindPreference("BackupDatabase");
            _restoreDatabase = FindPreference("RestoreDatabase");

            //Gestione eventi
            _language.Value = _vmMain.Settings_Language;
            // Language is given its value by hand instead of through a binding, because a change
            // also needs the restart done in On_Language_PreferenceChange.
            _language.PreferenceChange += On_Language_PreferenceChange;
            _editUncategorized.PreferenceClick += On_EditUncategorized_Click;
            _editUnknownCard.PreferenceClick += On_EditUnknownCard_Click;
            _backupDatabase.PreferenceClick += On_BackupDatabase_Click;
            _restoreDatabase.PreferenceClick += On_RestoreDatabase_Click;

            //Imposta i binding tra View e ViewModel
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_StartInputOnBoot", string.Empty, _startInputOnBoot, "Checked", "PreferenceChange"));
            // Each binding links a view model property (first name) to a property of a preference
            // (second name) and refreshes on the named preference event.
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_StartOutputOnBoot", string.Empty, _startOutputOnBoot, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_PlayRingtone", string.Empty, _playRingtone, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_Vibrate", string.Empty, _vibrate, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_PreviewCard", string.Empty, _previewCard, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_ReadMessage", string.Empty, _readMessage, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_PlayMedia", string.Empty, _playMedia, "Checked", "PreferenceChange"));
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_ChooseCardButton", string.Empty, _chooseCardButton, "Checked", "PreferenceChange"));
            // Slideshow time is bound to Summary rather than Checked, so its value is shown as the
            // summary text under the preference.
            _bindings.Add(new AndroidBinding(Activity, _vmMain, "Settings_SlideshowTime", string.Empty, _slideshowTime, "Summary", "PreferenceChange"));
        }

        /// <summary>
        /// Stores the new language in the view model, applies it, then restarts the main screen and
        /// the controller service so both come up in the new language.
        /// </summary>
        public void On_Language_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            _vmMain.Settings_Language = e.NewValue.ToString();

            ((WPCApp)Activity.Application).SetLanguage(true);
            Intent openFMain = new Intent(Activity, typeof(FMain));
            // ClearTask with NewTask discards the existing activity stack, so FMain starts as the
            // only activity and no screen is left in the old language.
            openFMain.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(openFMain);

            Intent openCS = new Intent(Activity, typeof(ControllerService));
            // Stopping before starting recreates the service; on a service that is already
            // running, StartService alone would not recreate it.
            Activity.StopService(openCS);
            Activity.StartService(openCS);

            // Marking the event as handled makes the preference accept the new value and keep it.
            e.Handled = true;
        }

        /// <summary>
        /// Opens FEditCategory in editing mode; the two flags reach it through the bundle.
        /// </summary>
        public void On_EditUncategorized_Click(object sender, Preference.PreferenceClickEventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutBoolean("IsUncategorized", true);
            bundle.PutBoolean("IsEditing", true);
            ((FBase)Activity).ShowActivity(typeof(FEditCategory), bundle);
        }

        /// <summary>
        /// Opens FEditCard in editing mode for the unknown card; the two flags reach it through the
        /// bundle.
        /// </summary>
        public void On_EditUnknownCard_Click(object sender, Preference.PreferenceClickEventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutBoolean("IsUnknown", true);
            bundle.PutBoolean("IsEditing", true);
            ((FBase)Activity).ShowActivity(typeof(FEditCard), bundle);
        }

        /// <summary>
        /// Builds a dialog with a fresh text field for the backup name and stores the field, so the
        /// OK handler can read what was typed.
        /// </summary>
        public void On_BackupDatabase_Click(object sender, Preference.PreferenceClickEventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(WPCStrings.General.TitleDatabase);
            builder.SetMessage(WPCStrings.General.BackupDatabaseFile);

            _backupDatabaseFile = new EditText(Activity);
            _backupDatabaseFile.InputType = Android.Text.InputTypes.TextVariationUri;
            _backupDatabaseFile.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

            builder.SetView(_backupDatabaseFile);
            // The Cancel handler does nothing; the dialog closes on its own after either button.
            builder.SetPositiveButton(WPCStrings.General.OK, On_BackupDatabase_PositiveClick);
            builder.SetNegativeButton(WPCStrings.General.Cancel, On_BackupDatabase_NegativeClick);
            builder.Show();
        }

        public void On_BackupDatabase_PositiveClick(object sender, DialogClickEventArgs e)
        {
            // The typed name is placed in the database folder; typing backup1.db gives
            // DBDirPath/backup1.db.
            string databaseFullPath = Path.Combine(WPCApp.DBDirPath, _backupDatabaseFile.Text);

            // File.Copy without overwrite throws if a file with that name already exists (or the
            // name is empty, naming the folder itself); the reason is shown and nothing is copied.
            try
            {
                File.Copy(WPCApp.DBFilePath, databaseFullPath);
            }
            catch (IOException ex)
            {
                Toast.MakeText(Activity, ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Empty; it only gives the Cancel button a handler.
        /// </summary>
        public void On_BackupDatabase_NegativeClick(object sender, DialogClickEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the list of restorable files each time the dialog opens, so files added since
        /// the last time appear.
        /// </summary>
        public void On_RestoreDatabase_Click(object sender, Preference.PreferenceClickEventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            builder.SetTitle(WPCStrings.General.TitleDatabase);

            //Leggi lista file disponibili
            _databaseFiles.Clear();
            // Only bare file names are kept; the selection handler rebuilds the full path against
            // this same folder.
            IEnumerable<string> databaseFilesEnum = Directory.EnumerateFiles(WPCApp.DBDirPath);
            foreach (string file in  databaseFilesEnum)
                _databaseFiles.Add(new FileInfo(file).Name);
            // The entry named WPC.db is not offered as a restore source; if no such file exists,
            // Remove just returns false.
            _databaseFiles.Remove("WPC.db");
            
            // With no candidate files, a toast is shown instead of an empty dialog.
            if (_databaseFiles.Count > 0)
            {
                // Choosing an item closes the dialog and passes the item's position in e.Which.
                builder.SetItems(_databaseFiles.ToArray(), On_ListDatabaseFiles_Click);
                builder.SetNegativeButton(WPCStrings.General.Cancel, On_RestoreDatabase_NegativeClick);

                builder.Show();
            }
            else
                Toast.MakeText(Activity, WPCStrings.General.NoDatabaseToRestore, ToastLength.Short).Show();
        }

        /// <summary>
        /// Order matters: disconnect, overwrite the live file, reconnect, pick the first user, then
        /// rebuild the main screen on the restored data.
        /// </summary>
        void On_ListDatabaseFiles_Click(object sender, DialogClickEventArgs e)
        {
            // Disconnecting first keeps the live database file from being held open while it is
            // overwritten.
            _vmMain.DisconnectFromDatabase();

            //Sovrascrivi database "default"
            string backupDatabaseFile = Path.Combine(WPCApp.DBDirPath, _databaseFiles[e.Which]);
            string defaultDatabaseFile = WPCApp.DBFilePath;
            // With overwrite set, the live file is replaced; choosing backup1.db copies
            // DBDirPath/backup1.db over DBFilePath.
            File.Copy(backupDatabaseFile, defaultDatabaseFile, true);

            //Riconnetti database "default"
            _vmMain.ConnectToDatabase(defaultDatabaseFile);

            // As at a start: the first user is current and the main screen is rebuilt on the new data.
            _vmMain.DatabaseVM.CurrentUser = _vmMain.DatabaseVM.Users.First();
            Intent openFMain = new Intent(Activity, typeof(FMain));
            openFMain.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(openFMain);
        }

        /// <summary>
        /// Empty; it only gives the Cancel button a handler.
        /// </summary>
        public void On_RestoreDatabase_NegativeClick(object sender, DialogClickEventArgs e)
        {

        }

        /// <summary>
        /// Bindings are unsubscribed before the base teardown, so none of them stays attached to
        /// the preferences after the fragment is gone.
        /// </summary>
        public override void OnDestroy()
        {
            //Annullamento data binding
            foreach (AndroidBinding binding in _bindings)
                binding.UnsubscribeEvents();

            base.OnDestroy();
        }
    }
}

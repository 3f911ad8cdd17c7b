/*
 * Application object that owns the app-wide state. It builds the main view model from the
 * on-device database, wires the play view model's send events and the Firebase client's status
 * events, prepares NFC dispatch toward the controller service, and then starts and binds that
 * service. OnCreate runs Initialize only when the app folder already exists and write permission
 * for external storage is granted; otherwise nothing is set up here. CreateWpcFolder must run
 * before Initialize, because Initialize opens the database at DBFilePath that CreateWpcFolder
 * copies from the assets. Most public methods use _vmMain or _firebaseClient, so Initialize must
 * have run first. Premium state is cached in _premiumPurchase and refreshed through the in-app
 * billing plugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Nfc;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Telephony;
using Android.Widget;

using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;

using libWPC;
using libWPC.ViewModel;

using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

using SylaNia.View;

using Path = System.IO.Path;

namespace SylaNia.AppLayer
{
    [Application]
    public class WPCApp : Application, Application.IActivityLifecycleCallbacks
    {
        #region FIELDS

        // App Directories
        public static readonly String RootDirPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        /// <summary>
        /// The top-level folder on external storage is named after the app title, so every path
        /// below depends on that string.
        /// </summary>
        public static readonly String AppDirName = WPCStrings.General.AppTitle;
        public static readonly String AppDirPath = Path.Combine(RootDirPath, AppDirName);
        /// <summary>
        /// These static readonly fields read const names declared further down, which is fine
        /// because consts are compile-time values; among the readonly fields themselves textual
        /// order matters, so AppDirPath and DBDirPath must stay above the fields built from them.
        /// </summary>
        public static readonly String DBDirPath = Path.Combine(AppDirPath, DBDirName);
        public static readonly String MyCollectionDirPath = Path.Combine(AppDirPath, MyCollectionDirName);
        public static readonly String ReceivedDirPath = Path.Combine(AppDirPath, ReceivedDirName);
        public static readonly String DBFilePath = Path.Combine(DBDirPath, DBFileName);

        // Internal Directories
        public const String DBDirName = "Database";
        public const String MyCollectionDirName = "MyCollection";
        public const String ReceivedDirName = "Received";

        // App files
        public const String DBFileName = "WPC.db";

        // Basic cards constants
        private const String _basicCategoryName = "Basic";
        private const String _basicCategoryImageName = "Basic.jpg";
        private static readonly String _basicCategoryImagePath = "file://" + Path.Combine(MyCollectionDirPath, _basicCategoryImageName);

        // Tutorial cards constants
        private const String _tutorialCategoryName = "Tutorial";
        private const String _tutorialCategoryImageName = "Tutorial.png";
        private static readonly String _tutorialCategoryImagePath = "file://" + Path.Combine(MyCollectionDirPath, _tutorialCategoryImageName);

        // System
        private VMMain _vmMain;
        private NfcAdapter _nfcAdapter;
        /// <summary>
        /// Filled by AssociateNFCToService and handed to foreground dispatch so that discovered
        /// tags are delivered to ControllerService.
        /// </summary>
        private PendingIntent _nfcIntent;
        private IntentFilter[] _nfcFilters;

        // Net
        private FirebaseClient _firebaseClient;
        /// <summary>
        /// Each CreateNetSender or CreateNetReceiver call replaces these, so only the latest
        /// instance is kept.
        /// </summary>
        private NetCollectionSender _netSender;
        private NetCollectionReceiver _netReceiver;

        // Background Service
        private ControllerService _service;
        /// <summary>
        /// Service is set from the ServiceConnection callbacks: null until the bind completes and
        /// again after a disconnect.
        /// </summary>
        private ServiceConnection _serviceConnection;

        // Initialization
        private bool _initialized;

        // IAP
        private InAppBillingPurchase _premiumPurchase;
        /// <summary>
        /// Member names must equal the store product IDs exactly, because SetPurchase matches
        /// purchases by parsing ProductId into this enum and PayPremium sends product.ToString() as
        /// the ID.
        /// </summary>
        public enum PremiumProduct { premium99, premium_month };

        #endregion

        #region PROPERTIES

        public VMMain MainVM { get { return _vmMain; } }
        public bool Initialized { get { return _initialized; } }
        /// <summary>
        /// False when the device has no NFC adapter, when NFC is switched off, or before Initialize
        /// has assigned the adapter.
        /// </summary>
        public bool NFCEnabled { get { return _nfcAdapter != null && _nfcAdapter.IsEnabled; } }
        /// <summary>
        /// A pending payment counts as premium just like a completed purchase; any other state, or
        /// no matching purchase at all, is not premium.
        /// </summary>
        private bool IsPremium { get { return _premiumPurchase != null && (_premiumPurchase.State == PurchaseState.Purchased || _premiumPurchase.State == PurchaseState.PaymentPending); } }
        public FirebaseClient FireClient { get { return _firebaseClient; } }
        public NetCollectionSender NetSender { get { return _netSender; } }
        public NetCollectionReceiver NetReceiver { get { return _netReceiver; } }

        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Written by ServiceConnection when the bound ControllerService connects or disconnects.
        /// </summary>
        public ControllerService Service { get { return _service; } set { _service = value; } }

        /// <summary>
        /// Constructor needed so the runtime can wrap the Java-side application instance; it does
        /// no setup itself.
        /// </summary>
        public WPCApp(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        { }

        public override void OnCreate()
        {
            base.OnCreate();

            AndroidEnvironment.UnhandledExceptionRaiser += App_UnhandledExceptionHandler;
            // The lifecycle callbacks below keep CrossCurrentActivity pointing at the foreground
            // activity, which the dialogs and the billing code rely on.
            RegisterActivityLifecycleCallbacks(this);

            bool directoryIsCreated = Directory.Exists(AppDirPath);
            var permission = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage);
            
            // If there is no directory we assume this is the first time the application starts
            // so we wait until the app explicitly asks for the WES permission.
            if (directoryIsCreated && permission == Android.Content.PM.Permission.Granted)
            {
                Initialize();
            }
        }

        private void App_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            // Marking the exception as handled stops the runtime from passing it on to Java, so
            // the app keeps running after the crash toast is shown.
            e.Handled = true;
            Toast.MakeText(this, WPCStrings.General.CrashMessage, ToastLength.Long).Show();
        }
        #endregion

        #region LIFECYCLE CALLBACKS
        public void OnActivityCreated(Android.App.Activity activity, Android.OS.Bundle savedInstanceState)
        {
            // Created, started and resumed all update the current activity, so the activity that
            // most recently came forward is the one used for dialogs.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Android.App.Activity activity)
        {
            //empty
        }

        public void OnActivityPaused(Android.App.Activity activity)
        {
            //empty
        }

        public void OnActivityResumed(Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Android.App.Activity activity, Android.OS.Bundle outState)
        {
            //empty
        }

        public void OnActivityStarted(Android.App.Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Android.App.Activity activity)
        {
            //empty
        }

        #endregion

        #region EVENTHANDLERS
        private void On_VMPlay_SendNetTag(object sender, string tagCode, string deviceToExclude)
        {
            // Sends the tag to every connected output network device except deviceToExclude; for
            // example, with connected A, B and C and deviceToExclude B, SendTag goes to A and C.
            List<String> addresses = _vmMain.DevicesVM.AssociatedConnectedOutputNetDevices.Where(x => x.Address != deviceToExclude).Select(x => x.Address).ToList();
            _firebaseClient.SendTag(tagCode, addresses);
        }

        private void On_VMPlay_SendNetCard(object sender, string cardName, string deviceToExclude)
        {
            // Same filtering as for tags, but the card name is sent instead.
            List<String> addresses = _vmMain.DevicesVM.AssociatedConnectedOutputNetDevices.Where(x => x.Address != deviceToExclude).Select(x => x.Address).ToList();
            _firebaseClient.SendCard(cardName, addresses);
        }

        private void On_ListSendDevices_Click(object sender, DialogClickEventArgs e)
        {
            // e.Which indexes the same AssociatedConnectedOutputDevices sequence that
            // ShowSendDialog used for the item names, so that sequence must not change while the
            // dialog is open.
            var dev = _vmMain.DevicesVM.AssociatedConnectedOutputDevices.ElementAt(e.Which);
            // The dialog's context wraps the activity that created it; unwrapping it gives the
            // activity whose FragmentManager hosts the sending dialog.
            var callingActivity = (((AlertDialog)sender).Context as ContextWrapper).BaseContext as Activity;

            if (dev.IsBluetooth)
            {
                FrSendingDialog dialog = new FrSendingDialog(dev.Address);
                dialog.Show(callingActivity.FragmentManager, "Sending");
            }
            else
            {
                // The network path replaces the stored sender, and the sender is started before
                // the dialog is shown.
                CreateNetSender(dev.Address);
                FrSendingDialogNet dialog = new FrSendingDialogNet(_netSender);
                _netSender.Start();
                dialog.Show(callingActivity.FragmentManager, "Sending"); 
            }
        }

        private void On_DialogPremium_Click(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent(ApplicationContext, typeof(FPremium));
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }

        private void On_FirebaseClient_StatusChanged(object sender, bool isOnline)
        {
            // A single connectivity flag drives both the input and the output online states.
            _vmMain.DevicesVM.IAmOnlineInput = isOnline;
            _vmMain.DevicesVM.IAmOnlineOutput = isOnline;

            if (isOnline)
            {
                // After coming online, the currently associated contact addresses in both
                // directions are resynced with the client.
                List<String> inputAddresses = _vmMain.DevicesVM.AssociatedInputNetDevices.Select(x => x.Address).ToList();
                List<String> outputAddresses = _vmMain.DevicesVM.AssociatedOutputNetDevices.Select(x => x.Address).ToList();
                _firebaseClient.SyncContacts(inputAddresses, outputAddresses);
            }
        }

        private void On_FirebaseClient_FriendStatusChanged(object sender, string number, bool isOnline, bool isInput)
        {
            // isInput decides whether the input list or the output list gets the status for this
            // phone number.
            if (isInput) _vmMain.DevicesVM.SetInputNetDeviceStatus(number, isOnline, true);
            else _vmMain.DevicesVM.SetOutputNetDeviceStatus(number, isOnline, true);
        }
        #endregion

        #region INITIALIZATION METHODS
        public override void OnTerminate()
        {
            // Requires Initialize to have run, since _vmMain is dereferenced to detach the
            // handlers.
            _vmMain.PlayVM.SendNetTag -= On_VMPlay_SendNetTag;
            _vmMain.PlayVM.SendNetCard -= On_VMPlay_SendNetCard;
            UnregisterActivityLifecycleCallbacks(this);
            if (_service != null)
            {
                // Unbinds only after the service has connected, since _service is set only by
                // OnServiceConnected.
                this.UnbindService(_serviceConnection);
            }
            base.OnTerminate();
        }

        public void CreateWpcFolder()
        {
            // CreateDirectory does nothing for folders that already exist, so this method can run
            // again without harm.
            Directory.CreateDirectory(AppDirPath);
            Directory.CreateDirectory(DBDirPath);
            Directory.CreateDirectory(MyCollectionDirPath);
            Directory.CreateDirectory(ReceivedDirPath);

            // SaveContentFile skips existing files, so a database copied earlier is never
            // overwritten here.
            SaveContentFile(DBFileName, DBFilePath);

            // Every asset under Contents/BasicCards is copied into the collection folder under the
            // same file name.
            String[] basicCardNames = Assets.List("Contents/BasicCards");
            foreach (string basicCardName in basicCardNames)
            {
                SaveContentFile("BasicCards/" + basicCardName, Path.Combine(MyCollectionDirPath, basicCardName));
            }
        }

        public void Initialize()
        {
            // Database
            _vmMain = new VMMain(DBFilePath);
            // DBNeedsUpdate is passed as SetLanguage's updateCurrentUsers flag, and this happens
            // before UpdateDBVersion, while the flag still reflects the old version.
            SetLanguage(_vmMain.DBNeedsUpdate);
            if (_vmMain.DBNeedsUpdate)
            {
                _vmMain.UpdateDBVersion();    
            }
            // Creating users if there isn't any
            if (!_vmMain.DatabaseVM.Users.Any())
            {
                // Guarantees at least one user exists, so the First() call below cannot throw on
                // an empty list.
                _vmMain.DatabaseVM.AddUser("Default user", DateTime.Now,String.Empty,String.Empty,String.Empty);
            }
            // The first user in the list always becomes the current user at startup.
            _vmMain.DatabaseVM.CurrentUser = _vmMain.DatabaseVM.Users.First();

            _vmMain.PlayVM.SendNetTag += On_VMPlay_SendNetTag;
            _vmMain.PlayVM.SendNetCard += On_VMPlay_SendNetCard;

            // Installs a VM policy built with no detections, so StrictMode checks no VM-level
            // violations from here on.
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());

            // NFC initializing
            _nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            // If NFC is off at this point, EnableNFCDispatch builds the pending intent later, when
            // it is first needed.
            if (NFCEnabled) AssociateNFCToService();

            // Net
            List<String> inputAddresses = _vmMain.DevicesVM.AssociatedInputNetDevices.Select(x => x.Address).ToList();
            List<String> outputAddresses = _vmMain.DevicesVM.AssociatedOutputNetDevices.Select(x => x.Address).ToList();
            // The client starts with the currently associated addresses for both directions, and
            // its status events are subscribed right after construction.
            _firebaseClient = new FirebaseClient(inputAddresses, outputAddresses);
            _firebaseClient.StatusChanged += On_FirebaseClient_StatusChanged;
            _firebaseClient.FriendStatusChanged += On_FirebaseClient_FriendStatusChanged;


            // Service starting
            Intent serviceIntent = new Intent(this, typeof(ControllerService));
            // Starting the service before binding keeps it alive independently of the binding; the
            // bind then delivers the instance through ServiceConnection.
            StartService(serviceIntent);

            _serviceConnection = new ServiceConnection(this);
            // AutoCreate creates the service if it is not already running when the bind is made.
            BindService(serviceIntent, _serviceConnection, Bind.AutoCreate);



            // Done!
            _initialized = true;
         
        }

        public void SetLanguage(bool updateCurrentUsers)
        {
            // The view model's language is applied first, then the Android resources are switched
            // to the same locale so the string arrays read below come back in that language.
            _vmMain.ApplyCurrentLanguage();

            Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
            config.Locale = new Java.Util.Locale(_vmMain.Settings_Language);
            Resources.UpdateConfiguration(config, null);

            String[] basicNames = Resources.GetStringArray(Resource.Array.BasicNames);
            // Basic tags count from 1 and tutorial tags from 0; with three basic names the tags
            // are Basic 1, Basic 2 and Basic 3, and with two tutorial names they are Tutorial 0
            // and Tutorial 1.
            String[] basicTags = Enumerable.Range(1, basicNames.Length).Select(x => _basicCategoryName + " " + x).ToArray();
            String[] tutorialNames = Resources.GetStringArray(Resource.Array.TutorialNames);
            String[] tutorialTags = Enumerable.Range(0, tutorialNames.Length).Select(x => _tutorialCategoryName + " " + x).ToArray();
            String[] basicFullTags = Resources.GetStringArray(Resource.Array.BasicTags);

            String[] basicImageNames = Enumerable.Range(1, basicNames.Length).Select(x => _basicCategoryName + x + ".jpg").ToArray();
            String[] basicImagePaths = basicImageNames.Select(x => "file://" + Path.Combine(MyCollectionDirPath, x)).ToArray();
            String[] tutorialImageNames = Enumerable.Range(0, tutorialNames.Length).Select(x => _tutorialCategoryName + "" + x +".png").ToArray();
            String[] tutorialImagePaths = Enumerable.Range(0, tutorialNames.Length).Select(x => _tutorialCategoryName + "" + x + ".png").Select(x => "file://" + Path.Combine(MyCollectionDirPath, x)).ToArray();

            // All arrays are matched by position, so the BasicNames and BasicTags resource arrays
            // must keep the same order.
            _vmMain.SetBasicCardsValues(_basicCategoryName, _basicCategoryImagePath, basicTags, basicNames, basicImagePaths,
                _tutorialCategoryName, _tutorialCategoryImagePath, tutorialTags, tutorialNames, tutorialImagePaths, basicFullTags, updateCurrentUsers);
        }

        private void AssociateNFCToService()
        {
            Intent intent = new Intent(this, typeof(ControllerService));
            // Request code 0 and no flags; the single filter accepts only the tag-discovered
            // action.
            _nfcIntent = PendingIntent.GetService(this, 0, intent, 0);
            _nfcFilters = new IntentFilter[] { new IntentFilter(NfcAdapter.ActionTagDiscovered) };
        }

        private void SaveContentFile(String fileName, String filePath)
        {
            // Files that already exist are left untouched, so content copied earlier survives
            // restarts.
            if (File.Exists(filePath)) return;

            using (Stream pathFile = Assets.Open("Contents/" + fileName))
            using (Stream fileStream = new FileStream(filePath, FileMode.Create))
            {
                pathFile.CopyTo(fileStream);
                fileStream.Flush();
                fileStream.Close();
                pathFile.Close();
            }
        }
        #endregion

        #region OTHER METHODS

        public Bitmap LoadBitmap(Android.Net.Uri uri)
        {
            // Check image size before loading
            BitmapFactory.Options options = new BitmapFactory.Options();
            // The first pass reads only the dimensions and MIME type, without allocating pixels.
            options.InJustDecodeBounds = true;

            Stream paramStream = null;
            try
            {
                paramStream = ContentResolver.OpenInputStream(uri);
            }
            catch (Exception)
            {
                // A URI that cannot be opened yields null, which makes ShowFileOrResource fall
                // back to the resource image.
                return null;
            }

            BitmapFactory.DecodeStream(paramStream, null, options);
            paramStream.Close();

            int inWidth = options.OutWidth;
            int inHeight = options.OutHeight;

            string imageType = options.OutMimeType;

            int expectedWidth = 640;
            int expectedHeight = 480;
            int inSampleSize = 1;

            // Doubles the sample size while both sampled dimensions still exceed 640x480. For
            // example, 2600x1950 becomes 1300x975 at 2 and 650x487 at 4, then 325x243 at 8, where
            // the test fails, so the image is decoded at one eighth. An image with either side at
            // or below the limit keeps 1.
            for (; expectedWidth < inWidth / inSampleSize && expectedHeight < inHeight / inSampleSize; inSampleSize *= 2) ;

            // Load sampled image

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            // The stream is reopened because the first decode has already consumed it.
            paramStream = ContentResolver.OpenInputStream(uri);
            Bitmap image = BitmapFactory.DecodeStream(paramStream, null, options);
            paramStream.Close();
            return image;
        }

        public void ShowFileOrResource(ImageView view, String filename, int resource)
        {
            Bitmap img;
            // An empty filename goes straight to the resource; a non-empty one falls back to the
            // resource only when loading fails.
            if (filename != String.Empty)
            {
                img = LoadBitmap(Android.Net.Uri.Parse(filename));
                if (img != null)
                {
                    view.SetImageBitmap(img);
                    return;
                }
            }
            img = BitmapFactory.DecodeResource(Resources, resource);
            view.SetImageBitmap(img);
        }

        public void EnableNFCDispatch(Android.App.Activity activity)
        {
            if (!NFCEnabled) return;

            // Builds the pending intent here when NFC was off during Initialize.
            if (_nfcIntent == null) AssociateNFCToService();
            // Passing null tech lists leaves only the intent filters to decide which tags are
            // dispatched.
            _nfcAdapter.EnableForegroundDispatch(activity, _nfcIntent, _nfcFilters, null);
        }

        public void DisableNFCDispatch(Android.App.Activity activity)
        {
            if (!NFCEnabled) return;
            _nfcAdapter.DisableForegroundDispatch(activity);
        }
        #endregion

        #region NET METHODS
        public void LoadBluetoothDevices()
        {
            Dictionary<String,String> devices = new Dictionary<String, String>();

            foreach (var bondedDevice in Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                // Bonded devices are keyed by hardware address, with their display name as the
                // value.
                devices.Add(bondedDevice.Address, bondedDevice.Name);
            }
            _vmMain.DevicesVM.LoadBluetoothDevices(devices);
        }

        // get country code (for phone number parse)
        private String GetCountryCode()
        {
            // The country is looked up in order: the Java default locale first, then the region of
            // the .NET UI culture, then the SIM or network country.
            String countryCode = Java.Util.Locale.Default.Country;

            if (string.IsNullOrEmpty(countryCode))
            {
                var ci = System.Globalization.CultureInfo.CurrentUICulture;
                var ri = new System.Globalization.RegionInfo(ci.Name);
                countryCode = ri.TwoLetterISORegionName;
                countryCode = countryCode.ToUpper();
            }
            if (string.IsNullOrEmpty(countryCode))
            {

                TelephonyManager tm = (TelephonyManager)GetSystemService(Android.Content.Context.TelephonyService);
                // The SIM country is preferred; the network country is used when the SIM reports
                // none.
                countryCode = !string.IsNullOrEmpty(tm.SimCountryIso) ? tm.SimCountryIso : tm.NetworkCountryIso;
                countryCode = countryCode.ToUpper();
            }

            return countryCode;
        }

        public bool VerifyPhoneNumber(String number)
        {
            String countryCode = GetCountryCode();
            // FormatNumberToE164 returns null when the number cannot be formatted for that
            // country, and only a formatted number is sent for verification.
            String result = PhoneNumberUtils.FormatNumberToE164(number, countryCode);
            if (result != null)
            {
                _firebaseClient.VerifyPhoneNumber(result);
                return true;
            }
            Toast.MakeText(this, WPCStrings.General.InvalidPhoneNumber, ToastLength.Long).Show();
            return false;
        }

        public void LoadContacts(bool input)
        {
            Android.Net.Uri uri = ContactsContract.CommonDataKinds.Phone.ContentUri;
            String[] projection = { ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Id, ContactsContract.CommonDataKinds.Phone.Number, ContactsContract.CommonDataKinds.Phone.InterfaceConsts.DisplayName };
            Android.Database.ICursor contactCursor = ContentResolver.Query(uri, projection, null, null, null);
            // The cursor is walked from the first row; data1 and display_name are the raw column
            // names behind Phone.Number and DisplayName.
            contactCursor.MoveToFirst();
            var contacts = new Dictionary<String, String>();

            while (!contactCursor.IsAfterLast)
            { 
                String number = contactCursor.GetString(contactCursor.GetColumnIndex("data1"));
                // The country code is worked out again for every row.
                String countryCode = GetCountryCode();
                var formatNumber = PhoneNumberUtils.FormatNumberToE164(number, countryCode);
                // Numbers that cannot be formatted are skipped, and when several rows format to
                // the same E.164 number, the first row's name is kept.
                if (formatNumber != null && !formatNumber.Equals(String.Empty) && !contacts.ContainsKey(formatNumber))
                {
                    String name = contactCursor.GetString(contactCursor.GetColumnIndex("display_name"));
                    contacts.Add(formatNumber, name);
                }
                contactCursor.MoveToNext();
            }
            contactCursor.Close();

            // Only contacts whose formatted number is registered with the client for the requested
            // direction are passed on to the view model.
            var registeredNumbers = input ? _firebaseClient.RegisteredNumbersInput : _firebaseClient.RegisteredNumbersOutput;
            var onlyWPCContacts = new Dictionary<String, String>();
            
            foreach (var contact in contacts)
            {
                if (registeredNumbers.Any(x => x.Key.Equals(contact.Key))) onlyWPCContacts.Add(contact.Key, contact.Value);
            }

            _vmMain.DevicesVM.LoadNetDevices(onlyWPCContacts);
        }

        public void SwitchInputManager(bool on)
        {
            if (on)
            {
                // The view model is switched first, and then the client receives the currently
                // associated input addresses.
                _vmMain.DevicesVM.SwitchInputOn();
                List<String> inputAddresses = _vmMain.DevicesVM.AssociatedInputNetDevices.Select(x => x.Address).ToList();
                _firebaseClient.SwitchInputOn(inputAddresses);
            }
            else
            {
                _vmMain.DevicesVM.SwitchInputOff();
                _firebaseClient.SwitchInputOff();
            }
        }

        public void SwitchOutputManager(bool on)
        {
            if (on)
            {
                // Mirrors the input switch, using the associated output addresses.
                _vmMain.DevicesVM.SwitchOutputOn();
                List<String> outputAddresses = _vmMain.DevicesVM.AssociatedOutputNetDevices.Select(x => x.Address).ToList();
                _firebaseClient.SwitchOutputOn(outputAddresses);
            }
            else
            {
                _vmMain.DevicesVM.SwitchOutputOff();
                _firebaseClient.SwitchOutputOff();
            }
        }

        public void CreateNetSender(String deviceAddress)
        {
            // Each call replaces the sender, and NetSender always returns the latest one.
            _netSender = new NetCollectionSender(deviceAddress, _firebaseClient);
        }

        public void CreateNetReceiver(String deviceAddress, String deviceName)
        {
            _netReceiver = new NetCollectionReceiver(deviceAddress, deviceName, _firebaseClient);
        }
        #endregion

        #region DIALOGS
        public void ShowSendDialog()
        {
            // Dialogs are built on the current foreground activity, because an AlertDialog needs
            // an activity context.
            AlertDialog.Builder alert = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
            alert.SetTitle(WPCStrings.General.SendingDialog);
            // Items are the device names in list order; the click handler maps the chosen index
            // back into the same sequence.
            alert.SetItems(_vmMain.DevicesVM.AssociatedConnectedOutputDevices.Select(x => x.Name).ToArray(), On_ListSendDevices_Click);
            alert.Show();
        }
        private void ShowPremiumDialog()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(CrossCurrentActivity.Current.Activity);
            alert.SetTitle(Resources.GetString(Resource.String.PayPremium));
            alert.SetMessage(Resources.GetString(Resource.String.PremiumIsRequired));
            alert.SetPositiveButton(Resources.GetString(Resource.String.PayPremium), On_DialogPremium_Click);
            alert.Show();
        }
        #endregion

        #region OTHER
        public bool CheckPremium()
        {
            // Checks only the cached purchase without querying billing, so CheckPremiumPurchase or
            // PayPremium must already have run for existing purchases to count.
            if (IsPremium) return true;
            ShowPremiumDialog();
            return false;
        }

        public void CopyCard(VMCard sourceCard)
        {
            // CopyCard returns null on failure, and the toast is the only feedback the user gets.
            VMCard copiedCard = _vmMain.DatabaseVM.CopyCard(sourceCard);
            bool success = (copiedCard != null);
            String message = success ? WPCStrings.General.CardCopied : WPCStrings.General.UnableToCopyCard;
            Toast.MakeText(this, message, ToastLength.Short).Show();            
        }

        public void CopyCategory(VMCategory sourceCategory)
        {
            // Same pattern as CopyCard: a null result means the copy failed.
            VMCategory copiedCategory = _vmMain.DatabaseVM.CopyCategory(sourceCategory);
            bool success = (copiedCategory != null);
            String message = success ? WPCStrings.General.CategoryCopied : WPCStrings.General.UnableToCopyCategory;
            Toast.MakeText(this, message, ToastLength.Short).Show();            
        }
        #endregion

        #region IAP

        private async Task SetPurchase()
        {
            // Gathers both one-time purchases and subscriptions, then keeps the first one whose
            // product ID parses as a PremiumProduct name; if none does, _premiumPurchase becomes
            // null.
            List<InAppBillingPurchase> totalPurchases = new List<InAppBillingPurchase>();

            var inAppPurchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
            totalPurchases.AddRange(inAppPurchases);
            var subscriptions = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.Subscription);
            totalPurchases.AddRange(subscriptions);

            PremiumProduct temp;
            _premiumPurchase = totalPurchases.FirstOrDefault(x => Enum.TryParse(x.ProductId, out temp));
        }

        public async Task CheckPremiumPurchase()
        {
            try
            {
                // Any exception is swallowed and leaves the cached purchase as it was, while the
                // finally block always disconnects.
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (connected)
                {
                    await SetPurchase();
                }
            }
            catch (Exception)
            {
            }
            finally // Alternate way to disconnect without the using statement
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        public async Task PayPremium(PremiumProduct product)
        {
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (connected)
                {
                    await SetPurchase();

                    // An existing premium purchase stops a second purchase from being started; the
                    // notification assumes the current activity derives from FBase.
                    if (IsPremium)
                    {
                        ((FBase)(CrossCurrentActivity.Current.Activity)).ShowNotificationDialog(WPCStrings.General.AppTitle, WPCStrings.General.PremiumPurchased);
                        return;
                    }

                    // premium99 is bought as a one-time item, and any other product as a
                    // subscription.
                    var productType = product == PremiumProduct.premium99 ? ItemType.InAppPurchase : ItemType.Subscription;
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(product.ToString(), productType, "apppayload");
                    
                    if (purchase != null)
                    {
                        _premiumPurchase = purchase;
                        // The notification appears only when the new purchase is in a premium
                        // state.
                        if (IsPremium) ((FBase)(CrossCurrentActivity.Current.Activity)).ShowNotificationDialog(WPCStrings.General.AppTitle, WPCStrings.General.PremiumPurchased);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally // Alternate way to disconnect without the using statement
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
        #endregion

        #region HELPER CLASSES

        /// <summary>
        /// Receives the bind result for ControllerService and copies the service instance into the
        /// app's Service property.
        /// </summary>
        private class ServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private WPCApp _app;

            public ServiceConnection(WPCApp app)
            {
                _app = app;
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // Only a LocalBinder gives access to the service instance; any other binder is
                // ignored and leaves Service unchanged.
                ControllerService.LocalBinder binder = service as ControllerService.LocalBinder;
                if (binder != null)
                {
                    _app.Service = binder.ServiceInstance;
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clears the reference when the connection to the service is lost.
                _app.Service = null;
            }
        }
        #endregion
    }
}

/*
 * Runs as a background Android service that turns view-model events and incoming intents into
 * notifications, toasts, speech and activity launches. OnCreate takes the application's shared
 * VMMain, subscribes to its device, card, message and collection-request events, and switches the
 * input and output managers on when a setting or stored preference asks for it. OnDestroy switches
 * both managers off and removes the same subscriptions. Intents from NFC and from the net actions
 * declared here arrive through OnStartCommand, which hands tags and cards to the view models and
 * drives the collection-sharing exchange through the application's NetSender and NetReceiver.
 * Text-to-speech starts asynchronously: its language is set when OnInit reports success and again
 * on any start command without an action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using libWPC.Data;
using libInterfaces.ViewModel;
using Android.Widget;
using Android.Support.V4.App;
using Android.Media;
using Android.Preferences;
using Android.Net;
using Android.Speech.Tts;
using Java.Util;
using Android.Webkit;
using Java.Lang;
using Android.Nfc;
using System.IO;
using System.Text;
using libWPC.ViewModel;
using libInterfaces.Strings;
using SylaNia.View;


namespace SylaNia.AppLayer
{
    /// <summary>
    /// Started and bound service that also acts as the text-to-speech init listener, so the engine
    /// created in OnCreate reports back to OnInit on this same instance.
    /// </summary>
    [Service]
    public class ControllerService : Service, TextToSpeech.IOnInitListener
    {
        // Channel identifier.
        private const string _channelID = "WPCChannel";

        // Actions among CollectionsActivities and ControllerService.
        public const string NetActionTag = "NetTag";
        /// <summary>
        /// NetActionTag and NetActionCard carry a tag hash or a card id from a contact. The
        /// collection actions below step through the sharing exchange: ask, accept or deny, the
        /// database sent, and the database received. OnStartCommand compares Intent.Action with
        /// these strings by value, so senders must use these exact constants.
        /// </summary>
        public const string NetActionCard = "NetCard";
        public const string NetActionCollectionAsk = "NetCollectionAsk";
        public const string NetActionCollectionAccept = "NetCollectionAccept";
        public const string NetActionCollectionDeny = "NetCollectionDeny";
        public const string NetActionCollectionSentDatabase = "NetCollectionSentDatabase";
        public const string NetActionCollectionReceivedDatabase = "NetCollectionReceivedDatabase";

        // Extra arguments passed along with net actions.
        public const string NetExtraContact = "Contact";
        /// <summary>
        /// Extras read by OnStartCommand: Contact names the remote party, and Content holds the
        /// payload, which is a tag hash, a card id or database info depending on the action.
        /// </summary>
        public const string NetExtraContent = "Content";

        /// <summary>
        /// Application-wide view model taken from WPCApp in OnCreate. Its events are subscribed
        /// there and must be removed in OnDestroy, because the view model is held by the
        /// application and stays alive after the service is destroyed.
        /// </summary>
        private VMMain _vmMain;
        /// <summary>
        /// Created once in the constructor, so every OnBind call returns the same binder wrapping
        /// this instance.
        /// </summary>
        private IBinder _binder;
        /// <summary>
        /// Created in OnCreate and shut down in OnDestroy. It is not ready until OnInit reports
        /// success.
        /// </summary>
        private TextToSpeech _tts;

        /// <summary>
        /// Created while the service object is constructed, which Android does on the main thread,
        /// so it posts to that thread's looper. WarnWithMessage goes through it so that toasts are
        /// made there, whatever thread raises the message event.
        /// </summary>
        private Handler _toastHandler = new Handler ();


        public ControllerService() : base()
        {
            _binder = new LocalBinder (this);
        }


        public override void OnCreate()
        {
            base.OnCreate();

            // Initialize text-to-speech.
            _tts = new TextToSpeech (this, this);

            // Create notification channel for Oreo.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // From Android O on, the NotificationCompat builders in DoNotification and
                // NotifyCollectionRequest post to _channelID, so the channel must exist first.
                // Creating a channel again with an existing id on a later OnCreate is accepted by
                // the platform.
                NotificationChannel channel = new NotificationChannel (_channelID, "WPC channel", NotificationImportance.Default);
                NotificationManager notificationManager = (NotificationManager)GetSystemService (Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel (channel);
            }

            // Initialize main view model.
            _vmMain = ((WPCApp)Application).MainVM;
            // Each handler attached here is detached in OnDestroy, so adding one here needs the
            // matching removal there.
            _vmMain.FoundDevice += On_MainVM_FoundDevice;
            _vmMain.LostDevice += On_MainVM_LostDevice;
            _vmMain.RetrievedCard += On_MainVM_RetrievedCard;
            _vmMain.DevicesVM.NewMessage += On_VMDevices_NewMessage;
            _vmMain.PlayVM.ReceivedCollectionRequest += On_VMPlay_ReceivedCollectionRequest;

            // Start input and output processes.
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences (this);
            // Stored switches are read with false as the default, so a missing key starts nothing
            // by itself.
            bool prefInput = preferences.GetBoolean ("Input", false);
            bool prefOutput = preferences.GetBoolean ("Output", false);

            // Either the boot setting or the stored switch starts the manager. The | operator
            // evaluates both operands, which for plain bools gives the same result as ||.
            if ((_vmMain.Settings_StartInputOnBoot) | (prefInput))
            {
                ((WPCApp)Application).SwitchInputManager (true);
            }

            if ((_vmMain.Settings_StartOutputOnBoot) | (prefOutput))
            {
                ((WPCApp)Application).SwitchOutputManager (true);
            }
        }


        /// <summary>
        /// Reverses OnCreate. It stops both managers and detaches the same five handlers, so the
        /// shared view model no longer calls into this destroyed instance, and then releases the
        /// speech engine.
        /// </summary>
        public override void OnDestroy()
        {
            // Stop input and output processes.
            ((WPCApp)Application).SwitchInputManager (false);
            ((WPCApp)Application).SwitchOutputManager (false);

            // Deattach from events.
            _vmMain.FoundDevice -= On_MainVM_FoundDevice;
            _vmMain.LostDevice -= On_MainVM_LostDevice;
            _vmMain.RetrievedCard -= On_MainVM_RetrievedCard;
            _vmMain.DevicesVM.NewMessage -= On_VMDevices_NewMessage;
            _vmMain.PlayVM.ReceivedCollectionRequest -= On_VMPlay_ReceivedCollectionRequest;

            // Remove text-to-speech.
            _tts.Shutdown();

            base.OnDestroy();
        }


        /// <summary>
        /// Dispatches on Intent.Action. The NFC tag-discovered action and each of the seven net
        /// actions has its own branch, and any other action falls through to the end. Sticky is
        /// returned in every path, so when the system kills and recreates the service it calls this
        /// again with a null intent, which the first check handles.
        /// </summary>
        public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
        {
            // NFC intent is obtained here.
            if (intent == null || intent.Action == null)
            {
                // A start with no action (as after a language change, while the app keeps the
                // service bound) sets the speech language again.
                SetSpeechLanguage ();
                return StartCommandResult.Sticky;
            }

            // If served from NFC...
            if (intent.Action.Equals(NfcAdapter.ActionTagDiscovered))
            {
                // Get tag.
                Tag tag = (Tag) intent.GetParcelableExtra (NfcAdapter.ExtraTag);
                byte[] hash = tag.GetId ();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // The tag id bytes are written in reverse order, each as two hex digits, and the
                // result is then upper-cased. For id bytes 04 A1 3F the loop emits 3f, a1 and 04
                // in turn, so tagHash becomes 3FA104.
                for (int i = hash.Length - 1; i >= 0; i--)
                {
                    sb.AppendFormat ("{0:x2}", hash[i]);
                }

                string tagHash = sb.ToString().ToUpper();
                
                // Display card.
                _vmMain.DevicesVM.ReceiveTagFromNFC (tagHash);
            }
            // Tag from contact.
            else if (intent.Action.Equals(NetActionTag))
            {
                string contact = intent.GetStringExtra (NetExtraContact);
                string tagHash = intent.GetStringExtra (NetExtraContent);

                // A tag hash from a contact goes to the play view model, not to the devices view
                // model used for local NFC above.
                _vmMain.PlayVM.ReceiveTagFromContact (contact, tagHash);
            }
            // Card from contact.
            else if (intent.Action.Equals(NetActionCard))
            {
                string contact = intent.GetStringExtra (NetExtraContact);
                string cardId = intent.GetStringExtra (NetExtraContent);

                _vmMain.PlayVM.ReceiveCardFromContact (contact, cardId);
            }
            // Collection ask.
            else if (intent.Action.Equals(NetActionCollectionAsk)) {
                string contact = intent.GetStringExtra(NetExtraContact);

                // This is the same path as a collection request raised by the play view model, so
                // NotifyCollectionRequest silently ignores contacts that have no connected
                // associated input device.
                NotifyCollectionRequest(contact);
            }
            // Collection accept.
            else if (intent.Action.Equals(NetActionCollectionAccept))
            {
                // These variables are not used for now.
                string contact = intent.GetStringExtra(NetExtraContact);
                string content = intent.GetStringExtra(NetExtraContent);

                ((WPCApp) Application).NetSender.PrepareSendingFiles();
            }
            // Collection deny.
            else if (intent.Action.Equals(NetActionCollectionDeny))
            {
                // Ends the sending side with SharingDenied formatted with the contact name.
                string contact = intent.GetStringExtra(NetExtraContact);
                ((WPCApp) Application).NetSender.Terminate(string.Format(libWPCStrings.General.SharingDenied, contact));
            }
            // Collection database.
            else if (intent.Action.Equals(NetActionCollectionSentDatabase))
            {
                string contact = intent.GetStringExtra(NetExtraContact);
                // Content carries the database information, which is forwarded to the
                // application's receiving side.
                string info = intent.GetStringExtra(NetExtraContent);

                ((WPCApp) Application).NetReceiver.ReceiveCollectionDatabase (info);
            }
            // Collection received database.
            else if (intent.Action.Equals(NetActionCollectionReceivedDatabase))
            {
                // Last action of the sharing sequence handled here; it closes the sending side
                // through NetSender.
                string contact = intent.GetStringExtra(NetExtraContact);

                // No more terminating message needed.
                ((WPCApp)Application).NetSender.TerminateSuccessfully ();
            }

            return StartCommandResult.Sticky;
        }


        /// <summary>
        /// Returns the same LocalBinder on every bind, whatever the intent.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return _binder;
        }


        /// <summary>
        /// Called by the speech engine when its asynchronous start finishes. The language is
        /// applied only on success; otherwise a short toast reports the failure and no language is
        /// set here.
        /// </summary>
        public void OnInit(OperationResult status)
        {
            // Indicate status to GUI.
            if (status == OperationResult.Success)
            {
                SetSpeechLanguage ();
            }
            else
            {
                Toast.MakeText (this, WPCStrings.General.TTSInitFailed, ToastLength.Short).Show ();
            }
        }


        /// <summary>
        /// Applies the language from settings and falls back to the device's default locale when
        /// the engine lacks data for it or does not support it. Any other result keeps the
        /// requested language.
        /// </summary>
        private void SetSpeechLanguage ()
        {
            LanguageAvailableResult result = _tts.SetLanguage (new Locale (_vmMain.Settings_Language));

            if ((result == LanguageAvailableResult.MissingData) | (result == LanguageAvailableResult.NotSupported))
            {
                _tts.SetLanguage (Locale.Default);
            }
        }


        /// <summary>
        /// isInput picks the input or the output pair of strings. The title is the display name
        /// looked up from the device identifier, and the notification goes to the device-event
        /// slot.
        /// </summary>
        private void On_MainVM_FoundDevice (object sender, string device, bool isInput)
        {
            // Connect to GUI.
            string messageNotification = isInput ? libInterfaces.Strings.General.DeviceFoundInputMessage : libInterfaces.Strings.General.DeviceFoundOutputMessage;
            string tickerNotification = isInput ? libInterfaces.Strings.General.DeviceFoundInputTicker : libInterfaces.Strings.General.DeviceFoundOutputTicker;
            VMDevice foundDevice = _vmMain.DevicesVM.GetDevice (device);

            DoNotification (tickerNotification, foundDevice.Name, messageNotification, false);
        }


        /// <summary>
        /// Mirror of On_MainVM_FoundDevice using the lost-device strings.
        /// </summary>
        private void On_MainVM_LostDevice (object sender, string device, bool isInput)
        {
            // Connect to GUI.
            string messageNotification = isInput ? libInterfaces.Strings.General.DeviceLostInputMessage : libInterfaces.Strings.General.DeviceLostOutputMessage;
            string tickerNotification = isInput ? libInterfaces.Strings.General.DeviceLostInputTicker : libInterfaces.Strings.General.DeviceLostOutputTicker;
            VMDevice lostDevice = _vmMain.DevicesVM.GetDevice (device);

            DoNotification (tickerNotification, lostDevice.Name, messageNotification, false);
        }


        /// <summary>
        /// The card name serves as both ticker and title and the card message as body. The card is
        /// then shown according to the preview and media settings.
        /// </summary>
        private void On_MainVM_RetrievedCard (object sender, DbCard card)
        {
            // Notify user.
            DoNotification (card.Name, card.Name, card.Message, true);

            // Show card.
            ShowCard (card, _vmMain.Settings_PreviewCard, _vmMain.Settings_PlayMedia);
        }


        private void On_VMDevices_NewMessage (object sender, string message)
        {
            WarnWithMessage (message);
        }


        /// <summary>
        /// A request raised locally by the play view model takes the same path as one that arrives
        /// as NetActionCollectionAsk.
        /// </summary>
        private void On_VMPlay_ReceivedCollectionRequest (object sender, string device)
        {
            NotifyCollectionRequest (device);
        }


        /// <summary>
        /// Flush drops anything still queued or being spoken, so the latest message replaces an
        /// earlier one. From Lollipop on, the overload taking a char sequence, a bundle and an
        /// utterance id is used; older versions only offer the overload taking a string and a map.
        /// </summary>
        private void Talk (string text)
        {
            // Speak message.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                _tts.Speak ((Java.Lang.ICharSequence) new Java.Lang.String (text), QueueMode.Flush, null, null);
            }
            else
            {
                _tts.Speak (text, QueueMode.Flush, null);
            }
        }


        /// <summary>
        /// Posting through _toastHandler lets callers on any thread show a toast, because toasts
        /// must be made on a thread with a looper.
        /// </summary>
        private void WarnWithMessage (string message)
        {
            _toastHandler.Post (delegate ()
            {
                Toast.MakeText (this, message, ToastLength.Long).Show ();
            });
        }


        /// <summary>
        /// Builds and posts the notification for a card event (id 1) or a device event (id 2), so
        /// each kind replaces its own previous notification instead of stacking. Title and text are
        /// specific only when exactly one event of that kind is unread. Otherwise a summary carries
        /// the count: three unread card events give MultipleCardEventsTitle,
        /// MultipleCardEventsMessage formatted with 3, and badge number 3. Tapping opens FHistory
        /// with EventFilter 0 for cards or 1 for devices.
        /// </summary>
        private void DoNotification (string ticker, string title, string message, bool cardEvent)
        {
            // Determine notification identifier.
            int notificationId = cardEvent ? 1 : 2;

            // Configure notification.
            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder (this, _channelID);
            notificationBuilder.SetSmallIcon (Resource.Drawable.ic_notification);
            notificationBuilder.SetTicker (ticker);

            // Add information to notification.
            if (cardEvent)
            {
                if (_vmMain.NumUnreadCardEvents == 1)
                {
                    notificationBuilder.SetContentTitle (title);
                    notificationBuilder.SetContentText (message);
                }
                else
                {
                    notificationBuilder.SetContentTitle (WPCStrings.General.MultipleCardEventsTitle);
                    notificationBuilder.SetContentText (string.Format(WPCStrings.General.MultipleCardEventsMessage, _vmMain.NumUnreadCardEvents));
                }

                notificationBuilder.SetNumber (_vmMain.NumUnreadCardEvents);
            }
            else
            {
                if (_vmMain.NumUnreadDeviceEvents == 1)
                {
                    notificationBuilder.SetContentTitle (title);
                    notificationBuilder.SetContentText (message);
                }
                else
                {
                    notificationBuilder.SetContentTitle (WPCStrings.General.MultipleDeviceEventsTitle);
                    notificationBuilder.SetContentText (string.Format(WPCStrings.General.MultipleDeviceEventsMessage, _vmMain.NumUnreadDeviceEvents));
                }

                notificationBuilder.SetNumber (_vmMain.NumUnreadDeviceEvents);
            }
            
            notificationBuilder.SetAutoCancel (true);

            // Add pending intent.
            Intent intentNotification = new Intent (ApplicationContext, typeof (FHistory));
            intentNotification.SetFlags (ActivityFlags.ReorderToFront);
            intentNotification.PutExtra ("EventFilter", notificationId - 1);
            // Using the notification id as the request code keeps the card and device pending
            // intents apart, so their different EventFilter extras do not overwrite each other.
            PendingIntent pendingIntentNotification = PendingIntent.GetActivity (this.ApplicationContext, notificationId, intentNotification, (PendingIntentFlags) 0);
            notificationBuilder.SetContentIntent (pendingIntentNotification);

            // Configure ringtone and vibration.
            bool ringtone = _vmMain.Settings_PlayRingtone;
            bool vibrate = _vmMain.Settings_Vibrate;
            
            // Ringtone alone gives the default sound, vibration alone gives the default vibration,
            // and both give all defaults. With neither setting on, SetDefaults is skipped.
            if (ringtone | vibrate)
            {
                int sound;

                if (!vibrate)
                {
                    sound = NotificationCompat.DefaultSound;
                }
                else if (!ringtone)
                {
                    sound = NotificationCompat.DefaultVibrate;
                }
                else
                {
                    sound = NotificationCompat.DefaultAll;
                }
                
                notificationBuilder.SetDefaults (sound);
            }

            // Build and show notification.
            NotificationManager notificationManager = (NotificationManager) GetSystemService (Context.NotificationService);
            notificationManager.Notify (notificationId, notificationBuilder.Build ());

            // Play card message.
            if (_vmMain.Settings_ReadMessage)
            {
                // Speaks the original body text, even when a multi-event summary is shown. For
                // device events that text is the generic found or lost string; for cards it is the
                // card message.
                Talk (message);
            }
        }


        /// <summary>
        /// Shows a collection-sharing request, but only when the device maps to a connected input
        /// device; otherwise it returns without any notice. It uses notification id 0, which is
        /// separate from the card and device slots. It always sets all defaults, whatever the
        /// ringtone and vibration settings.
        /// </summary>
        private void NotifyCollectionRequest (string device)
        {
            // Only connected input devices may request a collection.
            VMDevice inputDevice = _vmMain.DevicesVM.GetAssociatedInputDevice (device);

            if (inputDevice == null || !inputDevice.IsInputConnected)
            {
                return;
            }

            // Configure notification.
            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder (this, _channelID);
            notificationBuilder.SetSmallIcon (Resource.Drawable.ic_notification);
            notificationBuilder.SetTicker (WPCStrings.General.SharingRequestTitle);
            notificationBuilder.SetContentTitle (WPCStrings.General.SharingRequestTitle);
            notificationBuilder.SetContentText (string.Format(WPCStrings.General.SharingRequestMessage, inputDevice.Name));
            notificationBuilder.SetAutoCancel (true);

            // Add pending intent.
            Intent intentNotification = new Intent (ApplicationContext, typeof (FCollections));
            Bundle bundleNotification = new Bundle ();
            // The sender's address, not its display name, is passed on under senderDevice.
            bundleNotification.PutString ("senderDevice", inputDevice.Address);
            intentNotification.PutExtras (bundleNotification);
            intentNotification.SetFlags (ActivityFlags.ReorderToFront);
            // UpdateCurrent with the fixed request code 0 refreshes the existing pending intent's
            // extras. Tapping therefore opens FCollections with the latest sender's address, not
            // an earlier one.
            PendingIntent pendingIntentNotification = PendingIntent.GetActivity (this.ApplicationContext, 0, intentNotification, PendingIntentFlags.UpdateCurrent);
            notificationBuilder.SetContentIntent (pendingIntentNotification);

            // Build and show notification.
            notificationBuilder.SetDefaults (NotificationCompat.DefaultAll);
            NotificationManager notificationManager = (NotificationManager)GetSystemService (Context.NotificationService);
            notificationManager.Notify (0, notificationBuilder.Build ());
        }


        /// <summary>
        /// Shows a retrieved card: a preview activity if previewCard is set, then its media in
        /// another app if playMedia is set. The card must be in DatabaseVM.Cards with equal data,
        /// because First throws InvalidOperationException when nothing matches.
        /// </summary>
        private void ShowCard(DbCard dbCard, bool previewCard, bool playMedia)
        {
            // The database's own view of the card, so that counting its shows is saved.
            VMCard vmCard = _vmMain.DatabaseVM.Cards.First (x => x.Data.Equals (dbCard));

            // Show card.
            if (previewCard)
            {
                // Configure intent.
                Bundle cardBundle = new Bundle ();
                cardBundle.PutString ("NAME", vmCard.Name);
                cardBundle.PutString ("IMAGE", vmCard.Image);
                cardBundle.PutString ("MESSAGE", vmCard.Message);

                Intent intent = new Intent (ApplicationContext, typeof (FPreviewCard));
                intent.PutExtras (cardBundle);
                // NewTask is required because the activity is started from a service, not from an
                // activity.
                intent.AddFlags (ActivityFlags.NewTask);
                
                // Start card.
                StartActivity (intent);
            }

            // Play media. Each show is counted after its media is decided, for the media rate.
            bool mediaToBePlayed = playMedia && vmCard.HasMediaToBePlayed();
            // The count rises even when no media is played, including when the file path turns out
            // unusable and the method returns early.
            vmCard.Repetition++;
            if (mediaToBePlayed)
            {
                Intent activityIntent = new Intent (Intent.ActionView);
                Android.Net.Uri activityUri = Android.Net.Uri.Parse (vmCard.Media);

                // Local files get their MIME type from the file extension, while other schemes ask
                // the content resolver.
                if (activityUri.Scheme.Equals ("file"))
                {
                    // Get mime type for download music/videos.
                    FileInfo localFile;

                    try
                    {
                        localFile = new FileInfo (activityUri.Path);
                    }
                    catch (System.Exception)
                    {
                        // An unusable path ends the method without playing anything; the preview,
                        // if requested, has already been started.
                        return;
                    }

                    // The extension is lower-cased and its dot removed before the lookup, so
                    // /music/song.MP3 gives .MP3 and then mp3.
                    string extension = localFile.Extension.Replace (".", string.Empty).ToLower ();
                    string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension (extension);
                    
                    activityIntent.SetDataAndType (activityUri, mimeType);
                }
                else
                {
                    // Get mime type for stream music/videos.
                    string mimeType = ContentResolver.GetType (activityUri);
                    activityIntent.SetDataAndType (activityUri, mimeType);
                }

                // Check if an app can handle the running content.
                activityIntent.AddFlags (ActivityFlags.NewTask);
                // The intent is launched only when at least one installed activity resolves it,
                // because starting an unresolvable intent throws ActivityNotFoundException.
                // Otherwise a short toast is shown.
                IList<ResolveInfo> activities = PackageManager.QueryIntentActivities (activityIntent, 0);

                if (activities.Count > 0)
                {
                    StartActivity (activityIntent);
                }
                else
                {
                    Toast.MakeText (this, WPCStrings.General.NoAvailableApp, ToastLength.Short).Show();
                }
            }
        }


        // Binder used to access service.
        public class LocalBinder : Binder
        {
            /// <summary>
            /// Set once by the constructor. A client bound in the same process casts the IBinder
            /// from OnBind to LocalBinder and reads ServiceInstance to call into the service.
            /// </summary>
            ControllerService _serviceInstance;
            public ControllerService ServiceInstance
            {
                get
                {
                    return _serviceInstance;
                }
            }

            public LocalBinder (ControllerService instance)
            {
                _serviceInstance = instance;
            }
        }
    }
}

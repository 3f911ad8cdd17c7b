/*
 * Central view model that builds the environment and the child view models, then routes device,
 * play and settings traffic between them. Reader events arrive on their own threads and pass
 * through one lock into handlers that send tags and data either to collection binding or to
 * VMPlay. Device losses are held back by one-shot timers, so a device that reappears within the
 * delay produces no events. Found and lost devices and retrieved cards raise unread counters and
 * are re-raised as this class's own events, and device events are also written to the history.
 * Each settings setter writes the cached DbSettings entity and saves the shared context at once.
 */
using Common;
using libInterfaces.ViewModel;
using libRFID.Business;
using libWPC.Data;
using libWPC.Model;
using libWPCStrings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using WPCEnv = libWPC.Model.WPCEnv;

namespace libWPC.ViewModel
{
	/// <summary>
	/// Instance is assigned first in the constructor, so any code the child view models run after
	/// that point can reach back through VMMain.Instance.
	/// </summary>
	public class VMMain : VMBase
	{
		// Singleton.
		private static VMMain _instance;
		public static VMMain Instance => _instance;

		/// <summary>
		/// Used as the System.Timers interval, which is in milliseconds; a device lost and found
		/// again within this window leaves no history record and raises no event.
		/// </summary>
		private const double _lostDeviceDelay = 10000;    // 10 seconds.

		public delegate void FoundDeviceEventHandler(object sender, string device, bool isInput);
		public delegate void LostDeviceEventHandler(object sender, string device, bool isInput);
		/// <summary>
		/// A pending loss of one device in one direction. Device and IsInput match it when the
		/// device is found again, and Timer matches it when the delay runs out.
		/// </summary>
		private class DeviceTimer
		{
			public string Device;
			public bool IsInput;
			public Timer Timer;
		}

		public delegate void RetrievedCardEventHandler(object sender, DbCard card);

		/// <summary>
		/// The supported UI languages; the first entry is the fallback when the system culture is
		/// not among them.
		/// </summary>
		private readonly string[] _langCodes = { "en", "it" };

		private readonly WPCEnv          _env;

		private readonly VMManageDevices _vmDevices;
		private readonly VMPlay          _vmPlay;
		private readonly VMCollections   _vmCollections;
		private readonly VMUsers         _vmUsers;
		private VMDatabase        _vmDB;
		public VMPlay PlayVM => _vmPlay;
		public VMManageDevices DevicesVM => _vmDevices;
		public VMCollections CollectionsVM => _vmCollections;
		public VMUsers UsersVM => _vmUsers;
		public VMDatabase DatabaseVM
		{
			get => _vmDB;
			private set
			{
				_vmDB = value;
				RaisePropertyChanged(nameof(DatabaseVM));
			}
		}

		/// <summary>
		/// Touched both from the device events and from timer callbacks, which System.Timers raises
		/// on thread-pool threads; both hold _deviceEventsLock.
		/// </summary>
		private List<DeviceTimer> _deviceTimers = new List<DeviceTimer>();
		private readonly object _deviceEventsLock = new object();

		public bool DBNeedsUpdate => _env.Database.DataNeedsUpdate;

		private DbSettings _settings;
		/// <summary>
		/// Each setter changes the cached DbSettings entity, calls SaveChanges on the shared
		/// context and then notifies listeners. SaveChanges also writes any other pending changes
		/// tracked by that context.
		/// </summary>
		public string Settings_Language
		{
			get => _settings.Language;
			set {
				_settings.Language = value;
				_env.Database.SaveChanges();
				RaisePropertyChanged(nameof(Settings_Language));
			}
		}
		public bool Settings_StartInputOnBoot
		{
			get => _settings.StartInputOnBoot;
			set
			{
				_settings.StartInputOnBoot = value;
				_env.Database.SaveChanges();
				RaisePropertyChanged(nameof(Settings_StartInputOnBoot));
			}
		}
		public bool Settings_StartOutputOnBoot
		{
			get => _settings.StartOutputOnBoot;
			set
			{
				_settings.StartOutputOnBoot = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_StartOutputOnBoot));
			}
		}
		public bool Settings_PlayRingtone
		{
			get => _settings.PlayRingtone;
			set
			{
				_settings.PlayRingtone = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_PlayRingtone));
			}
		}
		public bool Settings_Vibrate
		{
			get => _settings.Vibrate;
			set
			{
				_settings.Vibrate = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_Vibrate));
			}
		}
		public bool Settings_PreviewCard
		{
			get => _settings.PreviewCard;
			set
			{
				_settings.PreviewCard = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_PreviewCard));
			}
		}
		public bool Settings_ReadMessage
		{
			get => _settings.ReadMessage;
			set
			{
				_settings.ReadMessage = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_ReadMessage));
			}
		}
		public bool Settings_PlayMedia
		{
			get => _settings.PlayMedia;
			set
			{
				_settings.PlayMedia = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_PlayMedia));
			}
		}
		public bool Settings_ChooseCardButton
		{
			get => _settings.ChooseCardButton;
			set
			{
				_settings.ChooseCardButton = value;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_ChooseCardButton));
			}
		}
		public int Settings_SlideshowTime
		{
			get => _settings.SlideshowTime;
			set
			{
				// Zero or negative values map to 0, positive values below 1000 are raised to 1000,
				// and the rest are kept: -5 gives 0, 400 gives 1000, and 2500 stays 2500.
				int duration = (value <= 0) ? 0 : (value < 1000) ? 1000 : value;
				_settings.SlideshowTime = duration;
                _env.Database.SaveChanges();
                RaisePropertyChanged(nameof(Settings_SlideshowTime));
			}
		}

		/// <summary>
		/// Counts cards retrieved through VMPlay since the last ResetUnreadCardEvents;
		/// NumUnreadDeviceEvents does the same for found and lost devices.
		/// </summary>
		private int _numUnreadCardEvents = 0;
		public int NumUnreadCardEvents
		{
			get => _numUnreadCardEvents;
			private set
			{
				_numUnreadCardEvents = value;
				RaisePropertyChanged(nameof(NumUnreadCardEvents));
			}
		}
		private int _numUnreadDeviceEvents = 0;
		public int NumUnreadDeviceEvents
		{
			get => _numUnreadDeviceEvents;
			private set
			{
				_numUnreadDeviceEvents = value;
				RaisePropertyChanged(nameof(NumUnreadDeviceEvents));
			}
		}

		/// <summary>
		/// Starts at construction time. VMRecord.NewString marks records dated after this value as
		/// new, so anything recorded after start-up shows as new until this time is moved.
		/// </summary>
		private DateTime _historyLastView = DateTime.Now;
		public DateTime HistoryLastView
		{
			get => _historyLastView;
			set
			{
				_historyLastView = value;
				RaisePropertyChanged(nameof(HistoryLastView));
			}
		}

		public event FoundDeviceEventHandler FoundDevice;
		public event LostDeviceEventHandler LostDevice;
		public event RetrievedCardEventHandler RetrievedCard;

		/// <summary>
		/// The order matters. WPCEnv comes first because VMPlay reads WPCEnv.Instance. The database
		/// is connected before VMManageDevices exists, so the LoadDevices call in ConnectToDatabase
		/// is skipped here while that field is still null.
		/// </summary>
		public VMMain(string fileDatabase) : base()
		{
			_instance = this;

			// Environment.
			_env = new WPCEnv();
			ConnectToDatabase(fileDatabase);    // It instantiates _vmDB (VMDatabase) and reads the settings.

			// Devices.
			_vmDevices = new VMManageDevices(_env);
			// Each reader reports on its own thread; they share one database context, so their
			// events are handled one at a time.
			_vmDevices.ReceivedNewTags += (s, d, t, c) => { lock (_deviceEventsLock) On_DevicesVM_ReceivedNewTags(s, d, t, c); };
			_vmDevices.ReceivedNewData += (s, d, data) => { lock (_deviceEventsLock) On_DevicesVM_ReceivedNewData(s, d, data); };
			_vmDevices.FoundDevice     += (s, d, i) => { lock (_deviceEventsLock) On_DevicesVM_FoundDevice(s, d, i); };
			_vmDevices.LostDevice      += (s, d, i) => { lock (_deviceEventsLock) On_DevicesVM_LostDevice(s, d, i); };

			// Collections.
			_vmCollections = new VMCollections();
			// Users
			_vmUsers = new VMUsers();

			// Play.
			_vmPlay = new VMPlay();
			_vmPlay.RetrievedCard += On_PlayVM_RetrievedCard;
		}

		// DevicesVM events.

		private void On_DevicesVM_ReceivedNewTags(object sender, string device, string[] tags, bool checkNumber)
		{
			// While binding, the first tag goes to the selected collection's configuration as the
			// tag to bind, and nothing is played.
			if (_vmDevices.IsBinding && _vmCollections != null)
			{
				_vmCollections.SelectedCollection.ConfigureVM.BindingTag = tags[0];
			}

			if (!_vmDevices.IsBinding && _vmPlay != null)
			{
				// Outside binding mode the tags go to VMPlay; ToArray hands it a copy of the
				// array.
				_vmPlay.ReceiveNewTags(device, tags.ToArray());
			}
		}
		private void On_DevicesVM_ReceivedNewData(object sender, string device, string data)
		{
			// Data received while binding is dropped.
			if (_vmDevices.IsBinding)
				return;

			// The two prefixes differ in their second character, so a message matches at most one
			// of these branches.
			if (_vmPlay != null && data.StartsWith(VMPlay.CardData))
			{
				_vmPlay.ReceiveNewData(device, data);
			}

			if (_vmCollections != null && data.StartsWith(VMPlay.CollectionData))
			{
				// VMPlay checks the associated input device and then raises
				// ReceivedCollectionRequest.
				_vmPlay.ReceiveCollectionRequest(device);
			}
		}
		private void On_DevicesVM_FoundDevice(object sender, string device, bool isInput)
		{
			// A pending timer means the device returned within the delay, so the timer is stopped
			// and dropped and no event is produced. Without one the device is new: the counter
			// goes up, a FoundDevice record is stored and FoundDevice is raised.
			DeviceTimer timer = _deviceTimers.FirstOrDefault(x => x.Device.Equals(device) && x.IsInput == isInput);
			if (timer != null)
			{
				timer.Timer.Stop();
				_deviceTimers.Remove(timer);
			}
			else
			{
				// Update unread events.
				NumUnreadDeviceEvents += 1;

				_vmDB.AddEventRecord(DbRecord.EventType.FoundDevice, device);

				FoundDevice?.Invoke(this, device, isInput);
			}
		}
		private void On_DevicesVM_LostDevice(object sender, string device, bool isInput)
		{
            // Nothing is recorded yet. The loss becomes an event only if the timer elapses without
            // a Found for the same device and direction.
            DeviceTimer timer = new DeviceTimer();
            timer.Device = device;
            timer.IsInput = isInput;
            timer.Timer = new Timer(_lostDeviceDelay);
            // With AutoReset off, Elapsed is raised once, and the handler removes the entry.
            timer.Timer.AutoReset = false;
            timer.Timer.Elapsed += (s, e) => { lock (_deviceEventsLock) On_DeviceTimer_Elapsed(s, e); };

            _deviceTimers.Add(timer);

            timer.Timer.Start();
		}
		public void On_DeviceTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The timer entry is found through the sender. The entry is removed before anything
			// else so that a later Found for the same device counts as a new event. A device found
			// again while this callback waited for the lock has removed it already.
			DeviceTimer timer = _deviceTimers.FirstOrDefault(x => x.Timer.Equals(sender));
			if (timer == null)
				return;
			string device = timer.Device;
			bool isInput = timer.IsInput;
			_deviceTimers.Remove(timer);

			// A loss on a side that is no longer running is dropped after its entry is removed, so
			// stopping input or output adds no Lost records.
			if ((isInput && !_vmDevices.IsInputRunning) || (!isInput && !_vmDevices.IsOutputRunning))
                return;
			
			// Update unread events.
			NumUnreadDeviceEvents += 1;

			// Same order as the Found path: counter, then history record, then event.
			_vmDB.AddEventRecord(DbRecord.EventType.LostDevice, device);

			LostDevice?.Invoke(this, device, isInput);
		}

		// PlayVM events.
		private void On_PlayVM_RetrievedCard(object sender, DbCard card)
		{
			// Update unread events.
			NumUnreadCardEvents += 1;

			// VMPlay writes the card record before it raises RetrievedCard, so only the counter is
			// updated here.
			RetrievedCard?.Invoke(this, card);
		}

		// Database.
		public void ConnectToDatabase(string fileDatabase)
		{
			// ConnectToDatabase also switches to another database file. A new context is loaded,
			// DatabaseVM is replaced with its change notification, the settings entity is taken
			// from the new context, and devices are reloaded once VMManageDevices exists.
			_env.LoadDB(fileDatabase);
			DatabaseVM = new VMDatabase(_env.Database);
			// The settings setters save through _env.Database, so this cached entity has to come
			// from the current context.
			_settings = _env.Database.Settings;
			_vmDevices?.LoadDevices();
		}
		public void DisconnectFromDatabase()
		{
			// Disposes the context and clears every pooled SQLite connection so that none keeps
			// the file open. _settings and DatabaseVM still refer to the disposed context until
			// ConnectToDatabase runs again.
			_env.Database.Dispose();
			Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
		}
		public void UpdateDBVersion()
		{
			_env.Database.UpdateVersion();
		}

		// Settings.
		public void ApplyCurrentLanguage()
		{
			// An empty setting means no language is chosen yet. The thread's two-letter culture
			// code is used when it is supported, otherwise the first entry, so "fr" becomes "en";
			// assigning the property saves the choice.
			if (Settings_Language == string.Empty)
			{
				// Detect current culture
				string lang = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
				if (!_langCodes.Contains(lang))
					lang = _langCodes[0];
				Settings_Language = lang;
			}

			// Override the current culture settings for the application.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture   = System.Globalization.CultureInfo.GetCultureInfo(Settings_Language);
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(Settings_Language);
		}

		/// <summary>
		/// The names arrays drive the loops, so each matching message, image and link array must be
		/// at least as long, with entries at the same index belonging to one card. The static
		/// template models are rebuilt from scratch. With updateCurrent, existing cards whose name
		/// equals a template name get its message, and tutorial cards also get its link as media.
		/// </summary>
		public void SetBasicCardsValues(string basicCatName, string basicCatImage,
                                        string[] basicCardNames, string[] basicCardMessages, string[] basicCardImages,
                                        string tutCatName, string tutCatImage,
                                        string[] tutCardNames, string[] tutCardMessages, string[] tutCardImages, string[] tutCardLinks,
                                        bool updateCurrent)
		{
            WPCDatabase.BasicCategoryModel.Name = basicCatName;
            WPCDatabase.BasicCategoryModel.Image = basicCatImage;
            WPCDatabase.BasicCardModels.Clear();
            for (int i = 0; i < basicCardNames.Length; i += 1)
            {
                DbCard card = new DbCard(basicCardNames[i], null, basicCardMessages[i], basicCardImages[i], string.Empty, 1, -1, -1, true);
                WPCDatabase.BasicCardModels.Add(card);
            }

            WPCDatabase.TutorialCategoryModel.Name = tutCatName;
            WPCDatabase.TutorialCategoryModel.Image = tutCatImage;
            WPCDatabase.TutorialCardModels.Clear();
            for (int i = 0; i < tutCardNames.Length; i += 1)
            {
                DbCard card = new DbCard(tutCardNames[i], null, tutCardMessages[i], tutCardImages[i], tutCardLinks[i], 1, -1, -1, true);
                WPCDatabase.TutorialCardModels.Add(card);
            }

            // Apply also to current cards.
            if (updateCurrent)
            {
                for (int i = 0; i < basicCardNames.Length; i += 1)
                {
                    // Name matching is exact and case-sensitive, so a card whose name differs from
                    // the template keeps its old message.
                    foreach (VMCard vmCard in _vmDB.Cards.Where(x => x.Name.Equals(basicCardNames[i])))
                        vmCard.Message = basicCardMessages[i];
                }
                for (int i = 0; i < tutCardNames.Length; i += 1)
                {
                    foreach (VMCard vmCard in _vmDB.Cards.Where(x => x.Name.Equals(tutCardNames[i])))
                    {
                        vmCard.Message = tutCardMessages[i];
                        vmCard.Media = tutCardLinks[i];
                    }
                }
            }
        }

		public void ResetUnreadCardEvents()
		{
			// Setting through the property raises its notification, so bound views see zero.
			NumUnreadCardEvents = 0;
		}
		public void ResetUnreadDeviceEvents()
		{
			NumUnreadDeviceEvents = 0;
		}
	}
}

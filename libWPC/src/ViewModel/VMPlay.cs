/*
 * Turns incoming tags, text messages, touch choices and contact messages into retrieved cards.
 * Each path resolves a DbCard, records it in the history through DatabaseVM, raises RetrievedCard
 * and relays it to the output channels that are running. The class also holds the category
 * selection for touch play and the filtered history list. It reads WPCEnv.Instance at construction
 * and VMMain.Instance on use, so both must exist first.
 */
using Common;
using libInterfaces.ViewModel;
using libRFID.Business;
using libWPC.Data;
using libWPC.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMPlay : VMBase
	{
		/// <summary>
		/// The text after CardData is the card name, so "CARD\nApple" names the card "Apple"; a
		/// collection request only has to start with CollectionData.
		/// </summary>
		public const string CardData = "CARD\n";
		public const string CollectionData = "COLLECTION\n";

		private readonly WPCEnv _env;

		/// <summary>
		/// Rebuilt on every read from the own categories, with the current user's Uncategorized
		/// appended last, so an index stays valid only while that list is unchanged.
		/// </summary>
		public List<VMCategory> SelectableCategories
		{
			get
			{
				List<VMCategory> selectableCategories = VMMain.Instance.DatabaseVM.OwnCategories.ToList();
				selectableCategories.Add(VMMain.Instance.DatabaseVM.CurrentUser.Uncategorized);
				return selectableCategories;
			}
		}

		private int _selectedCategoryIndex = -1;
		public int SelectedCategoryIndex
		{
			get => _selectedCategoryIndex;
			set
			{
				_selectedCategoryIndex = value;
				RaisePropertyChanged(nameof(SelectedCategoryIndex));
				RaisePropertyChanged(nameof(SelectedCategory));
			}
		}
		/// <summary>
		/// A negative index gives null, and setting a category that is not in the list makes
		/// IndexOf return -1, which clears the selection.
		/// </summary>
		public VMCategory SelectedCategory
		{
			get
			{
				if (_selectedCategoryIndex >= 0)
				{
					return SelectableCategories[_selectedCategoryIndex];
				}
				else
				{
					return null;
				}
			}
			set => SelectedCategoryIndex = SelectableCategories.IndexOf(value);
		}

		public IEnumerable<VMCard> SelectableCards
		{
			get
			{
				// A deferred query that is evaluated again against SelectedCategory each time it
				// is enumerated.
				return VMMain.Instance.DatabaseVM.OwnCards.Where(x => VMMain.Instance.DatabaseVM.IsCategoryAssociatedWithCard(SelectedCategory, x));
			}
		}

		private List<VMRecord> _filteredHistory = new List<VMRecord>();
		public List<VMRecord> FilteredHistory => _filteredHistory;

		public delegate void RetrievedCardEventHandler(object sender, DbCard card);
		public event RetrievedCardEventHandler RetrievedCard;
		public delegate void ReceivedCollectionRequestEventHandler(object sender, string device);
		public event ReceivedCollectionRequestEventHandler ReceivedCollectionRequest;

		public delegate void SendNetMessageEventHandler(object sender, string message, string deviceToExclude);
		public event SendNetMessageEventHandler SendNetTag;
        public event SendNetMessageEventHandler SendNetCard;


		public VMPlay() : base()
		{
			_env = WPCEnv.Instance;
		}

		public void ReceiveNewTags(string device, string[] tags)
		{
			// Only the first tag is used; an empty array does nothing.
			if (!tags.Any()) return;

			DbCard card = _env.Database.GetBindedCard(tags[0], device);
			// A tag bound to no card is ignored entirely: no record, no event and no relay.
			if (card != null)
			{
				VMMain.Instance.DatabaseVM.AddCardRecord(device, card);

				RetrievedCard?.Invoke(this, card);

				if (_env.OutputManager.IsRunning)
				{
					// The raw tag is relayed rather than the card name, together with the source
					// device.
					_env.OutputManager.SendMessage(tags[0], device);
				}
				if (_env.OutputNetManager.IsRunning)
				{
					SendNetTag?.Invoke(this, tags[0], device);
				}
			}
		}
		/// <summary>
		/// Lookup order: an own card counts only if it is basic; otherwise the card comes from the
		/// current user's collection for the owner linked to the device; failing both, the user's
		/// UnknownCard is used. Unlike tags, every CARD message therefore produces a record and an
		/// event.
		/// </summary>
		public void ReceiveNewData(string device, string data)
		{
			if (!data.StartsWith(CardData)) return;

			DbCard card = null;
			string cardName = data.Substring(CardData.Length);

			// Look in cards with own owners.
			DbCard ownCard = _env.Database.GetOwnedCard(cardName);
			if (ownCard != null && ownCard.IsBasic)
				card = ownCard;

			// It wasn't found among the own cards or wasn't a basic card: retrieve the card...
			if (card == null)
			{
				// ...from the owner the device is associated to.
				string owner = _env.Database.GetOwnerFromDeviceAddress(device);
				DbCollection collection = _env.Database.GetCollection(_env.Database.CurrentUser, owner);
				card = (collection != null) ? _env.Database.GetCard(cardName, collection) : null;

				// Assign unknown card.
				if (card == null)
				{
					card = _env.Database.CurrentUser.UnknownCard;
				}
			}
			
			VMMain.Instance.DatabaseVM.AddCardRecord(device, card);
			RetrievedCard?.Invoke(this, card);

			if (_env.OutputManager.IsRunning)
			{
				// The same prefixed format is forwarded, so receivers parse it like incoming data.
				_env.OutputManager.SendData(CardData + card.Name, device);
			}
			if (_env.OutputNetManager.IsRunning)
			{
				SendNetCard?.Invoke(this, card.Name, device);
			}
		}
		public void ReceiveCollectionRequest(string device)
		{
			VMDevice associatedInput = VMMain.Instance.DevicesVM.GetAssociatedInputDevice(device);
			// The request is ignored unless the device has an associated input that is connected,
			// and a Bluetooth input reader is terminated before ReceivedCollectionRequest is
			// raised.
			if (associatedInput == null || !associatedInput.IsInputConnected) return;

			// If the associated device connected as input is a Bluetooth device, disconnect it.
			if (associatedInput.IsBluetooth)
				WPCEnv.Instance.InputManager.GetTagReader(associatedInput.Address).Terminate(false);

            ReceivedCollectionRequest?.Invoke(this, device);
		}



		public void ChooseCategory(int categoryIndex)
		{
			SelectedCategoryIndex = categoryIndex;
			// SelectableCards depends on the selected category, so its listeners are notified too.
			RaisePropertyChanged(nameof(SelectableCards));
		}
		public void ChooseCard(VMCard card)
		{
			string data = CardData + card.Name;
			// A touch choice reuses the data path with the touch device's name as the source, so
			// owner lookup runs against that name.
			ReceiveNewData(_env.Database.TouchDevice.Name, data);
		}

		public void ReceiveTagFromContact(string contact, string tag)
		{
            // The contact is passed where a device address goes, so owner lookup and relays treat
            // it as the source.
            ReceiveNewTags(contact, new string[] { tag });
        }
		public void ReceiveCardFromContact(string contact, string cardName)
		{
            string data = CardData + cardName;
			ReceiveNewData(contact, data);
        }



		public void Filter(VMRecord.EventFilterType eventType, DateTime from, DateTime to)
		{
			// The date range is half-open, with from included and to excluded. Results are newest
			// first and replace the list instance before listeners are notified.
			_filteredHistory = VMMain.Instance.DatabaseVM.CurrentUserHistory
				.Where(x => x.IsEventFiltered(eventType) && x.Date >= from && x.Date < to)
				.OrderByDescending(x => x.Date).ToList();
			RaisePropertyChanged(nameof(FilteredHistory));
		}
	}
}

/*
 * Wraps each entity of a WPCDatabase (users, collections, categories, cards, tags, history records
 * and bookmarks) in a view model held in an observable collection, all built once in the
 * constructor. Every add or delete calls the database first and only then mirrors the result in
 * the matching collection. While doing so it subscribes or unsubscribes the PropertyChanged
 * handler, which saves the whole database on each change and re-raises notifications. The filtered
 * properties are computed on every read from CurrentUser, which is itself looked up from the
 * database's current user. That is why each change ends by raising the names of the properties
 * that depend on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using libInterfaces.Data;
using libWPC.Data;
using Common;

namespace libWPC.ViewModel {
	/// <summary>
	/// Exposes read-only views of its private collections. Only its own methods add to or remove
	/// from them, so the view models and the database stay in step.
	/// </summary>
	public class VMDatabase : VMBase {
		/* Atributos */
		private readonly WPCDatabase _database;
		private readonly ObservableCollection<VMUser> _users = new ObservableCollection<VMUser>();
		private readonly ObservableCollection<VMCollection> _collections = new ObservableCollection<VMCollection>();
		private readonly ObservableCollection<VMCategory> _categories = new ObservableCollection<VMCategory>();
		private readonly ObservableCollection<VMCard> _cards = new ObservableCollection<VMCard>();
		private readonly ObservableCollection<VMTag> _tags = new ObservableCollection<VMTag>();
		/// <summary>
		/// Assigned in the constructor rather than at declaration. Its records never get a
		/// PropertyChanged handler, so editing a record neither saves nor refreshes anything.
		/// </summary>
		private readonly ObservableCollection<VMRecord> _history;
		private readonly ObservableCollection<VMBookmark> _bookmarks = new ObservableCollection<VMBookmark>();

		/* Propiedades */
		// Users:
		public IEnumerable<VMUser> Users {
			get {
				// AsEnumerable keeps callers from casting back to the collection and changing it
				// without going through this class.
				return _users.AsEnumerable();
			}
		}
		public VMUser CurrentUser {
			get {
				// Finds the view model whose wrapped user equals the database's current user. It
				// gives null when none matches, and SingleOrDefault throws if two match.
				return _users.SingleOrDefault(x => x.Data.Equals(_database.CurrentUser));
			}
			set {
				// The database is the single source of the current user. Only CurrentUser's
				// notification is raised here, even though the current-user lists below also
				// change with it.
				_database.CurrentUser = value.Data;
				RaisePropertyChanged(nameof(CurrentUser));
			}
		}
		// Collections:
		public IEnumerable<VMCollection> Collections {
			get {
				return _collections.AsEnumerable();
			}
		}
		public IEnumerable<VMCollection> CurrentUserCollections {
			get {
				// Filtered afresh on every enumeration, so it always reflects the current user at
				// read time.
				return _collections.Where(x => x.User.Equals(CurrentUser));
			}
		}
		public VMCollection OwnCollection {
			get {
				// The own collection is the one with an empty Owner. Any non-empty Owner marks a
				// collection received from someone else. A second empty-owner collection for the
				// same user would make SingleOrDefault throw.
				return CurrentUserCollections.SingleOrDefault(x => x.Owner.Equals(string.Empty));
			}
		}
		public IEnumerable<VMCollection> ReceivedCollections {
			get {
				return CurrentUserCollections.Where(x => !x.Owner.Equals(string.Empty));
			}
		}
		// Categories:
		public IEnumerable<VMCategory> Categories {
			get {
				return _categories.AsEnumerable();
			}
		}
		public IEnumerable<VMCategory> OwnCategories {
			get {
				// Items whose Collection is null are skipped, so they appear only in Categories.
				return _categories.Where(x => x.Collection != null && x.Collection.Equals(OwnCollection));
			}
		}
		// Cards:
		public IEnumerable<VMCard> Cards {
			get {
				return _cards.AsEnumerable();
			}
		}
		public IEnumerable<VMCard> OwnCards {
			get {
				// Items with a null Collection are skipped in the same way as in OwnCategories.
				return _cards.Where(x => x.Collection != null && x.Collection.Equals(OwnCollection));
			}
		}
		// Tags:
		public IEnumerable<VMTag> Tags {
			get {
				return _tags.AsEnumerable();
			}
		}
		public IEnumerable<VMTag> OwnTags {
			get {
				// Unlike categories and cards, a tag's Collection is not checked for null before
				// Equals is called.
				return _tags.Where(x => x.Collection.Equals(OwnCollection));
			}
		}
		// History:
		public IEnumerable<VMRecord> History {
			get {
				return _history.AsEnumerable();
			}
		}
		public IEnumerable<VMRecord> CurrentUserHistory {
			get {
				return _history.Where(x => x.User.Equals(CurrentUser));
			}
		}
		public DateTime CurrentUserHistoryStartDate {
			get {
				// With no records for the current user, the start date falls back to the present
				// moment.
				if(!CurrentUserHistory.Any()) return DateTime.Now;
				// Takes the first record in the order the history collection holds them, not the
				// earliest date found by comparison.
				return CurrentUserHistory.First().Date;
			}
		}
		// Bookmarks:
		public IEnumerable<VMBookmark> Bookmarks {
			get {
				return _bookmarks.AsEnumerable();
			}
		}
		public IEnumerable<VMBookmark> CurrentUserBookmarks {
			get {
				return _bookmarks.Where(x => x.User.Equals(CurrentUser));
			}
		}

		/* Construtores */
		public VMDatabase(WPCDatabase database) {
			_database = database;

			// Every loaded user, collection, category, card, tag and bookmark is subscribed, so
			// any later edit through its view model is saved at once.
			foreach(var user in _database.Users) {
				VMUser vmUser = new VMUser(user);
				vmUser.PropertyChanged += On_User_PropertyChanged;
				_users.Add(vmUser);
			}
			foreach(var collection in _database.Collections) {
				VMCollection vmCollection = new VMCollection(collection);
				vmCollection.PropertyChanged += On_Collection_PropertyChanged;
				_collections.Add(vmCollection);
			}
			foreach(var category in _database.Categories) {
				VMCategory vmCategory = new VMCategory(category);
				vmCategory.PropertyChanged += On_Category_PropertyChanged;
				_categories.Add(vmCategory);
			}
			foreach(var card in _database.Cards) {
				VMCard vmCard = new VMCard(card);
				vmCard.PropertyChanged += On_Card_PropertyChanged;
				_cards.Add(vmCard);
			}
			foreach(var tag in _database.Tags) {
				VMTag vmTag = new VMTag(tag);
				vmTag.PropertyChanged += On_Tag_PropertyChanged;
				_tags.Add(vmTag);
			}
			foreach(var bookmark in _database.Bookmarks) {
				VMBookmark vmBookmark = new VMBookmark(bookmark);
				vmBookmark.PropertyChanged += On_Bookmark_PropertyChanged;
				_bookmarks.Add(vmBookmark);
			}
			// History is built in one pass with Select and, unlike the other lists, gets no change
			// handlers.
			_history = new ObservableCollection<VMRecord>(_database.History.Select((x) => new VMRecord(x)));
		}

		/* Actualização Automática */
		// User:
		private void On_User_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Saves every pending change in the database, not just this user's, before telling the
			// view that Users changed.
			_database.SaveChanges();
			RaisePropertyChanged(nameof(Users));
		}
		// Collection:
		private void On_Collection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Refreshing also covers OwnCollection and ReceivedCollections, whose results can
			// depend on the changed Owner or User.
			_database.SaveChanges();
			RefreshCollections();
		}
		// Category:
		private void On_Category_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			_database.SaveChanges();
			RefreshCategories();
		}
		// Card:
		private void On_Card_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			_database.SaveChanges();
			RefreshCards();
		}
		// Tag:
		private void On_Tag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			_database.SaveChanges();
			RefreshTags();
		}
		// Bookmark:
		private void On_Bookmark_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			_database.SaveChanges();
			RefreshBookmarks();
		}

		/* Operações sobre Users */
		public VMUser AddUser(string name, DateTime dateOfBirth, string dsmv, string icd, string icf) {
			// A null result means the database refused to create the user, and the view is then
			// left untouched.
			var user = _database.AddUser(name, dateOfBirth, dsmv, icd, icf);
			if(user == null) return null;

			// Uncategorized Category:
			var uncategorized = new VMCategory(user.Uncategorized);
			uncategorized.PropertyChanged += On_Category_PropertyChanged;
			_categories.Add(uncategorized);

			// Unknown Card:
			var unknown = new VMCard(user.UnknownCard);
			unknown.PropertyChanged += On_Card_PropertyChanged;
			_cards.Add(unknown);

			var vmUser = new VMUser(user);
			vmUser.PropertyChanged += On_User_PropertyChanged;
			_users.Add(vmUser);
			RaisePropertyChanged(nameof(Users));

			// Own Collection:
			var ownCollection = new VMCollection(_database.GetOwnCollection(user));
			ownCollection.PropertyChanged += On_Collection_PropertyChanged;
			_collections.Add(ownCollection);
			RefreshCollections();

			AddCollectionItems(ownCollection);

			return vmUser;
		}

		/// <summary>
		/// Returns false without changing anything when this is the only user left. Otherwise it
		/// returns what the database deletion reports.
		/// </summary>
		public bool DelUser(VMUser vmUser) {
			// Uncategorized Category:
			var uncategorized = vmUser.Uncategorized;
			var unknown = vmUser.UnknownCard;

			/* Associações: */
			var associatedCollections = _collections.Where(x => x.User.Equals(vmUser)).ToList();
			var associatedRecords = _history.Where(x => x.User.Equals(vmUser)).ToList();
			var associatedBookmarks = _bookmarks.Where(x => x.User.Equals(vmUser)).ToList();

			// The last user is never deleted. The view is cleaned first, while the database
			// still holds the links the cleanup follows.
			if(_users.Count <= 1) return false;

			vmUser.PropertyChanged -= On_User_PropertyChanged;
			_users.Remove(vmUser);
			RaisePropertyChanged(nameof(Users));

			// Uncategorized Category:
			uncategorized.PropertyChanged -= On_Category_PropertyChanged;
			_categories.Remove(uncategorized);

			// Unknown Card:
			unknown.PropertyChanged -= On_Card_PropertyChanged;
			_cards.Remove(unknown);

			// Remover associações na view:
			associatedCollections.ForEach(x => DelCollection(x, false));
			associatedRecords.ForEach(x => _history.Remove(x));
			associatedBookmarks.ForEach(x => {
				x.PropertyChanged -= On_Bookmark_PropertyChanged;
				_bookmarks.Remove(x);
			});

			// The database chooses the next current user.
			var deleted = _database.DelUser(vmUser.Data);
			// Raised after the database deletion, because the database may now point to a
			// different current user.
			RaisePropertyChanged(nameof(CurrentUser));
			return deleted;
		}

		public bool DelUserAt(int userIndex) {
			// An index outside _users throws ArgumentOutOfRangeException.
			return DelUser(_users[userIndex]);
		}

		/* Operações sobre Collections */
		public VMCollection ImportSerializedCollection(string owner, string receivingPath, string xmlDatabase) {
			// The database imports into the current user's collections, so only the current user's
			// copy from this owner is replaced.
			var alreadyImportedCollection = CurrentUserCollections.FirstOrDefault(x => x.Owner.Equals(owner));

			// The database drops the old copy before importing, so even a failed import (null)
			// leaves none.
			var collection = _database.ImportSerializedCollection(owner, receivingPath, xmlDatabase);

			// Only the stale view copy is removed. The database call above already dealt with its
			// data, so false avoids a second database deletion.
			if(alreadyImportedCollection != null) 
				DelCollection(alreadyImportedCollection, false);
			if(collection == null) return null;

			var vmCollection = new VMCollection(collection);
			vmCollection.PropertyChanged += On_Collection_PropertyChanged;
			_collections.Add(vmCollection);
			RefreshCollections();

			// Wraps the imported collection's categories, cards and tags so they show up in the
			// Own and general lists.
			AddCollectionItems(vmCollection);

			return vmCollection;
		}

		public string SerializeOwnCollection() {
			// Passes straight to the database. The view state is not involved.
			return _database.SerializeOwnCollection();
		}

		/// <summary>
		/// Scans every database category, card and tag and wraps the ones belonging to this
		/// collection's underlying data. It does not check whether a view model for an item already
		/// exists.
		/// </summary>
		private void AddCollectionItems(VMCollection vmCollection) {
			foreach(var category in _database.Categories.Where( x => (x.Collection != null && x.Collection.Equals(vmCollection.Data))) ) {
				var vmCategory = new VMCategory(category);
				vmCategory.PropertyChanged += On_Category_PropertyChanged;
				_categories.Add(vmCategory);
			}

			foreach(var card in _database.Cards.Where( x => (x.Collection != null && x.Collection.Equals(vmCollection.Data))) ) {
				var vmCard = new VMCard(card);
				vmCard.PropertyChanged += On_Card_PropertyChanged;
				_cards.Add(vmCard);
			}

			foreach(var tag in _database.Tags.Where(x => x.Collection.Equals(vmCollection.Data))) {
				var vmTag = new VMTag(tag);
				vmTag.PropertyChanged += On_Tag_PropertyChanged;
				_tags.Add(vmTag);
			}
		}

		/// <summary>
		/// With removeFromDB false it always returns true and only clears the view. With true it
		/// returns false and keeps everything when the database refuses.
		/// </summary>
		public bool DelCollection(VMCollection vmCollection, bool removeFromDB = true) {
			/* Associações: */
			var associatedCategories = _categories.Where(x => x.Collection != null && x.Collection.Equals(vmCollection)).ToList();
			var associatedCards = _cards.Where(x => x.Collection != null && x.Collection.Equals(vmCollection)).ToList();
			var associatedTags = _tags.Where(x => x.Collection.Equals(vmCollection)).ToList();

			if(removeFromDB && !_database.DelCollection(vmCollection.Data)) return false;


			/* Remover associações na view: */
			foreach(var category in associatedCategories) {
				category.PropertyChanged -= On_Category_PropertyChanged;
				_categories.Remove(category);
			}
			foreach(var card in associatedCards) {
				card.PropertyChanged -= On_Card_PropertyChanged;
				_cards.Remove(card);
			}

			foreach(var tag in associatedTags) {
				tag.PropertyChanged -= On_Tag_PropertyChanged;
				_tags.Remove(tag);
			}

			// The collection itself goes last, after its dependants, and its handler is detached
			// so later changes to the removed object do not trigger saves.
			vmCollection.PropertyChanged -= On_Collection_PropertyChanged;
			_collections.Remove(vmCollection);
			RefreshCollections();
			
			return true;
		}

		public bool DelReceivedCollectionAt(int index) {
			// The index counts only the current user's received collections, in collection order.
			// For example, index 0 is the first collection with a non-empty Owner. Out of range
			// throws.
			return DelCollection(ReceivedCollections.ElementAt(index));
		}

		/// <summary>
		/// Does nothing when no collection of the current user has this owner.
		/// </summary>
		public void DelReceivedCollection(string owner) {
			var vmCollection = CurrentUserCollections.FirstOrDefault(x => x.Owner.Equals(owner));
			if(vmCollection != null) DelCollection(vmCollection);
		}

		/// <summary>
		/// Raises all four collection properties, since each is derived from _collections.
		/// </summary>
		public void RefreshCollections() {
			RaisePropertyChanged(nameof(Collections));
			RaisePropertyChanged(nameof(CurrentUserCollections));
			RaisePropertyChanged(nameof(OwnCollection));
			RaisePropertyChanged(nameof(ReceivedCollections));
		}

		/* Operações sobre Categories */
		public VMCategory AddCategory(string name, string image, bool isBasic) {
			// The database decides which collection the new category joins. Null means it was not
			// created.
			var category = _database.AddCategory(name, image, isBasic);
			if(category == null) return null;

			var vmCategory = new VMCategory(category);
			vmCategory.PropertyChanged += On_Category_PropertyChanged;
			_categories.Add(vmCategory);
			RefreshCategories();

			return vmCategory;
		}

		public VMCategory CopyCategory(VMCategory sourceCategory) {
			// For example, "Food" becomes "Food_copy". Only the name and image carry over, and the
			// copy is never basic.
			var name = sourceCategory.Name + "_copy";
			return AddCategory(name, sourceCategory.Image, false);
		}

		public bool DelCategory(VMCategory vmCategory) {
			// The view is touched only when the database confirms the removal.
			bool removed = _database.DelCategory(vmCategory.Data);
			if(removed) {
				vmCategory.PropertyChanged -= On_Category_PropertyChanged;
				_categories.Remove(vmCategory);
				RefreshCategories();
			}
			return removed;
		}

		public void RefreshCategories() {
			RaisePropertyChanged(nameof(Categories));
			RaisePropertyChanged(nameof(OwnCategories));
		}

		/* Operações sobre Cards */
		public VMCard AddCard(string name, string message, string image, string media, 
											int mediaRate, int mediaFrom, int mediaTo, bool isBasic) {

			var card = _database.AddCard(name, message, image, media, mediaRate, mediaFrom, mediaTo, isBasic);
			if(card == null) return null;

			var vmCard = new VMCard(card);
			vmCard.PropertyChanged += On_Card_PropertyChanged;
			_cards.Add(vmCard);
			RefreshCards();

			return vmCard;
		}

		/// <summary>
		/// Copies every card field except the name, which gets the "_copy" suffix, and the basic
		/// flag, which is always false.
		/// </summary>
		public VMCard CopyCard(VMCard sourceCard) {
			var name = sourceCard.Name + "_copy";
			return AddCard(name, 
						   sourceCard.Message, 
						   sourceCard.Image, 
						   sourceCard.Media, 
						   sourceCard.MediaRate, 
						   sourceCard.MediaFrom, 
						   sourceCard.MediaTo, 
						   false);
		}

		public bool DelCard(VMCard vmCard) {
			/* Remover Events Records */
			var associatedRecords = _history.Where(x => x.Card != null && x.Card.Equals(vmCard)).ToList();
			var associatedTags = _tags.Where(x => x.Card.Equals(vmCard)).ToList();
			bool removed = _database.DelCard(vmCard.Data);

			// Records and tags tied to the card disappear from the view only when the database
			// deleted the card.
			if(removed) {
				/* Remover associações na view: */
				foreach(var record in associatedRecords) 
					_history.Remove(record);
				foreach(var tag in associatedTags) {
					tag.PropertyChanged -= On_Tag_PropertyChanged;
					_tags.Remove(tag);
				}

				vmCard.PropertyChanged -= On_Card_PropertyChanged;
				_cards.Remove(vmCard);
				RefreshCards();
			}
			return removed;
		}

		public void RefreshCards() {
			RaisePropertyChanged(nameof(Cards));
			RaisePropertyChanged(nameof(OwnCards));
		}

		/* Operações sobre Category<->Card */
		public bool IsCategoryAssociatedWithCard(VMCategory category, VMCard card) {
			// Answered by the database directly. No view-model state is consulted.
			return _database.IsCategoryAssociatedWithCard(category.Data, card.Data);
		}

		public void AssociateCategoryWithCard(VMCategory category, VMCard card) {
			_database.AssociateCategoryWithCard(category.Data, card.Data);
			// Both sides refresh, because each view model shows its own list of the link.
			category.RefreshAssociatedCards();
			card.RefreshAssociatedCategories();
		}

		public void DissociateCategoryFromCard(VMCategory category, VMCard card) {
			// Both sides refresh after the link is removed, as in AssociateCategoryWithCard.
			_database.DissociateCategoryFromCard(category.Data, card.Data);
			category.RefreshAssociatedCards();
			card.RefreshAssociatedCategories();
		}

		/* Operações sobre Tags */
		public bool BindTagToCard(string tagCode, DbTag.SourceType sourceType, DbCard card, bool update) {
			// A tag that already has a view model in Tags is refreshed. Otherwise a new view model
			// is added.
			var tag = _database.BindTagToCard(tagCode, sourceType, card, update);
			// A null result means nothing was bound, and Tags is not refreshed.
			if(tag != null) {
				// Matches by wrapped data, so a rebinding of an already shown tag does not create
				// a duplicate view model.
				var existing = Tags.SingleOrDefault(x => x.Data.Equals(tag));
				if(existing != null) {
					existing.Refresh();
				}
				else {
					var vmTag = new VMTag(tag);
					vmTag.PropertyChanged += On_Tag_PropertyChanged;
					_tags.Add(vmTag);
				}
				RefreshTags();
			}
			return tag != null;
		}

		public bool UnbindTag(VMTag vmTag) {
			// The database looks the tag up by its code rather than by its data object.
			bool unbinded = _database.UnbindTag(vmTag.Code);
			if(unbinded) {
				vmTag.PropertyChanged -= On_Tag_PropertyChanged;
				_tags.Remove(vmTag);
				RefreshTags();
			}
			return unbinded;
		}

		public void RefreshTags() {
			RaisePropertyChanged(nameof(Tags));
			RaisePropertyChanged(nameof(OwnTags));
		}

		/* Operações sobre Records */
		public bool AddCardRecord(string deviceAddress, DbCard card) {
			// An address with no known device yields false, and no record is written.
			var device = _database.GetDevice(deviceAddress);
			return (device != null) && AddRecord(DbRecord.EventType.GetCard, device, card);
		}

		public bool AddEventRecord(DbRecord.EventType evento, string deviceAddress) {
			var device = _database.GetDevice(deviceAddress);
			// Event records carry no card, which is why history filters check Card for null.
			return (device != null) && AddRecord(evento, device, null);
		}

		private bool AddRecord(DbRecord.EventType evento, DbDevice device, DbCard card) {
			// The new record is wrapped without a change handler, like the records loaded at
			// construction.
			var record = _database.AddRecord(evento, device, card);
			if(record != null) {
				_history.Add(new VMRecord(record));
				RefreshHistory();
			}
			return record != null;
		}

		public void RefreshHistory() {
			RaisePropertyChanged(nameof(History));
			RaisePropertyChanged(nameof(CurrentUserHistory));
			RaisePropertyChanged(nameof(CurrentUserHistoryStartDate));
		}

		/* Operações sobre Bookmarks */
		public bool AddBookmark(DateTime date, string description) {
			// The bookmark always belongs to the user who is current at the moment of the call.
			var bookmark = _database.AddBookmark(date, description, CurrentUser.Data);
			if(bookmark != null) {
				var vmBookmark = new VMBookmark(bookmark);
				vmBookmark.PropertyChanged += On_Bookmark_PropertyChanged;
				_bookmarks.Add(vmBookmark);
				RefreshBookmarks();
			}
			return bookmark != null;
		}

		public bool DelBookmark(VMBookmark vmBookmark) {
			// The bookmark leaves the view only after the database reports success.
			bool removed = _database.DelBookmark(vmBookmark.Data);
			if(removed) {
				vmBookmark.PropertyChanged -= On_Bookmark_PropertyChanged;
				_bookmarks.Remove(vmBookmark);
				RefreshBookmarks();
			}
			return removed;
		}

		public void RefreshBookmarks() {
			// Both names are raised because CurrentUserBookmarks is filtered from the same list.
			RaisePropertyChanged(nameof(Bookmarks));
			RaisePropertyChanged(nameof(CurrentUserBookmarks));
		}
	}
}

/*
 * An Entity Framework Core context that keeps, per user, collections of cards, categories, the
 * links between them, tags bound to cards, history records and bookmarks. The constructor migrates
 * the schema, loads every table into the change tracker and upgrades old device data. Most queries
 * are scoped through CurrentUser: the collection whose Owner is empty is the user's own, and the
 * others were received from a sender. SerializeOwnCollection writes the own collection as four XML
 * string lists joined by "---", and ImportSerializedCollection splits and parses that same layout
 * back inside one transaction. The link methods keep a card in Uncategorized only while it has no
 * other category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.EntityFrameworkCore;

using libInterfaces.Data;

namespace libWPC.Data
{
    public partial class WPCDatabase : DorvatorDatabase
    {
        /// <summary>
        /// The stored version is compared with this value by DataNeedsUpdate. For example, a stored
        /// 3 reports true until UpdateVersion writes 5.
        /// </summary>
        private const int _currentDataVersion = 5;

        /// <summary>
        /// Each set is loaded in the constructor, so every row starts out tracked and local lookups
        /// see it.
        /// </summary>
        private DbSet<DbCard> _cards;
        private DbSet<DbCategory> _categories;
        private DbSet<DbCategoryCard> _categoriesCards;
        private DbSet<DbCollection> _collections;
        private DbSet<DbRecord> _history;
        private DbSet<DbBookmark> _bookmarks;
        private DbSet<DbSettings> _settings;
        private DbSet<DbTag> _tags;
        private DbSet<DbUser> _users;

        /// <summary>
        /// These models are static, so all instances share them. AddUser copies whatever they hold
        /// when it runs, so they need their content before a user is added.
        /// </summary>
        private static DbCategory _basicCategoryModel = new DbCategory();
        private static DbCategory _tutorialCategoryModel = new DbCategory();
        private static List<DbCard> _basicCardModels = new List<DbCard>();
        private static List<DbCard> _tutorialCardModels = new List<DbCard>();

        /// <summary>
        /// Null until assigned. CurrentUserCollections, AddCard, the link methods, GetBindedCard
        /// and AddRecord all read it, and several of them dereference it.
        /// </summary>
        private DbUser _currentUser;

        #region Constructors

        /// <summary>
        /// Migrate runs first so that the tables exist before any set is loaded. Update runs last
        /// because it reads Settings, which needs the settings row to be loaded.
        /// </summary>
        public WPCDatabase(DbContextOptions options) : base(options)
        {
            Database.Migrate();

            InitDevicesTable();

            _cards = Set<DbCard>();
            _cards.Load();

            _categories = Set<DbCategory>();
            _categories.Load();

            _categoriesCards = Set<DbCategoryCard>();
            _categoriesCards.Load();

            _collections = Set<DbCollection>();
            _collections.Load();

            _history = Set<DbRecord>();
            _history.Load();

            _bookmarks = Set<DbBookmark>();
            _bookmarks.Load();

            _settings = Set<DbSettings>();
            _settings.Load();

            _tags = Set<DbTag>();
            _tags.Load();

            _users = Set<DbUser>();
            _users.Load();

            Update();
        }

        #endregion

        #region Eventos

        /// <summary>
        /// The nine entity types are registered on top of whatever model the base context builds.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<DbCard>();
            modelBuilder.Entity<DbCategory>();
            modelBuilder.Entity<DbCategoryCard>();
            modelBuilder.Entity<DbCollection>();
            modelBuilder.Entity<DbRecord>();
            modelBuilder.Entity<DbBookmark>();
            modelBuilder.Entity<DbSettings>();
            modelBuilder.Entity<DbTag>();
            modelBuilder.Entity<DbUser>();
        }

        /// <summary>
        /// Stores with version 3 or lower get every device except id 1 marked as Bluetooth. Id 1 is left
        /// with the type it already has.
        /// </summary>
        private void Update()
        {
            // Settings is the row with id 0. If that row is absent, this line dereferences null.
            // Update itself never raises the stored version; only UpdateVersion does.
            var dataVersion = Settings.DBVersion;

            if (dataVersion <= 3)
            {
                // For example, with stored version 3 and devices 1, 2 and 5, only devices 2 and 5
                // become Bluetooth.
                foreach (var device in AllDevices.Where(x => x.id > 1))
                    device.Type = DbDevice.DeviceType.Bluetooth;
            }

            SaveChanges();
        }

        /// <summary>
        /// Marks the data as current, which turns DataNeedsUpdate false from then on.
        /// </summary>
        public void UpdateVersion()
        {
            Settings.DBVersion = _currentDataVersion;
            SaveChanges();
        }

        #endregion

        #region Get

        public static DbCategory BasicCategoryModel { get { return _basicCategoryModel; } }
        public static DbCategory TutorialCategoryModel { get { return _tutorialCategoryModel; } }
        public static List<DbCard> BasicCardModels { get { return _basicCardModels; } }
        public static List<DbCard> TutorialCardModels { get { return _tutorialCardModels; } }

        public override int DataVersion
        {
            get { return Settings.DBVersion; }
        }
        public IEnumerable<DbCollection> Collections
        {
            get { return _collections.AsEnumerable(); }
        }
        public IQueryable<DbCollection> CurrentUserCollections
        {
            // Collections are compared with CurrentUser through Equals, so with no current user
            // set nothing matches.
            get { return _collections.Where(x => x.User.Equals(this.CurrentUser)); }
        }
        public DbCollection OwnCollection
        {
            // The own collection is the one with an empty Owner. SingleOrDefault returns null if
            // there is none and throws if the current user has more than one.
            get { return CurrentUserCollections.SingleOrDefault(x => x.Owner.Equals(string.Empty)); }
        }
        /// <summary>
        /// Received collections carry the sender's name as Owner, as set by ImportCollection.
        /// </summary>
        public IQueryable<DbCollection> ReceivedCollections
        {
            get { return CurrentUserCollections.Where(x => !x.Owner.Equals(string.Empty)); }
        }
        public IEnumerable<DbCategory> Categories
        {
            get { return _categories.AsEnumerable(); }
        }
        public IQueryable<DbCategory> OwnCategories
        {
            // Own categories exclude rows with no collection, such as each user's Uncategorized
            // category created by AddUser.
            get { return _categories.Where(x => x.Collection != null && x.Collection.Equals(OwnCollection)); }
        }
        public IEnumerable<DbCard> Cards
        {
            get { return _cards.AsEnumerable(); }
        }
        public IQueryable<DbCard> OwnCards
        {
            // This likewise leaves out each user's unknown card, which AddUser creates with no
            // collection.
            get { return _cards.Where(x => x.Collection != null && x.Collection.Equals(OwnCollection)); }
        }
        public IEnumerable<DbCategoryCard> CategoriesCards
        {
            get { return _categoriesCards.AsEnumerable();  }
        }
        public IEnumerable<DbTag> Tags
        {
            get { return _tags.AsEnumerable(); }
        }
        public IQueryable<DbTag> OwnTags
        {
            get { return _tags.Where(x => x.Collection.Equals(OwnCollection)); }
        }
        public IEnumerable<DbRecord> History
        {
            get { return _history.AsEnumerable(); }
        }
        public IEnumerable<DbBookmark> Bookmarks
        {
            get { return _bookmarks.AsEnumerable(); }
        }
        public DbSettings Settings
        {
            // Settings is a single row keyed by id 0 and is looked up anew on each access.
            get { return _settings.SingleOrDefault(x => x.id == 0); }
        }

        public IEnumerable<DbUser> Users
        {
            get { return _users.AsEnumerable(); }
        }

        public DbUser CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        public bool DataNeedsUpdate
        {
            get { return DataVersion < _currentDataVersion; }
        }
        
        #endregion

        #region Collections

        /// <summary>
        /// An internal device maps to an empty owner, which is the own collection's key. An unknown
        /// external address yields null.
        /// </summary>
        public string GetOwnerFromDeviceAddress(string deviceAddress)
        {
            return IsDeviceInternal(deviceAddress) ? string.Empty : GetDevice(deviceAddress)?.Name;
        }

        public DbCollection GetCollection(DbUser user, string owner)
        {
            // The owner comparison is exact, so an empty string selects the own collection and a
            // sender name selects that sender's received collection.
            return _collections.FirstOrDefault(x => x.User.Equals(user) && x.Owner.Equals(owner));
        }

        public DbCollection GetOwnCollection(DbUser user)
        {
            return GetCollection(user, string.Empty);
        }

        /// <summary>
        /// The collection is saved before its categories and cards, and those are saved before the
        /// links and tags. This order matters because GetCategory and GetCard query the store,
        /// which does not see rows that are only added. Any exception rolls the transaction back
        /// and returns null.
        /// </summary>
        public DbCollection ImportCollection(string owner, string receivedFilesPath,
            IEnumerable<string> categories, IEnumerable<string> cards, IEnumerable<string> categoriesCards, IEnumerable<string> tags)
        {
            // The entities tracked before the import; after a failure any other entry is the import's
            var tracked = new HashSet<object>(ChangeTracker.Entries().Select(x => x.Entity), ReferenceEqualityComparer.Instance);
            using (var transaction = this.Database.BeginTransaction())
            {
                try
                {
                    // The new collection belongs to CurrentUser and is keyed by the owner string,
                    // so a second import from the same owner would add a second collection.
                    // ImportSerializedCollection deletes the old one first.
                    var dbCollection = new DbCollection(CurrentUser, owner);
                    _collections.Add(dbCollection);
                    SaveChanges();

                    foreach (var data in categories)
                    {
                        // Each category string holds a name line and an optional image line. A
                        // missing image line reads as null and is treated as no image.
                        StringReader sr = new StringReader(data);
                        var name = sr.ReadLine();
                        var image = sr.ReadLine();
                        if (image == null)
                            image = string.Empty;
                        sr.Close();

                        if (image != string.Empty)
                            image = Path.Combine("file://" + receivedFilesPath, new FileInfo(image).Name);

                        var dbCategory = new DbCategory(name, dbCollection, image, false);
                        _categories.Add(dbCategory);
                    }

                    SaveChanges();

                    foreach (var data in cards)
                    {
                        StringReader sr = new StringReader(data);
                        var name = sr.ReadLine();
                        var message = sr.ReadLine();
                        var image = sr.ReadLine();
                        if (image == null)
                            image = string.Empty;
                        var media = sr.ReadLine();
                        if (media == null)
                            media = string.Empty;
                        // The last three lines must be integers. A missing line gives null and a
                        // non-number throws, and either case aborts the whole import through the
                        // catch.
                        int mediaRate = int.Parse(sr.ReadLine());
                        int mediaFrom = int.Parse(sr.ReadLine());
                        int mediaTo = int.Parse(sr.ReadLine());
                        sr.Close();

                        if (image != string.Empty)
                            image = Path.Combine("file://" + receivedFilesPath, new FileInfo(image).Name);
                        if (media != string.Empty)
                            media = Path.Combine("file://" + receivedFilesPath, new FileInfo(media).Name);

                        var dbCard = new DbCard(name, dbCollection, message, image, media, mediaRate, mediaFrom, mediaTo, false);
                        _cards.Add(dbCard);
                    }

                    SaveChanges();

                    foreach (var data in categoriesCards)
                    {
                        StringReader sr = new StringReader(data);
                        var categoryName = sr.ReadLine();
                        var cardName = sr.ReadLine();
                        sr.Close();

                        // A basic card is never exported, so it is the receiver's own one, as for tags.
                        var category = GetCategory(categoryName, dbCollection);
                        // GetOwnedCard looks in the receiver's own collection. A basic card found
                        // there is used in place of an imported card.
                        var internalCard = GetOwnedCard(cardName);
                        // If the name matches neither a basic own card nor an imported card, card
                        // is null and the link is built with a null card.
                        var card = (internalCard != null && internalCard.IsBasic) ? internalCard : GetCard(cardName, dbCollection);

                        var dbCategoryCard = new DbCategoryCard(category, card);
                        _categoriesCards.Add(dbCategoryCard);
                    }

                    SaveChanges();

                    foreach (var data in tags)
                    {
                        StringReader sr = new StringReader(data);
                        var code = sr.ReadLine();
                        var sourceTypeString = sr.ReadLine();
                        var cardName = sr.ReadLine();
                        sr.Close();

                        // The source text must name a DbTag.SourceType member, as written by
                        // Source.ToString() on export. Any other text throws and rolls the import
                        // back.
                        var tagSourceType = (DbTag.SourceType)Enum.Parse(typeof(DbTag.SourceType), sourceTypeString);

                        var internalCard = GetOwnedCard(cardName);
                        var card = (internalCard != null && internalCard.IsBasic) ? internalCard : GetCard(cardName, dbCollection);

                        var dbTag = new DbTag(code, dbCollection, tagSourceType, card);
                        _tags.Add(dbTag);
                    }

                    // Only after this last save is the transaction committed, so a failure in any
                    // phase leaves the store without any part of the collection.
                    SaveChanges();
                    transaction.Commit();
                    return dbCollection;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    // The rows of the import, saved or not, are gone from the store, so the
                    // context forgets them too
                    foreach (var entry in ChangeTracker.Entries().Where(x => !tracked.Contains(x.Entity)).ToList())
                        entry.State = EntityState.Detached;
                    // Callers receive null instead of the exception on any failed import.
                    return null;
                }
            }
        }

        public DbCollection ImportSerializedCollection(string senderName, string receivingPath, string xmlDatabase)
        {
            // Any earlier collection from the same sender for the current user is deleted first.
            // This happens outside ImportCollection's transaction.
            var collection = GetCollection(CurrentUser, senderName);
            if (collection != null)
                DelCollection(collection);

            var serializer = new XmlSerializer(typeof(List<string>));
            // The text must split into at least four parts: categories, cards, links and tags, in
            // the order SerializeOwnCollection writes them. A "---" inside any field would shift
            // the parts.
            var splitted = xmlDatabase.Split(new[] { "---" }, StringSplitOptions.None);

            StringReader sr1 = new StringReader(splitted[0]);
            var categories = (List<string>)serializer.Deserialize(sr1);
            sr1.Close();

            StringReader sr2 = new StringReader(splitted[1]);
            var cards = (List<string>)serializer.Deserialize(sr2);
            sr2.Close();

            StringReader sr3 = new StringReader(splitted[2]);
            var categoriesCards = (List<string>)serializer.Deserialize(sr3);
            sr3.Close();
            
            StringReader sr4 = new StringReader(splitted[3]);
            var tags = (List<string>)serializer.Deserialize(sr4);
            sr4.Close();

            return ImportCollection(senderName, receivingPath, categories, cards, categoriesCards, tags);
        }

        /// <summary>
        /// Removes the collection with its categories, cards, tags, the links touching them and the
        /// history of its cards. False for null or a collection this context no longer tracks.
        /// </summary>
        public bool DelCollection(DbCollection collection)
        {
            // A detached entry means the context no longer tracks the collection, for example
            // after a failed import detached it.
            if (collection == null || Entry(collection).State == EntityState.Detached)
                return false;

            // AsEnumerable moves the Equals filters into memory over rows that are already loaded.
            var categories = this._categories.AsEnumerable().Where(x => x.Collection != null && x.Collection.Equals(collection)).ToList();
            var cards = this._cards.AsEnumerable().Where(x => x.Collection != null && x.Collection.Equals(collection)).ToList();

            // The deletion order is history, then links, tags, cards, categories and the
            // collection. Links are removed if either end belongs to the collection, which also
            // covers links from imported categories to the receiver's basic cards.
            this._history.RemoveRange(this._history.AsEnumerable().Where(x => x.Card != null && cards.Contains(x.Card)).ToList());
            this._categoriesCards.RemoveRange(this._categoriesCards.AsEnumerable().Where(x => categories.Contains(x.Category) || cards.Contains(x.Card)).ToList());
            this._tags.RemoveRange(this._tags.AsEnumerable().Where(x => collection.Equals(x.Collection)).ToList());
            this._cards.RemoveRange(cards);
            this._categories.RemoveRange(categories);
            this._collections.Remove(collection);

            // A single save applies all these removals together.
            SaveChanges();
            return true;
        }

        /// <summary>
        /// Basic categories and cards are left out of the export. The receiver has its own basic
        /// cards, and imported links and tags resolve basic cards by name against those.
        /// </summary>
        public string SerializeOwnCollection()
        {
            var categories = this.OwnCategories.Where(x => !x.IsBasic).AsEnumerable();
            var cards = this.OwnCards.Where(x => !x.IsBasic).AsEnumerable();

            var sb = new StringWriter();

            var serializer = new XmlSerializer(typeof(List<string>));
            // Each category becomes "name\nimage". For example, category "Animals" with image
            // "a.png" gives "Animals\na.png", and an empty image leaves a blank second line that
            // the importer reads as no image.
            serializer.Serialize(sb, categories.Select(x => string.Format("{0}\n{1}", x.Name, x.Image)
                ).ToList());
            sb.Write("---");
            // The seven fields are written in the order ImportCollection reads them, and the three
            // numeric fields are printed as integers.
            serializer.Serialize(sb, cards.Select(x => string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}",
                x.Name, x.Message, x.Image, x.Media, x.MediaRate, x.MediaFrom, x.MediaTo)
                ).ToList());
            sb.Write("---");

            serializer = new XmlSerializer(typeof(List<string>));
            var categoriesCards = new List<string>();
            foreach (var category in categories)
            {
                // Cards is searched over every card, so links from an exported category to own
                // basic cards are written too. The importer resolves these by name.
                foreach (var card in Cards.Where(x => IsCategoryAssociatedWithCard(category, x)))
                    categoriesCards.Add(string.Format("{0}\n{1}", category.Name, card.Name));
            }
            serializer.Serialize(sb, categoriesCards);
            sb.Write("---");

            serializer = new XmlSerializer(typeof(List<string>));
            // All own tags are exported, including tags bound to basic cards, with the card's name
            // standing in for the card.
            serializer.Serialize(sb, this.OwnTags.Select(x => string.Format("{0}\n{1}\n{2}", x.Code, x.Source.ToString(), x.Card.Name)).ToList());
            sb.Close();

            // The result is four XML documents separated by "---".
            return sb.ToString();
        }

        #endregion

        #region Categories

        /// <summary>
        /// Name matching uses exact string equality within the current user's own collection.
        /// </summary>
        public DbCategory GetOwnedCategory(string categoryName)
        {
            return OwnCategories.FirstOrDefault(x => x.Name.Equals(categoryName));
        }

        public bool IsCategoryOwned(string categoryName)
        {
            return GetOwnedCategory(categoryName) != null;
        }

        public DbCategory GetCategory(string categoryName, DbCollection collection)
        {
            return _categories.FirstOrDefault(x => x.Name.Equals(categoryName) && x.Collection != null && x.Collection.Equals(collection));
        }

        public DbCategory AddCategory(string name, string image, bool isBasic)
        {
            // Names are unique per own collection. An empty or already used name returns null
            // without saving.
            if (name.Equals(string.Empty) || IsCategoryOwned(name))
                return null;

            // New categories always go into the current user's own collection.
            var category = new DbCategory(name, OwnCollection, image, isBasic);
            this._categories.Add(category);
            SaveChanges();

            return category;
        }

        public bool DelCategory(DbCategory category)
        {
            // The category's links are gathered before removal so their cards can be checked
            // afterwards.
            var categoriesCards = this._categoriesCards.Where(x => x.Category.Equals(category)).ToList();
            // Cards without a collection are skipped, such as the user's unknown card. This means
            // removing Uncategorized in DelUser does not re-link that card to the category being
            // deleted.
            var cards = categoriesCards.Select(x => x.Card).Where(x => x.Collection != null).ToList();
            this._categoriesCards.RemoveRange(categoriesCards);

            // The links and the category are removed first, then saved once.
            var res = this._categories.Remove(category);
            if (res != null)
            {
                SaveChanges();

                // A card left with no category goes back into Uncategorized, as in
                // DissociateCategoryFromCard.
                foreach (var card in cards)
                    if (!this._categoriesCards.Any(x => x.Card.Equals(card)))
                        AssociateCategoryWithCard(this.CurrentUser.Uncategorized, card);
            }

            return res != null;
        }

        #endregion

        #region Cards

        public DbCard GetOwnedCard(string cardName)
        {
            return OwnCards.FirstOrDefault(x => x.Name.Equals(cardName));
        }

        public bool IsCardOwned(string cardName)
        {
            return GetOwnedCard(cardName) != null;
        }

        public DbCard GetCard(string cardName, DbCollection collection)
        {
            return _cards.FirstOrDefault(x => x.Name.Equals(cardName) && x.Collection != null && x.Collection.Equals(collection));
        }

        public DbCard AddCard(string name, string message, string image, string media, int mediaRate, int mediaFrom, int mediaTo, bool isBasic)
        {
            // An empty name or a name already owned returns null with nothing saved.
            if (name.Equals(string.Empty) || IsCardOwned(name))
                return null;

            var card = new DbCard(name, OwnCollection, message, image, media, mediaRate, mediaFrom, mediaTo, isBasic);

            this._cards.Add(card);
            // Each new card starts linked to the current user's Uncategorized category and is
            // saved in the same call.
            var uncategorizedCategoryCard = new DbCategoryCard(this.CurrentUser.Uncategorized, card);
            this._categoriesCards.Add(uncategorizedCategoryCard);

            SaveChanges();

            return card;
        }

        /// <summary>
        /// The card's history, links and tags are removed before the card, and one save applies
        /// them all.
        /// </summary>
        public bool DelCard(DbCard card)
        {
            var records = this._history.Where(x => x.Card != null && x.Card.Equals(card)).ToList();
            this._history.RemoveRange(records);

            var categoriesCards = this._categoriesCards.Where(x => x.Card.Equals(card)).ToList();
            this._categoriesCards.RemoveRange(categoriesCards);

            // This tag filter dereferences Card, so tags are expected to have a card.
            this._tags.RemoveRange(this._tags.Where(x => x.Card.Equals(card)));

            var res = this._cards.Remove(card);
            if (res != null)
                SaveChanges();

            return res != null;
        }

        #endregion

        #region Mix

        /// <summary>
        /// Returns the first link matching both ends, or null.
        /// </summary>
        public DbCategoryCard GetCategoryCardAssociation(DbCategory category, DbCard card)
        {
            return this._categoriesCards.FirstOrDefault(x => x.Category.Equals(category) && x.Card.Equals(card));
        }

        public bool IsCategoryAssociatedWithCard(DbCategory category, DbCard card)
        {
            return GetCategoryCardAssociation(category, card) != null;
        }

        /// <summary>
        /// Adding an existing link does nothing. Linking to a real category drops the card's
        /// Uncategorized link. For example, a card in Uncategorized linked to "Food" ends up in
        /// "Food" only.
        /// </summary>
        public void AssociateCategoryWithCard(DbCategory category, DbCard card)
        {
            if (IsCategoryAssociatedWithCard(category, card))
                return;

            var categoryCard = new DbCategoryCard(category, card);
            this._categoriesCards.Add(categoryCard);
            SaveChanges();

            // The Uncategorized check on the category stops this from recursing: re-linking to
            // Uncategorized never dissociates it again.
            if (!category.Equals(this.CurrentUser.Uncategorized) && IsCategoryAssociatedWithCard(this.CurrentUser.Uncategorized, card))
                DissociateCategoryFromCard(this.CurrentUser.Uncategorized, card);
        }

        /// <summary>
        /// Removing a card's last link puts it back into Uncategorized, so every card always has at
        /// least one category. The Associate call made here does not call Dissociate back, because
        /// its category is Uncategorized.
        /// </summary>
        public void DissociateCategoryFromCard(DbCategory category, DbCard card)
        {
            var categoryCard = GetCategoryCardAssociation(category, card);
            if (categoryCard == null)
                return;

            this._categoriesCards.Remove(categoryCard);
            SaveChanges();

            // This checks links in every category, not just the current user's.
            if (!this._categoriesCards.Any(x => x.Card.Equals(card)))
                AssociateCategoryWithCard(this.CurrentUser.Uncategorized, card);

            SaveChanges();
        }

        #endregion

        #region Tags

        /// <summary>
        /// Returns the first own tag with the code, whatever its source. Two own tags may share a
        /// code when their sources differ.
        /// </summary>
        public DbTag GetOwnedTag(string tagCode)
        {
            return OwnTags.FirstOrDefault(x => x.Code.Equals(tagCode));
        }

        public bool IsTagOwned(string tagCode)
        {
            return GetOwnedTag(tagCode) != null;
        }

        /// <summary>
        /// Unlike GetCategory and GetCard, this query has no null check on Collection.
        /// </summary>
        public DbTag GetTag(string tagCode, DbCollection collection)
        {
            return _tags.FirstOrDefault(x => x.Code.Equals(tagCode) && x.Collection.Equals(collection));
        }

        /// <summary>
        /// An own tag is matched on code and source together, so binding the same code with another
        /// source creates a second tag. An existing match is re-pointed only when update is true;
        /// otherwise null is returned and nothing is saved.
        /// </summary>
        public DbTag BindTagToCard(string tagCode, DbTag.SourceType tagSource, DbCard card, bool update = false)
        {
            var tag = OwnTags.FirstOrDefault(x => x.Code.Equals(tagCode) && x.Source == tagSource);
            if (tag == null)
            {
                tag = new DbTag(tagCode, OwnCollection, tagSource, card);
                _tags.Add(tag);
            }
            else
            {
                if (update)
                    tag.Card = card;
                else
                    return null;
            }

            SaveChanges();
            return tag;
        }

        public DbCard GetBindedCard(string tagCode, string deviceAddress)
        {
            // The device address decides whether internal or external tags apply. Tags with source
            // All match either one.
            var source = IsDeviceInternal(deviceAddress) ? DbTag.SourceType.Internal : DbTag.SourceType.External;

            // Obtenemos la información del tag del dispositivo.
            var tag = _tags.FirstOrDefault(x => x.Code.Equals(tagCode) && x.Collection.User.Equals(CurrentUser) && (x.Source == DbTag.SourceType.All || x.Source == source));

            // Tags from any of the current user's collections count, own or received. When no tag
            // matches, the user's unknown card is returned instead of null.
            if (tag == null)
                return CurrentUser.UnknownCard;

            return tag.Card;
        }

        /// <summary>
        /// Removes only the first own tag with the code. Another own tag with the same code but a
        /// different source stays.
        /// </summary>
        public bool UnbindTag(string tagCode)
        {
            var tag = GetOwnedTag(tagCode);

            if (tag != null)
            {
                _tags.Remove(tag);
                SaveChanges();
            }

            return tag != null;
        }
        #endregion

        #region Records

        public DbRecord AddRecord(DbRecord.EventType evento, DbDevice device, DbCard card)
        {
            // The time stamp is the local time at the call, and the record is attributed to
            // CurrentUser.
            var record = new DbRecord(DateTime.Now, evento, device, card, CurrentUser);

            _history.Add(record);
            SaveChanges();

            return record;
        }

        #endregion

        #region Bookmarks

        /// <summary>
        /// Unlike AddRecord, the owning user is passed in rather than taken from CurrentUser.
        /// </summary>
        public DbBookmark AddBookmark(DateTime date, string description, DbUser user)
        {
            // An empty description is refused with null and nothing is saved.
            if (description.Equals(string.Empty))
                return null;

            var record = new DbBookmark(date, description, user);

            _bookmarks.Add(record);
            SaveChanges();

            return record;
        }

        public bool DelBookmark(DbBookmark bookmark)
        {
            var res = _bookmarks.Remove(bookmark);
            if (res != null)
                SaveChanges();

            return res != null;
        }

        #endregion

        #region Users

        public DbUser GetUser(string name)
        {
            // Users are enumerated from the store and compared in memory with ordinal,
            // case-sensitive equality.
            return Users.FirstOrDefault(x => x.Name.Equals(name));
        }

        public DbUser AddUser(string name, DateTime dateOfBirth, string dsmv, string icd, string icf)
        {
            // User names must be unique and non-empty; otherwise null is returned.
            if (name.Equals(string.Empty) || GetUser(name) != null)
                return null;

            // Uncategorized and the unknown card belong to no collection, so the Own* queries and
            // exports never include them.
            var uncategorized = new DbCategory(libWPCStrings.General.UncategorizedName, null, string.Empty, false);
            this._categories.Add(uncategorized);

            var unknownCard = new DbCard(libWPCStrings.General.UnknownCardName, null, libWPCStrings.General.UnknownCardMessage, string.Empty, string.Empty, 1, -1, -1, false);
            this._cards.Add(unknownCard);

            // They are saved before DbUser is built from them and before they are linked to each
            // other.
            SaveChanges();

            var uncategorizedCategoryCard = new DbCategoryCard(uncategorized, unknownCard);
            this._categoriesCards.Add(uncategorizedCategoryCard);

            var user = new DbUser(name, dateOfBirth, dsmv, icd, icf, uncategorized, unknownCard);
            this._users.Add(user);
            SaveChanges();

            // The empty owner makes this the new user's own collection.
            var collection = new DbCollection(user, string.Empty);
            this._collections.Add(collection);
            SaveChanges();

            // Basic and tutorial categories are copied from the static models into the new
            // collection and flagged as basic. Their cards are copied one by one, each linked to
            // its category.
            var basicCategory = new DbCategory(_basicCategoryModel.Name, collection, _basicCategoryModel.Image, true);
            this._categories.Add(basicCategory);
            SaveChanges();

            foreach (var basicCardModel in _basicCardModels)
            {
                var basicCard = new DbCard(basicCardModel.Name, collection, basicCardModel.Message, basicCardModel.Image, basicCardModel.Media, basicCardModel.MediaRate, basicCardModel.MediaFrom, basicCardModel.MediaTo, true);
                this._cards.Add(basicCard);
                var basicCategoryCard = new DbCategoryCard(basicCategory, basicCard);
                this._categoriesCards.Add(basicCategoryCard);

                // Saving inside the loop writes each card and its link before the next copy.
                SaveChanges();
            }

            var tutorialCategory = new DbCategory(_tutorialCategoryModel.Name, collection, _tutorialCategoryModel.Image, true);
            this._categories.Add(tutorialCategory);
            SaveChanges();

            foreach (var tutorialCardModel in _tutorialCardModels)
            {
                var tutorialCard = new DbCard(tutorialCardModel.Name, collection, tutorialCardModel.Message, tutorialCardModel.Image, tutorialCardModel.Media, tutorialCardModel.MediaRate, tutorialCardModel.MediaFrom, tutorialCardModel.MediaTo, true);
                this._cards.Add(tutorialCard);
                var tutorialCategoryCard = new DbCategoryCard(tutorialCategory, tutorialCard);
                this._categoriesCards.Add(tutorialCategoryCard);

                SaveChanges();
            }

            return user;
        }

        /// <summary>
        /// The last remaining user cannot be deleted. The history, bookmarks and collections are
        /// collected before the user row is removed.
        /// </summary>
        public bool DelUser(DbUser user)
        {
            if (this._users.Count() <= 1)
                return false;

            var uncategorized = user.Uncategorized;
            var unknownCard = user.UnknownCard;

            var collections = this._collections.Where(x => x.User.Equals(user)).ToList();
            var history = this._history.Where(x => x.User.Equals(user)).ToList();
            var bookmarks = this._bookmarks.Where(x => x.User.Equals(user)).ToList();
            var isCurrentUser = user.Equals(this.CurrentUser);

            var res = this._users.Remove(user);
            if (res == null)
                return false;

            // A deleted current user is replaced by the first other user, so CurrentUser does not
            // keep pointing at the removed row.
            if (isCurrentUser)
                CurrentUser = Users.First(x => !x.Equals(user));

            // Removed before the collections, whose save would otherwise leave them detached.
            this._history.RemoveRange(history);
            this._bookmarks.RemoveRange(bookmarks);

            // Each DelCollection call saves on its own.
            foreach (var collection in collections)
                DelCollection(collection);

            // The user's Uncategorized category and unknown card go last, after the collections
            // that linked cards into them. If either removal reports failure, the method returns
            // false, but the earlier saved deletions stay.
            if (!DelCategory(uncategorized) || !DelCard(unknownCard))
                return false;

            SaveChanges();

            return true;
        }

        #endregion
    }
}

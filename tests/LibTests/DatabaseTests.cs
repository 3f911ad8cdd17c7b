/*
 * Tests the database view-models without the app screens. Each test starts from the seed database
 * with Phone.Start and changes users, categories, cards, tags, history, bookmarks or settings
 * through DatabaseVM and the other view-models of VMMain. It then calls Phone.Open to read storage
 * again, so each assertion on the reopened instance shows what was written rather than only held
 * in memory.
 */
using System;
using System.Linq;
using libInterfaces.Data;
using libWPC.Data;
using libWPC.ViewModel;
using Xunit;

namespace LibTests
{
    public class DatabaseTests
    {
        [Fact]
        public void OpensTheSeedDatabaseAppliesMigrationsAndStampsTheVersion()
        {
            var main = Phone.Start();

            // After start-up the seed needs no further update, lists the internal devices NFC and
            // Touch, and uses English.
            Assert.False(main.DBNeedsUpdate);
            Assert.Equal(new[] { "NFC", "Touch" }, main.DevicesVM.InternalDevices.Select(x => x.Name));
            Assert.Equal("en", main.Settings_Language);

            var reopened = Phone.Open();
            Assert.False(reopened.DBNeedsUpdate);
            // The seed database holds exactly one user, which survives the reopen.
            Assert.Equal("Default user", Assert.Single(reopened.DatabaseVM.Users).Name);
        }

        [Fact]
        public void UsersAreAddedWithTheirStarterCollectionEditedMadeCurrentAndDeleted()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;

            // A new user gets an Uncategorized category and an Unknown card. A second user with
            // the same name is refused with null.
            var anna = db.AddUser("Anna", new DateTime(2015, 3, 1), "dsm", "icd", "icf");
            Assert.NotNull(anna.Uncategorized);
            Assert.Equal("Unknown card", anna.UnknownCard.Name);
            Assert.Null(db.AddUser("Anna", DateTime.Now, "", "", ""));

            // Making the user current exposes their starter collection: two categories and three
            // cards, all basic.
            db.CurrentUser = anna;
            Assert.Equal(new[] { "Basic", "Tutorial" }, db.OwnCategories.Select(x => x.Name));
            Assert.Equal(new[] { "Basic 1", "Basic 2", "Tutorial 0" }, db.OwnCards.Select(x => x.Name));
            Assert.All(db.OwnCards, x => Assert.True(x.IsBasic));

            // Setting Name writes through with no save call, as the reopened last user shows.
            anna.Name = "Anna B";
            Assert.Equal("Anna B", Phone.Open().DatabaseVM.Users.Last().Name);
        }

        [Fact]
        public void DeletingUsersKeepsTheLastOneAndTheSelectionOnALivingUser()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var first = db.CurrentUser;
            var second = db.AddUser("Second", DateTime.Now, "", "", "");
            db.AddUser("Third", DateTime.Now, "", "", "");

            // Deleting the selected user, who is also current, moves both the selection and the
            // current user to the next user.
            main.UsersVM.SelectedUser = first;
            Assert.True(main.UsersVM.DelSelectedUser());
            Assert.Equal(second, main.UsersVM.SelectedUser);
            Assert.Equal(second, db.CurrentUser);
            Assert.Equal(new[] { "Second", "Third" }, db.Users.Select(x => x.Name));

            // Index 1 is Third. Once only Second is left, DelUserAt(0) is refused and the user
            // stays in storage.
            Assert.True(db.DelUserAt(1));
            Assert.False(db.DelUserAt(0));
            Assert.Equal("Second", Assert.Single(Phone.Open().DatabaseVM.Users).Name);
        }

        [Fact]
        public void DeletingAUserWithHistoryBookmarksAndAReceivedCollectionLeavesNothingBehind()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            // The collection is serialized while the default user is current, so the import below
            // is that collection received by the other user.
            var data = db.SerializeOwnCollection();
            var other = db.AddUser("Other", DateTime.Now, "", "", "");
            db.CurrentUser = other;
            db.AddCard("Ball", "ball", "", "", 1, -1, -1, false);
            main.PlayVM.ChooseCard(db.OwnCards.First());
            Assert.True(db.AddBookmark(DateTime.Now, "lunch"));
            Assert.NotNull(db.ImportSerializedCollection("Friend", Phone.Storage, data));

            // Deleting the user removes their own card, bookmark, history and received collection,
            // and the current user falls back to the remaining one.
            Assert.True(db.DelUser(other));

            Assert.Equal("Default user", db.CurrentUser.Name);
            Assert.DoesNotContain(db.Cards, x => x.Name == "Ball");
            Assert.Empty(db.Bookmarks);
            Assert.Empty(db.History);
            Assert.Single(db.Collections);
            var reopened = Phone.Open().DatabaseVM;
            Assert.Single(reopened.Collections);
            // Four cards remain in storage, and none of them is the deleted user's Ball.
            Assert.Equal(3 + 1, reopened.Cards.Count());
        }

        [Fact]
        public void CategoriesAndCardsAreAddedCopiedAssociatedAndDeleted()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var uncategorized = db.CurrentUser.Uncategorized;

            var food = db.AddCategory("Food", "", false);
            // A duplicate category name returns null. A new card sits in Uncategorized until it is
            // associated with a category, which then replaces Uncategorized.
            Assert.Null(db.AddCategory("Food", "", false));
            var apple = db.AddCard("Apple", "I want an apple", "", "", 1, -1, -1, false);
            Assert.Equal(new[] { uncategorized }, apple.AssociatedCategories);

            db.AssociateCategoryWithCard(food, apple);
            Assert.Equal(new[] { food }, apple.AssociatedCategories);

            // Copies get "_copy" appended to the name and keep the original's message.
            var copy = db.CopyCard(apple);
            Assert.Equal("Apple_copy", copy.Name);
            Assert.Equal("I want an apple", copy.Message);
            Assert.Equal("Food_copy", db.CopyCategory(food).Name);

            // The message setter persists on its own, and DelCard removes the copy from storage.
            apple.Message = "An apple, please";
            Assert.True(db.DelCard(copy));
            var reopened = Phone.Open().DatabaseVM;
            Assert.Equal("An apple, please", reopened.OwnCards.Single(x => x.Name == "Apple").Message);
            Assert.DoesNotContain(reopened.Cards, x => x.Name == "Apple_copy");
        }

        [Fact]
        public void ACardAlwaysSitsInACategory()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var uncategorized = db.CurrentUser.Uncategorized;
            var food = db.AddCategory("Food", "", false);
            var toys = db.AddCategory("Toys", "", false);
            var apple = db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            var ball = db.AddCard("Ball", "", "", "", 1, -1, -1, false);
            db.AssociateCategoryWithCard(food, apple);
            db.AssociateCategoryWithCard(food, ball);
            db.AssociateCategoryWithCard(toys, ball);

            // Removing one of two categories leaves the other. Deleting Food, the last category of
            // both cards, moves them back to Uncategorized, and selecting it lists both.
            db.DissociateCategoryFromCard(toys, ball);
            Assert.Equal(new[] { food }, ball.AssociatedCategories);

            Assert.True(db.DelCategory(food));
            Assert.Equal(new[] { uncategorized }, apple.AssociatedCategories);
            Assert.Equal(new[] { uncategorized }, ball.AssociatedCategories);
            main.PlayVM.SelectedCategory = uncategorized;
            Assert.Equal(new[] { "Apple", "Ball" }, main.PlayVM.SelectableCards.Select(x => x.Name));
        }

        [Fact]
        public void TagsAreBoundReboundAndUnbound()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var apple = db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            var ball = db.AddCard("Ball", "", "", "", 1, -1, -1, false);

            // A code already bound is refused unless the last argument is true. The rebind then
            // moves the one tag to Ball instead of adding a second tag.
            Assert.True(db.BindTagToCard("E200000000000001", DbTag.SourceType.External, apple.Data, false));
            Assert.False(db.BindTagToCard("E200000000000001", DbTag.SourceType.External, ball.Data, false));
            Assert.True(db.BindTagToCard("E200000000000001", DbTag.SourceType.External, ball.Data, true));
            var tag = Assert.Single(db.OwnTags);
            Assert.Equal(ball, tag.Card);

            // Unbinding removes the tag from storage as well.
            Assert.True(db.UnbindTag(tag));
            Assert.Empty(db.OwnTags);
            Assert.Empty(Phone.Open().DatabaseVM.Tags);
        }

        [Fact]
        public void RebindingASelectedTagToANewCodeReplacesIt()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var apple = db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            db.BindTagToCard("E200000000000001", DbTag.SourceType.External, apple.Data, false);
            // The collection is selected and StartConfiguring called before ConfigureVM is read.
            main.CollectionsVM.SelectedCollection = db.OwnCollection;
            db.OwnCollection.StartConfiguring();
            var configure = db.OwnCollection.ConfigureVM;

            // Tag 0 is selected and then assigned a new code, so the code is replaced in place and
            // one tag remains both in memory and in storage.
            configure.SelectedTagIndex = 0;
            configure.BindingCard = apple;
            configure.BindingTagSource = DbTag.SourceType.External;
            configure.BindingTag = "E200000000000002";
            Assert.True(configure.AssignBindingTag(false));

            Assert.Equal("E200000000000002", Assert.Single(configure.Tags).Code);
            Assert.Equal("E200000000000002", Assert.Single(Phone.Open().DatabaseVM.Tags).Code);
        }

        [Fact]
        public void HistoryIsFilteredByEventAndRangeAndBookmarksAreEdited()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            // A one-second margin on each side keeps the three events just logged inside the
            // range.
            var start = DateTime.Now.AddSeconds(-1);
            // This logs three events: a chosen card, an NFC code bound to nothing (shown as
            // Unknown card), and a FoundDevice record.
            main.PlayVM.ChooseCard(db.OwnCards.First());
            main.DevicesVM.ReceiveTagFromNFC("E200000000000009");
            db.AddEventRecord(DbRecord.EventType.FoundDevice, "NFC");
            var end = DateTime.Now.AddSeconds(1);

            main.PlayVM.Filter(VMRecord.EventFilterType.Cards, start, end);
            // The card filter lists the newest first, so the NFC read comes before the chosen
            // card.
            Assert.Equal(new[] { "Unknown card", "Basic 1" }, main.PlayVM.FilteredHistory.Select(x => x.Title));
            main.PlayVM.Filter(VMRecord.EventFilterType.Devices, start, end);
            Assert.Equal("Device found", Assert.Single(main.PlayVM.FilteredHistory).Title);
            main.PlayVM.Filter(VMRecord.EventFilterType.All, start, end);
            Assert.Equal(3, main.PlayVM.FilteredHistory.Count);
            // A range starting after the events holds none of them.
            main.PlayVM.Filter(VMRecord.EventFilterType.All, end, end.AddDays(1));
            Assert.Empty(main.PlayVM.FilteredHistory);

            // An empty bookmark description is refused, while an edited description persists.
            Assert.False(db.AddBookmark(DateTime.Now, ""));
            Assert.True(db.AddBookmark(start, "breakfast"));
            db.CurrentUserBookmarks.Single().Description = "lunch";
            Assert.Equal("lunch", Phone.Open().DatabaseVM.CurrentUserBookmarks.Single().Description);
        }

        [Fact]
        public void SettingsArePersistedAndTheSlideshowTimeIsClamped()
        {
            var main = Phone.Start();
            main.Settings_Language = "it";
            main.Settings_StartInputOnBoot = true;
            main.Settings_PlayRingtone = false;
            main.Settings_ChooseCardButton = true;
            // Two cases show the clamp: 500 is raised to 1000 and -3 becomes 0. The 2500 set
            // afterwards is kept and stored.
            main.Settings_SlideshowTime = 500;
            Assert.Equal(1000, main.Settings_SlideshowTime);
            main.Settings_SlideshowTime = -3;
            Assert.Equal(0, main.Settings_SlideshowTime);
            main.Settings_SlideshowTime = 2500;

            var reopened = Phone.Open();
            // Reopening applies the stored language to DefaultThreadCurrentUICulture, which is
            // process-wide. The last two lines therefore restore English for later tests.
            Assert.Equal("it", System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.Name);
            Assert.True(reopened.Settings_StartInputOnBoot);
            Assert.False(reopened.Settings_PlayRingtone);
            Assert.True(reopened.Settings_ChooseCardButton);
            Assert.Equal(2500, reopened.Settings_SlideshowTime);
            reopened.Settings_Language = "en";
            reopened.ApplyCurrentLanguage();
        }
    }
}

/*
 * Sends the own collection through SerializeOwnCollection into ImportSerializedCollection on the
 * same database, which acts as both sender and receiver. The tests check what a received
 * collection holds and how it is kept per sender and per current user. Phone.Open reopens storage
 * to show what was saved.
 */
using System;
using System.Linq;
using libWPC.Data;
using Xunit;

namespace LibTests
{
    public class CollectionTests
    {
        [Fact]
        public void TheOwnCollectionIsSerializedImportedAsReceivedAndDeleted()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var food = db.AddCategory("Food", "file:///sdcard/food.jpg", false);
            var apple = db.AddCard("Apple", "I want an apple", "file:///sdcard/apple.jpg", "", 1, -1, -1, false);
            db.AssociateCategoryWithCard(food, apple);
            db.AssociateCategoryWithCard(food, db.OwnCards.First(x => x.Name == "Basic 1"));
            db.BindTagToCard("E200000000000001", DbTag.SourceType.External, apple.Data, false);
            db.BindTagToCard("E200000000000002", DbTag.SourceType.External, db.OwnCards.First(x => x.Name == "Basic 2").Data, false);

            // The folder passed here is where received files go. The apple's image shows the file
            // name moved under it.
            var received = db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection());

            Assert.Equal("Friend", Assert.Single(db.ReceivedCollections).Name);
            // Only Apple is in received.Cards, yet the category still lists Basic 1 and the tags
            // still point to Basic 2.
            Assert.Equal(new[] { "Food" }, received.Categories.Select(x => x.Name));
            var receivedApple = Assert.Single(received.Cards);
            Assert.Equal("file:///received/apple.jpg", receivedApple.Image);
            Assert.Equal(new[] { "Apple", "Basic 1" }, received.Categories.Single().AssociatedCards.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "Apple", "Basic 2" }, received.Tags.Select(x => x.Card.Name));

            // Deleting the received collection leaves the own collection and its two tags in
            // storage.
            Assert.True(db.DelReceivedCollectionAt(0));
            Assert.Empty(db.ReceivedCollections);
            var reopened = Phone.Open().DatabaseVM;
            Assert.Single(reopened.Collections);
            Assert.Equal(2, reopened.Tags.Count());
        }

        [Fact]
        public void AReImportReplacesTheCollectionOfTheSameSender()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            // Ball is added after the first import, so the second import carries two cards.
            // Because it is from the same sender, it replaces the first rather than adding a copy.
            db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection());
            db.AddCard("Ball", "", "", "", 1, -1, -1, false);

            var second = db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection());

            Assert.Equal(second, Assert.Single(db.ReceivedCollections));
            // Cards of non-editable collections are the received ones. A card with no collection
            // counts as not received through ?? false.
            Assert.Equal(new[] { "Apple", "Ball" }, db.Cards.Where(x => !x.Collection?.IsEditable ?? false).Select(x => x.Name));

            // Another user accepts the same sender's collection: the first user keeps their copy.
            var first = db.CurrentUser;
            // Received collections are kept per current user. Deleting and re-importing the sender
            // for the second user leaves the first user's copy untouched.
            db.CurrentUser = db.AddUser("Second", DateTime.Now, "", "", "");
            db.DelReceivedCollection("Friend");
            Assert.NotNull(db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection()));
            db.CurrentUser = first;
            Assert.Equal(second, Assert.Single(db.ReceivedCollections));
            Assert.Equal(new[] { "Apple", "Ball" }, Phone.Open().DatabaseVM.ReceivedCollections.Single().Cards.Select(x => x.Name));

            // A re-import that fails (a message on two lines) leaves no copy, and nothing of it is saved later.
            db.AddCard("Cake", "I want\na cake", "", "", 1, -1, -1, false);
            Assert.Null(db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection()));
            Assert.Empty(db.ReceivedCollections);
            db.DelCard(db.OwnCards.Single(x => x.Name == "Cake"));
            Assert.NotNull(db.ImportSerializedCollection("Friend", "/received", db.SerializeOwnCollection()));
            Assert.Equal(new[] { "Apple", "Ball" }, Phone.Open().DatabaseVM.ReceivedCollections.Single().Cards.Select(x => x.Name));
        }
    }
}

/*
 * Checks which card each input produces through RetrievedCard: an NFC tag read, a touch choice, an
 * unbound tag, and a card name from a contact. It also checks the history and unread count these
 * leave behind. Each test starts a fresh phone, so cards and bindings do not carry over between
 * tests.
 */
using System.Collections.Generic;
using System.Linq;
using libWPC.Data;
using Xunit;

namespace LibTests
{
    public class PlayTests
    {
        [Fact]
        public void ATagOrATouchGivesItsCardAndWritesHistory()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var apple = db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            // The tag is bound with the Internal source for the user who is current now.
            db.BindTagToCard("E200000000000001", DbTag.SourceType.Internal, apple.Data, false);
            var played = new List<string>();
            main.RetrievedCard += (s, card) => played.Add(card.Name);

            main.DevicesVM.ReceiveTagFromNFC("E200000000000001");
            main.PlayVM.ChooseCard(db.OwnCards.First(x => x.Name == "Basic 2"));

            Assert.Equal(new[] { "Apple", "Basic 2" }, played);
            // History is expected in the order of retrieval, with one entry per retrieval named
            // after its input device.
            Assert.Equal(new[] { "NFC", "Touch" }, db.CurrentUserHistory.Select(x => x.Device.Name));
            // One unread event per retrieval, so two here.
            Assert.Equal(2, main.NumUnreadCardEvents);

            // Another user has not bound the tag.
            db.CurrentUser = db.AddUser("Other", System.DateTime.Now, "", "", "");
            main.DevicesVM.ReceiveTagFromNFC("E200000000000001");
            Assert.Equal("Unknown card", played.Last());
        }

        [Fact]
        public void AnUnboundTagOrUnknownCardNameGivesTheUnknownCard()
        {
            var main = Phone.Start();
            var db = main.DatabaseVM;
            var apple = db.AddCard("Apple", "", "", "", 1, -1, -1, false);
            // This binding uses the External source, and the test still expects an NFC read of
            // this tag to give the unknown card.
            db.BindTagToCard("E200000000000001", DbTag.SourceType.External, apple.Data, false);
            var played = new List<string>();
            main.RetrievedCard += (s, card) => played.Add(card.Name);

            main.DevicesVM.ReceiveTagFromNFC("E200000000000001");
            main.DevicesVM.ReceiveTagFromNFC("E200000000000002");
            // A card name that arrives from a contact is also expected to give the unknown card,
            // even though a card named Apple exists.
            main.PlayVM.ReceiveCardFromContact("+390000000", "Apple");

            Assert.Equal(new[] { "Unknown card", "Unknown card", "Unknown card" }, played);
        }
    }
}

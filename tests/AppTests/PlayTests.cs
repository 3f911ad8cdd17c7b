/*
 * Plays cards in each way a user can: by touch through start, category and card, by reading NFC
 * tags that are bound or unbound, and by list. It checks what each play shows, speaks, notifies
 * and records in the history. Host-phone steps each run on a fresh storage folder. The other steps
 * drive this process's shared phone through Device and the app's view models directly, so they add
 * their own cards and delete them in finally blocks.
 */
using System.IO;
using System.Linq;
using Android.Driver;
using libWPC.Data;
using SylaNia.AppLayer;
using Xunit;

namespace AppTests
{
    public class PlayTests
    {
        /// <summary>Start, category, card: a basic card plays; a tag plays its bound card, an unbound one the unknown card; others need premium.</summary>
        [Fact]
        public void ChoosingACardOrReadingATagPlaysItsCard()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                phone.Do("tap main_start");
                Assert.Contains("activity FChooseCard \"Basic\"", phone.Do("tap FrChooseCategory_CategoryImage"));
                string played = phone.Do("tap CardImage");
                Assert.Contains("activity FPreviewCard \"Basic 1\"", played);
                Assert.Contains("text_Message TextView \"Yes\"", played);
                Assert.Contains("notification #1 Basic 1: Yes (1)", played);
                Assert.Contains("spoken: Yes", played);

                phone.Do("back");
                phone.Do("back");
                phone.Do("back");
                phone.Do("menu menu_main_collections");
                phone.Do("tap EditMyCollection");
                phone.Do("tap FCollection_Tags");
                phone.Do("menu ConfigureTagsMenu_BindTag");
                // Reading 0A0B shows the code as 0B0A, so the byte order on screen is the reverse
                // of the read order.
                Assert.Contains("text_TagCode TextView \"0B0A\"", phone.Do("nfc 0A0B"));
                phone.Do("select list_Cards 1");
                // Binding adds a row that pairs that code with the second card of the list.
                Assert.Contains("row 0: 0B0A | Basic 2 | Internal", phone.Do("tap button_Bind"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");

                string tagged = phone.Do("nfc 0A0B");
                Assert.Contains("activity FPreviewCard \"Basic 2\"", tagged);
                Assert.Contains("spoken: No", tagged);
                phone.Do("back");
                string unknown = phone.Do("nfc 0C0D");
                Assert.Contains("activity FPreviewCard \"Unknown card\"", unknown);
                Assert.Contains("spoken: This tag is not bound to any card", unknown);
                phone.Do("back");

                phone.Do("menu menu_main_history");
                phone.Do("tap SelectToDate");
                phone.Do("date 2099-01-01");
                phone.Do("time 00:00");
                // An end date in 2099 puts all three plays inside the range; rows come newest
                // first.
                string rows = phone.Do("tap FilterButton");
                Assert.Contains("row 0: Unknown card | NFC", rows);
                Assert.Contains("row 1: Basic 2 | NFC", rows);
                Assert.Contains("row 2: Basic 1 | Touch", rows);
            }

            // A card that is not basic asks for premium on the unpaid phone (this process's) and does not play.
            Phones.InProcess();
            // The card is added straight through the database view model, so it exists only for
            // this block and is removed in finally.
            var database = ((WPCApp)Device.App).MainVM.DatabaseVM;
            var card = database.AddCard("T1 premium card", "Pay first", "", "", 1, -1, -1, false);
            // The history size before the attempt; a blocked play must not add a record.
            int records = database.CurrentUserHistory.Count();
            try
            {
                Device.Tap("main_start");
                // Swipes as many pages as there are selectable categories before opening the
                // category then shown.
                Device.Swipe("chooseCategory_pager", ((WPCApp)Device.App).MainVM.PlayVM.SelectableCategories.Count);
                Device.Tap("FrChooseCategory_CategoryImage");
                Device.Menu("menu_choosecard_list");
                // The row index is the card's position in the list the view model exposes, so the
                // test does not depend on where the new card sorts.
                Device.TapRow("Cards", ((WPCApp)Device.App).MainVM.PlayVM.SelectableCards.ToList().IndexOf(card));

                string screen = Device.Screen();
                Assert.Contains("This function needs the premium version.", screen);
                Assert.DoesNotContain("FPreviewCard", screen);
                Assert.Equal(records, database.CurrentUserHistory.Count());
            }
            finally
            {
                // Runs even when an assert failed, so the added card never stays on the shared
                // phone.
                Phones.ToMain();
                database.DelCard(card);
            }
        }

        /// <summary>A card list left in the back stack shows, under its name, the category chosen later, and a tap plays the tapped card.</summary>
        [Fact]
        public void ACardListBroughtBackShowsAndPlaysTheCategoryChosenLater()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                phone.Do("tap main_start");
                phone.Do("menu menu_choosecard_list");
                Assert.Contains("activity FChooseCardList \"Basic\"", phone.Do("tap Categories 0"));
                phone.Do("long Cards 1");
                // Chooses the first action offered by a long tap on row 1 of the Basic list,
                // leaving that list in the back stack.
                phone.Do("choose 0");
                phone.Do("menu home");
                phone.Do("swipe chooseCategory_pager 2");
                phone.Do("tap FrChooseCategory_CategoryImage");
                // The list brought back must switch to Tutorial: its title changes and no Basic
                // row is left.
                string list = phone.Do("menu menu_choosecard_list");
                Assert.Contains("activity FChooseCardList \"Tutorial\"", list);
                Assert.Contains("row 1: Tutorial 1 |", list);
                Assert.DoesNotContain("Basic 2", list);
                Assert.Contains("activity FPreviewCard \"Tutorial 1\"", phone.Do("tap Cards 1"));
            }
        }

        /// <summary>A card's media plays at its rate: rate 2 from the first show on plays at the 1st, 3rd and 5th show.</summary>
        [Fact]
        public void ACardsMediaPlaysAtItsRate()
        {
            string storage = Phones.InProcess();
            var database = ((WPCApp)Device.App).MainVM.DatabaseVM;
            string song = Path.Combine(storage, "t13-drum.mp3");
            File.WriteAllText(song, "boom");
            // The media is given as a file URL with rate 2, so it opens on every second show.
            var card = database.AddCard("T13 Drum", "Boom", "", "file://" + song, 2, 0, -1, false);
            // The tag is written 0D13, while the read below sends 0x13 then 0x0D, the reversed
            // order seen in the binding test above.
            database.BindTagToCard("0D13", DbTag.SourceType.All, card.Data, false);
            try
            {
                Device.Screen();
                // ToArray runs all five reads before the assert; the lazy Select alone would read
                // nothing.
                bool[] played = Enumerable.Range(0, 5).Select(x =>
                {
                    Device.Nfc(new byte[] { 0x13, 0x0D });
                    string screen = Device.Screen();
                    Assert.Contains("activity FPreviewCard \"T13 Drum\"", screen);
                    // A show counts as played when the screen records an external VIEW intent for
                    // the song's URL.
                    return screen.Contains("external: Intent { act=android.intent.action.VIEW dat=file://" + song);
                }).ToArray();
                // Rate 2 from the first show means shows 1, 3 and 5 play, while 2 and 4 do not.
                Assert.Equal(new[] { true, false, true, false, true }, played);
            }
            finally
            {
                Phones.ToMain();
                database.DelCard(card);
            }
        }
    }
}

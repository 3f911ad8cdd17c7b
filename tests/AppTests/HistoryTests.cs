using Xunit;

namespace AppTests
{
    public class HistoryTests
    {
        /// <summary>Played cards in the history by event type, bookmark and date range; bookmarks new and edited; counters reset.</summary>
        [Fact]
        public void A5_HistoryFiltersPlayedCardsAndBookmarksAreKept()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                phone.Act("tap main_start");
                phone.Act("tap FrChooseCategory_CategoryImage");
                Assert.Contains("notification #1 Basic 1: Yes (1)", phone.Act("tap CardImage"));
                phone.Act("back");
                phone.Act("back");
                phone.Act("back");
                Assert.Contains("notification #1 Card events: 2 new card events (2)", phone.Act("nfc 0102"));
                phone.Act("back");

                phone.Act("menu menu_main_history");
                phone.Act("menu Config");
                phone.Act("menu menu_New");
                phone.Act("type cbDescription Start");
                phone.Act("tap cbSelectDate");
                phone.Act("date 2000-01-01");
                phone.Act("time 00:00");
                phone.Act("tap cbSave");
                phone.Act("menu menu_New");
                phone.Act("type cbDescription End");
                phone.Act("tap cbSelectDate");
                phone.Act("date 2000-06-01");
                phone.Act("time 10:30");
                Assert.Matches(@"row 1: 6/1/2000 10:30:00\sAM \| End", phone.Act("tap cbSave"));
                phone.Act("tap Bookmarks 1");
                phone.Act("type cbDescription Mid");
                string bookmarks = phone.Act("tap cbSave");
                Assert.Matches(@"row 0: 1/1/2000 12:00:00\sAM \| Start", bookmarks);
                Assert.Matches(@"row 1: 6/1/2000 10:30:00\sAM \| Mid", bookmarks);
                phone.Act("back");

                phone.Act("tap SelectFromBookmark");
                Assert.Matches(@"SelectFromDate Button ""1/1/2000 12:00:00\sAM""", phone.Act("choose 0"));
                phone.Act("tap SelectToDate");
                phone.Act("date 2099-01-01");
                phone.Act("time 00:00");
                string all = phone.Act("tap FilterButton");
                Assert.Contains("row 0: Unknown card | NFC", all);
                Assert.Contains("row 1: Basic 1 | Touch", all);
                phone.Act("tap EventType");
                phone.Act("choose 1");
                Assert.DoesNotContain("row 0", phone.Act("tap FilterButton"));
                phone.Act("tap EventType");
                phone.Act("choose 0");
                Assert.Contains("row 1: Basic 1 | Touch", phone.Act("tap FilterButton"));
                phone.Act("tap SelectToBookmark");
                phone.Act("choose 1");
                Assert.DoesNotContain("row 0", phone.Act("tap FilterButton"));

                phone.Act("back");
                Assert.Contains("notification #1 Unknown card: This tag is not bound to any card (1)", phone.Act("nfc 0102"));
            }
        }
    }
}

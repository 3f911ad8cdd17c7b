/*
 * Drives a fresh host phone through one touch play and one tag read, then through the history
 * screen. There it adds two dated bookmarks and renames one, then filters the played events by a
 * bookmark start, a typed end date and the event type. Each phone.Do returns what the phone
 * printed, and the asserts search that text. Every step therefore depends on the screen the
 * previous step left open.
 */
using Xunit;

namespace AppTests
{
    public class HistoryTests
    {
        /// <summary>Played cards in the history by event type, bookmark and date range; bookmarks new and edited; counters reset.</summary>
        [Fact]
        public void HistoryFiltersPlayedCardsAndBookmarksAreKept()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                phone.Do("tap main_start");
                phone.Do("tap FrChooseCategory_CategoryImage");
                // Plays Basic 1 by touch, and the notification counts it as 1.
                Assert.Contains("notification #1 Basic 1: Yes (1)", phone.Do("tap CardImage"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");
                // The tag read comes while the first notification is still shown, so its count
                // grows to 2 instead of starting a new notification.
                Assert.Contains("notification #1 Card events: 2 new card events (2)", phone.Do("nfc 0102"));
                phone.Do("back");

                phone.Do("menu menu_main_history");
                phone.Do("menu Config");
                phone.Do("menu menu_New");
                // Adds the Start bookmark, dated 1/1/2000 at midnight.
                phone.Do("type cbDescription Start");
                phone.Do("tap cbSelectDate");
                phone.Do("date 2000-01-01");
                phone.Do("time 00:00");
                phone.Do("tap cbSave");
                phone.Do("menu menu_New");
                phone.Do("type cbDescription End");
                phone.Do("tap cbSelectDate");
                phone.Do("date 2000-06-01");
                phone.Do("time 10:30");
                // End lands in row 1, after Start; \s accepts whichever whitespace the date format
                // puts before AM.
                Assert.Matches(@"row 1: 6/1/2000 10:30:00\sAM \| End", phone.Do("tap cbSave"));
                phone.Do("tap Bookmarks 1");
                phone.Do("type cbDescription Mid");
                string bookmarks = phone.Do("tap cbSave");
                // Editing only the description keeps each row's date: midnight shows as 12:00:00
                // AM and row 1 keeps 10:30.
                Assert.Matches(@"row 0: 1/1/2000 12:00:00\sAM \| Start", bookmarks);
                Assert.Matches(@"row 1: 6/1/2000 10:30:00\sAM \| Mid", bookmarks);
                phone.Do("back");

                phone.Do("tap SelectFromBookmark");
                Assert.Matches(@"SelectFromDate Button ""1/1/2000 12:00:00\sAM""", phone.Do("choose 0"));
                phone.Do("tap SelectToDate");
                phone.Do("date 2099-01-01");
                phone.Do("time 00:00");
                // The range from Start (1/1/2000) to 2099 covers both events, and the newest is
                // row 0, so the tag read comes before the touch play.
                string all = phone.Do("tap FilterButton");
                Assert.Contains("row 0: Unknown card | NFC", all);
                Assert.Contains("row 1: Basic 1 | Touch", all);
                phone.Do("tap EventType");
                phone.Do("choose 1");
                // Choosing item 1 of the event types leaves no rows; choosing item 0 brings the
                // touch play back.
                Assert.DoesNotContain("row 0", phone.Do("tap FilterButton"));
                phone.Do("tap EventType");
                phone.Do("choose 0");
                Assert.Contains("row 1: Basic 1 | Touch", phone.Do("tap FilterButton"));
                phone.Do("tap SelectToBookmark");
                phone.Do("choose 1");
                // Ending the range at the Mid bookmark (6/1/2000) leaves no event, as both were
                // recorded after it.
                Assert.DoesNotContain("row 0", phone.Do("tap FilterButton"));

                phone.Do("back");
                // After the history was opened, a new read starts the notification count again at
                // 1.
                Assert.Contains("notification #1 Unknown card: This tag is not bound to any card (1)", phone.Do("nfc 0102"));
            }
        }
    }
}

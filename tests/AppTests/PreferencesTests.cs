/*
 * Checks that preference changes act on the app and last across restarts on the same storage
 * folder. One test compares the language tag of the spoken text before and after switching to
 * Italian. The other edits the unknown card and the Uncategorized category, toggles several
 * options and backs the database up. It then starts the app twice more on that folder, to confirm
 * the settings stayed and that restoring the backup brings the data back as it was when it was
 * saved.
 */
using System.IO;
using System.Linq;
using Android.Driver;
using Xunit;

namespace AppTests
{
    public class PreferencesTests
    {
        /// <summary>After a language change the messages are spoken in the new language.</summary>
        [Fact]
        public void AfterALanguageChangeMessagesAreSpokenInTheNewLanguage()
        {
            using (var phone = new HostPhone(Phones.NewStorage()))
            {
                // The spoken line ends with the language code in brackets; on a fresh storage,
                // 0102 is a tag with no bound card.
                Assert.Matches(@"spoken: .* \[en\]\n", phone.Do("nfc 0102"));
                phone.Do("back");
                phone.Do("menu menu_main_preferences");
                phone.Do("pref Language it");
                Assert.Matches(@"spoken: .* \[it\]\n", phone.Do("nfc 0102"));
            }
        }

        /// <summary>Settings take effect and last after a restart; Uncategorized and the unknown card edited; a backup restored as after a start.</summary>
        [Fact]
        public void SettingsLastAndABackedUpDatabaseIsRestored()
        {
            // An emptied number field leaves the slideshow time as it was (on this process's phone).
            Phones.InProcess();
            Device.Menu("menu_main_preferences");
            // Keeps the whole SlideshowTime line, so the check after emptying compares the title
            // and the value at once.
            string time = Device.Screen().Split('\n').First(l => l.Contains("pref SlideshowTime"));
            Device.Pref("SlideshowTime", string.Empty);
            string emptied = Device.Screen();
            Assert.Contains(time, emptied);
            // An empty number field must neither change the value nor print an error.
            Assert.DoesNotContain("error:", emptied);
            Phones.ToMain();

            string storage = Phones.NewStorage();
            string song = Path.Combine(storage, "song.mp3");
            File.WriteAllText(song, "la");
            using (var phone = new HostPhone(storage))
            {
                phone.Do("tap main_start");
                phone.Do("tap FrChooseCategory_CategoryImage");
                // One touch play happens before the backup, so the restored history must still
                // contain it.
                phone.Do("tap CardImage");
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");
                phone.Do("menu menu_main_preferences");
                phone.Do("pref EditUnknownCard");
                phone.Do("type text_Message Nobody knows");
                phone.Do("type text_Media file://" + song);
                phone.Do("tap button_Save");
                // 0102 is unbound, so the read shows the edited unknown card and opens its media.
                string unknown = phone.Do("nfc 0102");
                Assert.Contains("text_Message TextView \"Nobody knows\"", unknown);
                Assert.Contains("external: Intent { act=android.intent.action.VIEW dat=file://" + song, unknown);
                phone.Do("back");
                phone.Do("pref EditUncategorized");
                phone.Do("type FEditCategory_Name Misc");
                phone.Do("tap FEditCategory_Save");
                // Setting 500 leaves the shown value at 1000, and the restart below confirms that
                // 1000 was kept.
                Assert.Contains("pref SlideshowTime EditTextPreference \"Slideshow time (ms, 0 = off)\" = 1000\n", phone.Do("pref SlideshowTime 500"));
                // Each pref tap toggles a checkbox: after the restart, read aloud, show the card
                // and vibrate are off, and choose with a button is on.
                phone.Do("pref ReadMessage");
                phone.Do("pref PreviewCard");
                phone.Do("pref ChooseCardButton");
                phone.Do("pref Vibrate");
                phone.Do("pref BackupDatabase");
                phone.Do("type dialog b1.db");
                phone.Do("button positive");
                // The backup file goes under the app folder's Database directory.
                Assert.True(File.Exists(Path.Combine(storage, "SylaNia", "Database", "b1.db")));
                phone.Do("pref BackupDatabase");
                phone.Do("type dialog b1.db");
                string again = phone.Do("button positive");
                // A second backup under the same name reports the clash in a toast instead of
                // failing.
                Assert.Matches("toast: .*b1.db' already exists", again);
                Assert.DoesNotContain("error:", again);
                // Changing the language brings the app back to its main screen.
                Assert.Contains("activity FMain", phone.Do("pref Language it"));
            }

            // A new host on the same storage is a restart, so everything below reads what the
            // first run stored.
            using (var phone = new HostPhone(storage))
            {
                string settings = phone.Do("menu menu_main_preferences");
                Assert.Contains("\"Language\" = it (Italian)", settings);
                Assert.Contains("\"Slideshow time (ms, 0 = off)\" = 1000\n", settings);
                Assert.Contains("\"Play ringtone\" = [x]", settings);
                Assert.Contains("\"Vibrate\" = [ ]", settings);
                Assert.Contains("\"Show the card\" = [ ]", settings);
                Assert.Contains("\"Read the message aloud\" = [ ]", settings);
                Assert.Contains("\"Choose with a button\" = [x]", settings);
                phone.Do("back");
                // With choose with a button on, the category screen shows a Choose button.
                Assert.Contains("chooseCategory_choose Button \"Choose\"\n", phone.Do("tap main_start"));
                // The renamed Uncategorized category shows as Misc on pager page 3.
                Assert.Contains("FrChooseCategory_CategoryName TextView \"Misc\"", phone.Do("swipe chooseCategory_pager 3"));
                phone.Do("swipe chooseCategory_pager 1");
                phone.Do("tap chooseCategory_choose");
                // Waits, without any input, for the card pager to reach page 2 of 8.
                phone.Until("page 2 of 8");
                // The play follows the toggled options: a notification with sound, no vibration,
                // no preview and nothing spoken.
                string played = phone.Do("tap chooseCard_choose");
                Assert.Contains("notification #1 ", played);
                Assert.Contains(" [sound]", played);
                Assert.DoesNotContain("[vibrate]", played);
                Assert.DoesNotContain("FPreviewCard", played);
                Assert.DoesNotContain("spoken:", played);
                phone.Do("back");
                phone.Do("back");

                phone.Do("menu menu_main_users");
                phone.Do("menu menu_New");
                phone.Do("type Name Carol");
                phone.Do("tap Save");
                phone.Do("back");
                phone.Do("tap main_user_choose");
                // The new user is item 1 in the picker and becomes the current user.
                Assert.Contains("main_user TextView \"Carol\"", phone.Do("choose 1"));
                phone.Do("menu menu_main_preferences");
                phone.Do("pref RestoreDatabase");
                // Restores the first backup listed, taken before the new user existed, so the
                // current user goes back to the default and the new one is gone.
                phone.Do("choose 0");
                Assert.Contains("main_user TextView \"Default user\"", phone.Do("menu home"));
                Assert.DoesNotContain("Carol", phone.Do("menu menu_main_users"));
                phone.Do("back");
                phone.Do("tap main_start");
                phone.Do("tap chooseCategory_choose");
                // Playing after the restore must still work and notify without errors.
                string replayed = phone.Do("tap chooseCard_choose");
                Assert.Contains("notification #1 ", replayed);
                Assert.DoesNotContain("error:", replayed);
                phone.Do("back");
                phone.Do("back");
                phone.Do("menu menu_main_collections");
                Assert.Contains("FCollection_Name TextView \"Default user\"", phone.Do("tap EditMyCollection"));
                phone.Do("back");
                phone.Do("back");
                phone.Do("menu menu_main_history");
                phone.Do("tap SelectToDate");
                phone.Do("date 2099-01-01");
                phone.Do("time 00:00");
                // The touch play made before the backup is in the restored history.
                Assert.Contains("Basic 1 | Touch", phone.Do("tap FilterButton"));
                phone.Do("back");
                phone.Do("menu menu_main_preferences");
                phone.Do("pref SlideshowTime 2500");
            }

            // A third start through Phones.Host shows the 2500 set just before the previous phone
            // was disposed.
            Assert.Contains("\"Slideshow time (ms, 0 = off)\" = 2500\n", Phones.Host(storage, "menu menu_main_preferences"));
        }
    }
}

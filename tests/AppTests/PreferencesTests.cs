using System.IO;
using Xunit;

namespace AppTests
{
    public class PreferencesTests
    {
        /// <summary>Settings take effect and last after a restart; Uncategorized and the unknown card edited; a backup restored as after a start.</summary>
        [Fact]
        public void A8_SettingsLastAndABackedUpDatabaseIsRestored()
        {
            string storage = Phones.NewStorage();
            string song = Path.Combine(storage, "song.mp3");
            File.WriteAllText(song, "la");
            using (var phone = new HostPhone(storage))
            {
                phone.Act("tap main_start");
                phone.Act("tap FrChooseCategory_CategoryImage");
                phone.Act("tap CardImage");
                phone.Act("back");
                phone.Act("back");
                phone.Act("back");
                phone.Act("menu menu_main_preferences");
                phone.Act("pref EditUnknownCard");
                phone.Act("type text_Message Nobody knows");
                phone.Act("type text_Media file://" + song);
                phone.Act("tap button_Save");
                string unknown = phone.Act("nfc 0102");
                Assert.Contains("text_Message TextView \"Nobody knows\"", unknown);
                Assert.Contains("external: Intent { act=android.intent.action.VIEW dat=file://" + song, unknown);
                phone.Act("back");
                phone.Act("pref EditUncategorized");
                phone.Act("type FEditCategory_Name Misc");
                phone.Act("tap FEditCategory_Save");
                Assert.Contains("pref SlideshowTime EditTextPreference \"Slideshow time (ms, 0 = off)\" = 1000\n", phone.Act("pref SlideshowTime 500"));
                phone.Act("pref ReadMessage");
                phone.Act("pref PreviewCard");
                phone.Act("pref ChooseCardButton");
                phone.Act("pref Vibrate");
                phone.Act("pref BackupDatabase");
                phone.Act("type dialog b1.db");
                phone.Act("button positive");
                Assert.True(File.Exists(Path.Combine(storage, "SylaNia", "Database", "b1.db")));
                Assert.Contains("activity FMain", phone.Act("pref Language it"));
            }

            using (var phone = new HostPhone(storage))
            {
                string settings = phone.Act("menu menu_main_preferences");
                Assert.Contains("\"Language\" = it (Italian)", settings);
                Assert.Contains("\"Slideshow time (ms, 0 = off)\" = 1000\n", settings);
                Assert.Contains("\"Play ringtone\" = [x]", settings);
                Assert.Contains("\"Vibrate\" = [ ]", settings);
                Assert.Contains("\"Show the card\" = [ ]", settings);
                Assert.Contains("\"Read the message aloud\" = [ ]", settings);
                Assert.Contains("\"Choose with a button\" = [x]", settings);
                phone.Act("back");
                Assert.Contains("chooseCategory_choose Button \"Choose\"\n", phone.Act("tap main_start"));
                Assert.Contains("FrChooseCategory_CategoryName TextView \"Misc\"", phone.Act("swipe chooseCategory_pager 3"));
                phone.Act("swipe chooseCategory_pager 1");
                phone.Act("tap chooseCategory_choose");
                phone.Until("page 2 of 8");
                string played = phone.Act("tap chooseCard_choose");
                Assert.Contains("notification #1 ", played);
                Assert.Contains(" [sound]", played);
                Assert.DoesNotContain("[vibrate]", played);
                Assert.DoesNotContain("FPreviewCard", played);
                Assert.DoesNotContain("spoken:", played);
                phone.Act("back");
                phone.Act("back");

                phone.Act("menu menu_main_users");
                phone.Act("menu menu_New");
                phone.Act("type Name Carol");
                phone.Act("tap Save");
                phone.Act("back");
                phone.Act("tap main_user_choose");
                Assert.Contains("main_user TextView \"Carol\"", phone.Act("choose 1"));
                phone.Act("menu menu_main_preferences");
                phone.Act("pref RestoreDatabase");
                phone.Act("choose 0");
                Assert.Contains("main_user TextView \"Default user\"", phone.Act("menu home"));
                Assert.DoesNotContain("Carol", phone.Act("menu menu_main_users"));
                phone.Act("back");
                phone.Act("tap main_start");
                phone.Act("tap chooseCategory_choose");
                string replayed = phone.Act("tap chooseCard_choose");
                Assert.Contains("notification #1 ", replayed);
                Assert.DoesNotContain("error:", replayed);
                phone.Act("back");
                phone.Act("back");
                phone.Act("menu menu_main_collections");
                Assert.Contains("FCollection_Name TextView \"Default user\"", phone.Act("tap EditMyCollection"));
                phone.Act("back");
                phone.Act("back");
                phone.Act("menu menu_main_history");
                phone.Act("tap SelectToDate");
                phone.Act("date 2099-01-01");
                phone.Act("time 00:00");
                Assert.Contains("Basic 1 | Touch", phone.Act("tap FilterButton"));
                phone.Act("back");
                phone.Act("menu menu_main_preferences");
                phone.Act("pref SlideshowTime 2500");
            }

            Assert.Contains("\"Slideshow time (ms, 0 = off)\" = 2500\n", Phones.Host(storage, "menu menu_main_preferences"));
        }
    }
}

/*
 * Drives the app through its collection screens and checks the results both in the rendered screen
 * text and in the view models. The first test runs on the in-process phone through the static
 * Device driver and reads VMDatabase directly; the second runs a separate host phone twice on one
 * storage folder to check persistence. RowOf turns screen text into row numbers for taps and
 * choices, so each step reads the current screen before choosing. The first test turns paid mode
 * on part way and undoes it in its finally block, so the in-process phone is left unpaid on its
 * main screen.
 */
using System;
using System.IO;
using System.Linq;
using Android.Driver;
using libWPC.ViewModel;
using SylaNia.AppLayer;
using SylaNia.View;
using Xunit;

namespace AppTests
{
    public class CollectionsTests
    {
        /// <summary>The number of the first list row (or dialog item) of the screen showing the text.</summary>
        internal static int RowOf(string screen, string text)
        {
            string line = screen.Split('\n').Select(l => l.Trim()).First(l => (l.StartsWith("row ") || char.IsDigit(l[0])) && l.Contains(text));
            return int.Parse(line.Replace("row ", string.Empty).Split(' ', ':')[0]);
        }

        /// <summary>Categories and cards of the own collection (premium), and a received collection, on the phone of this process.</summary>
        [Fact]
        public void OwnCollectionCategoriesAndCardsAreAddedEditedCopiedAndDeletedAndAReceivedOneIsDeleted()
        {
            // The app's files live under SylaNia in this storage root; the test writes its own
            // media file directly at the root.
            string storage = Phones.InProcess();
            // Kept so that results can be checked on the view models themselves, beside what the
            // screen shows.
            VMDatabase db = ((WPCApp)Device.App).MainVM.DatabaseVM;
            // This image in the collection folder is picked for every image button; the test never
            // writes it.
            string picture = Path.Combine(storage, "SylaNia", "MyCollection", "Basic1.jpg");
            string song = Path.Combine(storage, "t2-song.mp3");
            File.WriteAllText(song, "la la");
            try
            {
                Device.Menu("menu_main_collections");
                Device.Tap("EditMyCollection");
                Device.Tap("FCollection_Categories");
                Device.Menu("ConfigureCategoriesMenu_AddCategory");
                // While unpaid, adding a category only opens the premium dialog and the configure
                // activity stays on top. Once paid mode is on, the same menu opens the category
                // editor.
                Assert.Contains("dialog \"Go premium\"", Device.Screen());
                Assert.IsType<FConfigure>(Device.CurrentActivity);
                Device.Back();
                Phones.SetPaid(true);

                Device.Menu("ConfigureCategoriesMenu_AddCategory");
                Device.Type("FEditCategory_Name", "T2 Toys");
                Device.Tap("FEditCategory_SelectImage");
                Device.Pick(picture);
                Device.Tap("FEditCategory_AssociateCards");
                // In the associate dialog, choosing a row toggles that card; here it turns Basic 2
                // on.
                Device.Choose(RowOf(Device.Screen(), "\"Basic 2\""));
                Device.Back();
                Device.Tap("FEditCategory_Save");
                VMCategory toys = db.OwnCategories.Single(x => x.Name == "T2 Toys");
                // Saving copies the picked image into MyCollection under the name Category_<name>_
                // plus a suffix, and stores it as a file: URI. Stripping the scheme therefore
                // gives a path that must exist.
                Assert.StartsWith("file://" + Path.Combine(storage, "SylaNia", "MyCollection", "Category_T2 Toys_"), toys.Image);
                Assert.True(File.Exists(toys.Image.Substring("file://".Length)));
                Assert.Equal(new[] { "Basic 2" }, toys.AssociatedCards.Select(x => x.Name));
                Assert.Contains(": T2 Toys", Device.Screen());

                Device.Swipe("configure_pager", 1);
                Device.Menu("ConfigureCardsMenu_AddCard");
                Device.Type("text_Name", "T2 Ball");
                Device.Type("text_Message", "Catch");
                Device.Tap("button_Image");
                Device.Pick(picture);
                Device.Tap("button_SelectMedia");
                // Dialog item 3 opens the file list (FFileList), where the song written above is
                // picked. As the check below shows, the card's media is the song's own path, not a
                // copy.
                Device.Choose(3);
                Assert.IsType<FFileList>(Device.CurrentActivity);
                Device.TapRow("FileListFragment", RowOf(Device.Screen(), "t2-song.mp3"));
                Device.Tap("button_Associate");
                Device.Choose(RowOf(Device.Screen(), "\"T2 Toys\""));
                Device.Back();
                Device.Tap("button_Save");
                VMCard ball = db.OwnCards.Single(x => x.Name == "T2 Ball");
                Assert.Equal("Catch", ball.Message);
                Assert.Equal("file://" + song, ball.Media);
                Assert.True(File.Exists(ball.Image.Substring("file://".Length)));
                Assert.Equal(new[] { "T2 Toys" }, ball.AssociatedCategories.Select(x => x.Name));
                // The friend's collection is a snapshot of the own collection taken at this point.
                // It therefore keeps the names T2 Toys and T2 Ball through the later renames and
                // deletes.
                string received = Path.Combine(storage, "SylaNia", "Received", "T2 Friend");
                Directory.CreateDirectory(received);
                // As the Bluetooth and network receivers do with a collection sent by a friend.
                db.ImportSerializedCollection("T2 Friend", received, db.SerializeOwnCollection());

                Device.LongRow("FrConfigureCards_Cards", RowOf(Device.Screen(), ": T2 Ball"));
                // In the long-press menu, item 0 modifies, 1 deletes and 2 copies, as the asserts
                // after each choice show.
                Device.Choose(0);
                Device.Type("text_Name", "T2 Big ball");
                // An empty media rate makes saving fail with a toast and leaves the name
                // untouched. After 1 is filled in, the same edit saves onto the same VMCard
                // object.
                Device.Type("text_MediaRate", "");
                Device.Tap("button_Save");
                Assert.Contains("toast: Unable to save the card", Device.Screen());
                Assert.Equal("T2 Ball", ball.Name);
                Device.Type("text_MediaRate", "1");
                Device.Tap("button_Save");
                Assert.Equal("T2 Big ball", ball.Name);
                Device.LongRow("FrConfigureCards_Cards", RowOf(Device.Screen(), ": T2 Big ball"));
                Device.Choose(2);
                Assert.Contains("toast: Card copied", Device.Screen());
                // The copy is named with the _copy suffix and keeps the original's media path.
                Assert.Equal("file://" + song, db.OwnCards.Single(x => x.Name == "T2 Big ball_copy").Media);
                // A name with a path separator and a new image: the image is saved in the collection folder.
                Device.LongRow("FrConfigureCards_Cards", RowOf(Device.Screen(), ": T2 Big ball_copy"));
                Device.Choose(0);
                Device.Type("text_Name", "T2 Big/ball");
                Device.Tap("button_Image");
                Device.Pick(picture);
                Device.Tap("button_Save");
                string slashImage = db.OwnCards.Single(x => x.Name == "T2 Big/ball").Image;
                // The prefix Card_T2 Big_ball_ shows that the slash in the name becomes an
                // underscore in the file name.
                Assert.StartsWith("file://" + Path.Combine(storage, "SylaNia", "MyCollection", "Card_T2 Big_ball_"), slashImage);
                Assert.True(File.Exists(slashImage.Substring("file://".Length)));

                Device.Swipe("configure_pager", 0);
                Device.TapRow("FrConfigureCategories_Categories", RowOf(Device.Screen(), ": T2 Toys"));
                // Copy makes T2 Toys_copy, while Modify edits the original: the toys object itself
                // is renamed to T2 Games.
                Device.Menu("EditCategoryMenu_Copy");
                Assert.Contains("toast: Category copied", Device.Screen());
                Device.Menu("EditCategoryMenu_Modify");
                Device.Type("FEditCategory_Name", "T2 Games");
                Device.Tap("FEditCategory_AssociateCards");
                // Choosing Basic 2 again toggles it off. The category then holds only the card
                // associated from the card editor, now named T2 Big ball.
                Device.Choose(RowOf(Device.Screen(), "\"Basic 2\""));
                Device.Back();
                Device.Tap("FEditCategory_Save");
                Assert.Equal("T2 Games", toys.Name);
                Assert.Equal(new[] { "T2 Big ball" }, toys.AssociatedCards.Select(x => x.Name));

                Device.LongRow("FrConfigureCategories_Categories", RowOf(Device.Screen(), ": T2 Games"));
                Device.Choose(1);
                Assert.DoesNotContain(db.OwnCategories, x => x.Name == "T2 Games");
                // Deleting the category puts its only card back into the user's Uncategorized
                // category.
                Assert.Equal(new[] { db.CurrentUser.Uncategorized.Name }, ball.AssociatedCategories.Select(x => x.Name));
                Device.LongRow("FrConfigureCategories_Categories", RowOf(Device.Screen(), ": T2 Toys_copy"));
                Device.Choose(0);
                Device.Type("FEditCategory_Name", "T2 Toys/copy");
                Device.Tap("FEditCategory_SelectImage");
                Device.Pick(picture);
                Device.Tap("FEditCategory_Save");
                slashImage = db.OwnCategories.Single(x => x.Name == "T2 Toys/copy").Image;
                Assert.StartsWith("file://" + Path.Combine(storage, "SylaNia", "MyCollection", "Category_T2 Toys_copy_"), slashImage);
                Assert.True(File.Exists(slashImage.Substring("file://".Length)));
                Device.LongRow("FrConfigureCategories_Categories", RowOf(Device.Screen(), ": T2 Toys/copy"));
                Device.Choose(1);
                Device.Swipe("configure_pager", 1);
                Device.LongRow("FrConfigureCards_Cards", RowOf(Device.Screen(), ": T2 Big/ball"));
                // This deletes T2 Big/ball. The next steps delete T2 Big ball from its own view,
                // leaving no card whose name starts with T2.
                Device.Choose(1);
                Device.TapRow("FrConfigureCards_Cards", RowOf(Device.Screen(), ": T2 Big ball"));
                Device.Menu("menu_Delete");
                string cards = Device.Screen();
                Assert.DoesNotContain("T2 ", cards);
                Assert.DoesNotContain(db.OwnCards, x => x.Name.StartsWith("T2 "));
                Device.Back();
                Device.Back();

                string collections = Device.Screen();
                // The received T2 Friend collection is listed now. Its categories open without the
                // add menu and still hold T2 Toys from the snapshot.
                Device.TapRow("Collections", RowOf(collections, "T2 Friend"));
                Device.Tap("FCollection_Categories");
                string friend = Device.Screen();
                Assert.Contains("activity FConfigure \"Collection T2 Friend\"", friend);
                Assert.Contains(": T2 Toys", friend);
                Assert.DoesNotContain("ConfigureCategoriesMenu_AddCategory", friend);
                Device.Back();
                Device.Back();
                // The row number comes from the screen captured before the friend's collection was
                // opened; nothing was added to or removed from that list in between.
                Device.LongRow("Collections", RowOf(collections, "T2 Friend"));
                // Item 0 here deletes the received collection, removing it from the screen and
                // from db.Collections.
                Device.Choose(0);
                Assert.DoesNotContain("T2 Friend", Device.Screen());
                Assert.DoesNotContain(db.Collections, x => x.Owner == "T2 Friend");
            }
            finally
            {
                // Runs even when an assert fails, so paid mode is cleared and the app goes back to
                // its main screen.
                Phones.SetPaid(false);
                Phones.ToMain();
            }
        }

        /// <summary>Tags bound to the NFC tag read while binding, rebound by long press and from the tag's view (to another source too), kept, unbound.</summary>
        [Fact]
        public void TagsAreBoundToTheTagReadWhileBindingReboundKeptAndUnbound()
        {
            // A fresh storage folder; the second HostPhone reopens it to check that the binding
            // was saved.
            string storage = Phones.NewStorage();
            using (var phone = new HostPhone(storage))
            {
                phone.Do("menu menu_main_collections");
                phone.Do("tap EditMyCollection");
                phone.Do("tap FCollection_Tags");
                phone.Do("menu ConfigureTagsMenu_BindTag");
                // A tag read while the bind screen is open fills the code field. The code shown is
                // the tag's bytes in reverse order: 11 22 33 44 gives 44332211.
                Assert.Contains("text_TagCode TextView \"44332211\"", phone.Do("nfc 11223344"));
                phone.Do("select list_Cards 2");
                Assert.Contains("row 0: 44332211 | Basic 3 | Internal", phone.Do("tap button_Bind"));

                phone.Do("long FrConfigureTags_Tags 0");
                // Long-press item 0 rebinds. The new tag replaces the old row, so there is still
                // only one row.
                phone.Do("choose 0");
                Assert.Contains("text_TagCode TextView \"88776655\"", phone.Do("nfc 55667788"));
                phone.Do("select list_Cards 0");
                string rebound = phone.Do("tap button_Bind");
                Assert.Contains("row 0: 88776655 | Basic 1 | Internal", rebound);
                Assert.DoesNotContain("row 1:", rebound);

                phone.Do("tap FrConfigureTags_Tags 0");
                phone.Do("menu menu_Edit");
                // From the tag's own view, Edit followed by a new read moves the binding to that
                // tag and keeps the card Basic 1.
                Assert.Contains("text_TagCode TextView \"CCBBAA99\"", phone.Do("nfc 99AABBCC"));
                Assert.Contains("row 0: CCBBAA99 | Basic 1 | Internal", phone.Do("tap button_Bind"));

                phone.Do("tap FrConfigureTags_Tags 0");
                phone.Do("menu menu_Edit");
                phone.Do("select list_Cards 3");
                // Without a new read, the same tag is rebound to Basic 4 with source item 0, which
                // is listed as All.
                phone.Do("select list_TagSources 0");
                string otherSource = phone.Do("tap button_Bind");
                Assert.Contains("row 0: CCBBAA99 | Basic 4 | All", otherSource);
                Assert.DoesNotContain("row 1:", otherSource);
                phone.Do("back");
                phone.Do("back");
                phone.Do("back");
                // Back on the main screen, reading the tag opens the preview of Basic 4.
                Assert.Contains("activity FPreviewCard \"Basic 4\"", phone.Do("nfc 99AABBCC"));
            }
            using (var phone = new HostPhone(storage))
            {
                phone.Do("menu menu_main_collections");
                phone.Do("tap EditMyCollection");
                Assert.Contains("row 0: CCBBAA99 | Basic 4 | All", phone.Do("tap FCollection_Tags"));
                phone.Do("long FrConfigureTags_Tags 0");
                // After the restart the binding is still listed; long-press item 1 removes it.
                Assert.DoesNotContain("row 0:", phone.Do("choose 1"));
            }
        }
    }
}

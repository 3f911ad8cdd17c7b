/*
 * Checks how the app starts. The first start in this process creates the app folder, the database
 * and default files, and shows the default user. A second host start on the same folder reuses
 * them. The assembly attribute turns off parallel test runs, since the tests share the static
 * Device and the app in this process.
 */
using System;
using System.IO;
using System.Linq;
using Android.Driver;
using SylaNia.AppLayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTests
{
    public class StartTests
    {
        /// <summary>The app in this process, as the host starts it (one start per process).</summary>
        [Fact]
        public void FirstStartCreatesTheAppFolderInitializesAndShowsTheCurrentUser()
        {
            string storage = Phones.InProcess();

            Assert.Contains("activity FMain", Phones.FirstScreen);
            Assert.Contains("main_user TextView \"Default user\"", Phones.FirstScreen);
            string app = Path.Combine(storage, "SylaNia");
            // The start created the database and the Basic1 picture in the MyCollection folder.
            Assert.True(File.Exists(Path.Combine(app, "Database", "WPC.db")));
            Assert.True(File.Exists(Path.Combine(app, "MyCollection", "Basic1.jpg")));
            var wpcApp = (WPCApp)Device.App;
            // The app's service must be a ControllerService, with no database update pending.
            Assert.IsType<ControllerService>(wpcApp.Service);
            var main = wpcApp.MainVM;
            Assert.False(main.DBNeedsUpdate);
            Assert.Contains("Tutorial", main.DatabaseVM.OwnCategories.Select(x => x.Name));

            // The user is added through the view model, and the picker must list it at once.
            main.DatabaseVM.AddUser("Anna", DateTime.Now, "", "", "");
            Device.Tap("main_user_choose");
            string users = Device.Screen();
            Assert.Contains("\"Anna\"", users);
            // Picks the entry by the index printed before its name, not by a fixed position.
            Device.Choose(int.Parse(users.Split('\n').First(l => l.Contains("\"Anna\"")).Trim().Split(' ')[0]));
            Assert.Contains("main_user TextView \"Anna\"", Device.Screen());
        }

        /// <summary>The README's start command, twice on the same folder.</summary>
        [Fact]
        public void ASecondStartReusesTheDatabaseAndFiles()
        {
            string storage = Phones.NewStorage();
            // The first run adds a user without choosing it, so the current user stays the
            // default.
            string first = Phones.Host(storage, "menu menu_main_users", "menu menu_New", "type Name Anna", "tap Save", "back", "back");
            Assert.Contains("main_user TextView \"Default user\"", first);
            // Overwrites a default file to show that the second start does not copy it again.
            File.WriteAllText(Path.Combine(storage, "SylaNia", "MyCollection", "Basic1.jpg"), "kept");

            string second = Phones.Host(storage, "tap main_user_choose");

            // The second start lists both users, the default at 0 and the added one at 1, from the
            // reused database.
            Assert.Contains("0 \"Default user\"", second);
            Assert.Contains("1 \"Anna\"", second);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(storage, "SylaNia", "MyCollection", "Basic1.jpg")));
            Assert.DoesNotContain("! ", second);
        }
    }
}

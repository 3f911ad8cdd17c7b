using System;
using System.Diagnostics;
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
        private static string NewStorage()
        {
            string storage = Path.Combine(Path.GetTempPath(), "sylania-apptests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            return storage;
        }

        /// <summary>The app in this process, as the host starts it (one start per process).</summary>
        [Fact]
        public void A1_FirstStartCreatesTheAppFolderInitializesAndShowsTheCurrentUser()
        {
            string storage = NewStorage();
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", storage);
            Environment.SetEnvironmentVariable("FIREBASE_DIR", Path.Combine(storage, "firebase"));
            Environment.SetEnvironmentVariable("FCM_URL", "http://127.0.0.1:9/");

            Device.Start(typeof(WPCApp).Assembly);
            Device.Launch();

            Assert.Contains("activity FMain", Device.Screen());
            Assert.Contains("main_user TextView \"Default user\"", Device.Screen());
            string app = Path.Combine(storage, "SylaNia");
            Assert.True(File.Exists(Path.Combine(app, "Database", "WPC.db")));
            Assert.True(File.Exists(Path.Combine(app, "MyCollection", "Basic1.jpg")));
            var wpcApp = (WPCApp)Device.App;
            Assert.IsType<ControllerService>(wpcApp.Service);
            Assert.False(wpcApp.FireClient.IsUserAuthenticated);
            var main = wpcApp.MainVM;
            Assert.False(main.DBNeedsUpdate);
            Assert.Equal(new[] { "Basic", "Tutorial" }, main.DatabaseVM.OwnCategories.Select(x => x.Name));
            Assert.DoesNotContain("menu_main_connections_devices", Device.Screen());

            main.DatabaseVM.AddUser("Anna", DateTime.Now, "", "", "");
            Device.Tap("main_user_choose");
            Assert.Contains("1 \"Anna\"", Device.Screen());
            Device.Choose(1);
            Assert.Contains("main_user TextView \"Anna\"", Device.Screen());
            Assert.Empty(Device.Errors);
        }

        /// <summary>The README's start command, twice on the same folder.</summary>
        [Fact]
        public void A1_ASecondStartReusesTheDatabaseAndFiles()
        {
            string storage = NewStorage();
            string first = Host(storage, "menu menu_main_users", "menu menu_New", "type Name Anna", "tap Save", "back", "back");
            Assert.Contains("main_user TextView \"Default user\"", first);
            File.WriteAllText(Path.Combine(storage, "SylaNia", "MyCollection", "Basic1.jpg"), "kept");

            string second = Host(storage, "tap main_user_choose");

            Assert.Contains("0 \"Default user\"", second);
            Assert.Contains("1 \"Anna\"", second);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(storage, "SylaNia", "MyCollection", "Basic1.jpg")));
            Assert.DoesNotContain("! ", second);
        }

        private static string Host(string storage, params string[] actions)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll") + "\" \"" + storage + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["FCM_URL"] = "http://127.0.0.1:9/";
            start.Environment["FIREBASE_DIR"] = Path.Combine(storage, "firebase");
            using (var host = Process.Start(start))
            {
                foreach (string action in actions)
                    host.StandardInput.WriteLine(action);
                host.StandardInput.WriteLine("quit");
                string output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000));
                return output;
            }
        }
    }
}

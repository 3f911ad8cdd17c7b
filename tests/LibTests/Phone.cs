/*
 * Gives each test its own phone: a new temporary storage folder named by a GUID, with
 * EXTERNAL_STORAGE pointed at it, a copy of the seed WPC.db from the test output folder, and a
 * VMMain opened on that copy with a current user set. Start must run before Open, because Open
 * reads DbFile, which is built from the static Storage that Start sets. That shared static state
 * is why the assembly turns off parallel tests. WaitFor polls a condition until it holds or a
 * timeout passes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using libWPC.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LibTests
{
    /// <summary>
    /// One phone for a test: a fresh storage folder with a copy of the seed database, opened the
    /// way WPCApp.Initialize opens it.
    /// </summary>
    internal static class Phone
    {
        public const string Address = "00:11:22:33:44:55";

        public static string Storage { get; private set; }
        public static string DbFile { get { return Path.Combine(Storage, "WPC.db"); } }

        public static VMMain Start(string bluetooth = null)
        {
            // The "N" format gives 32 hex digits without hyphens, so each Start gets an empty
            // folder and no two tests share a database.
            Storage = Path.Combine(Path.GetTempPath(), "sylania-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Storage);
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Storage);
            // An empty string still writes an empty bluetooth.txt; only null skips the file.
            if (bluetooth != null)
                File.WriteAllText(Path.Combine(Storage, "bluetooth.txt"), bluetooth);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "WPC.db"), DbFile);
            return Open();
        }

        public static VMMain Open()
        {
            var main = new VMMain(DbFile);
            // The flag is read once, before the calls below, and that one value goes both to
            // SetBasicCardsValues and to the UpdateDBVersion choice.
            bool update = main.DBNeedsUpdate;
            main.ApplyCurrentLanguage();
            main.SetBasicCardsValues("Basic", "file:///Basic.jpg",
                new[] { "Basic 1", "Basic 2" }, new[] { "Yes", "No" }, new[] { "file:///Basic1.jpg", "file:///Basic2.jpg" },
                "Tutorial", "file:///Tutorial.png",
                new[] { "Tutorial 0" }, new[] { "Start here" }, new[] { "file:///Tutorial0.png" }, new[] { "https://example.org/t0" },
                update);
            if (update)
                main.UpdateDBVersion();
            // A user is added only when none exist, so reopening an existing database does not add
            // a second one.
            if (!main.DatabaseVM.Users.Any())
                main.DatabaseVM.AddUser("Default user", DateTime.Now, string.Empty, string.Empty, string.Empty);
            main.DatabaseVM.CurrentUser = main.DatabaseVM.Users.First();
            return main;
        }

        /// <summary>Waits until the condition holds, failing after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                // The condition is checked before the deadline, so a zero timeout still passes if
                // the condition already holds. The default of 15000 ms with 50 ms sleeps allows
                // about 300 checks.
                Assert.True(DateTime.Now < end, "condition not met in time");
                Thread.Sleep(50);
            }
        }
    }
}

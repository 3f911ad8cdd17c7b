// The host example: it does the part of Android in running the app and no more. It sets the
// external-storage folder (first argument, else the variable EXTERNAL_STORAGE, else ./storage),
// creates the app's [Application] class, runs OnCreate, starts the MainLauncher activity, then reads
// user actions from standard input, one a line, and prints the screen after each (see Usage);
// quit or the end of the input ends the process.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Driver;

namespace AndroidHost
{
    /// <summary>
    /// Input lines run one at a time: blank lines and lines that start with # are skipped silently,
    /// quit stops reading, and any other line is echoed after "&gt; ", passed to Act and followed
    /// by the screen, which is printed even after an error or the usage text.
    /// </summary>
    public static class Program
    {
        private const string Usage =
@"actions: screen | tap <id> | tap <listId> <row> | long <listId> <row> | long <id> | type <id|dialog> <text>
  | check <id> | select <spinnerId> <pos> | swipe <pagerId> <page> | menu <itemId|home> | choose <n>
  | button positive|negative|neutral | date <yyyy-MM-dd> | time <HH:mm> | pick <file> | pref <key> [value]
  | back | nfc <hex> | notification <id> | boot | wait <ms> | quit";

        public static int Main(string[] args)
        {
            string storage = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "storage";
            Directory.CreateDirectory(storage);
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Path.GetFullPath(storage));

            Device.Start(Assembly.Load("SylaNia"));
            Device.Launch();
            Console.WriteLine(Device.Screen());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "quit")
                    break;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    if (!Act(words))
                        Console.WriteLine(Usage);
                }
                catch (Exception ex) when (ex is DeviceException || ex is AppCrashException || ex is FormatException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("! " + ex.Message);
                }
                Console.WriteLine(Device.Screen());
            }
            // The app's threads (readers, scouting, listener) are not background threads: end them too.
            Environment.Exit(0);
            return 0;
        }

        private static bool Act(string[] words)
        {
            switch (words[0])
            {
                case "screen":
                    return true;
                case "tap":
                    if (words.Length > 2) Device.TapRow(words[1], int.Parse(words[2])); else Device.Tap(words.Length > 1 ? words[1] : null);
                    return true;
                case "long":
                    if (words.Length > 2) Device.LongRow(words[1], int.Parse(words[2])); else Device.LongTap(words[1]);
                    return true;
                case "type":
                    Device.Type(words[1] == "dialog" ? null : words[1], string.Join(" ", words.Skip(2)));
                    return true;
                case "check":
                    Device.Check(words[1]);
                    return true;
                case "select":
                    Device.Select(words[1], int.Parse(words[2]));
                    return true;
                case "swipe":
                    Device.Swipe(words[1], int.Parse(words[2]));
                    return true;
                case "menu":
                    Device.Menu(words[1]);
                    return true;
                case "choose":
                    Device.Choose(int.Parse(words[1]));
                    return true;
                case "button":
                    Device.Button(words[1]);
                    return true;
                case "date":
                    Device.Date(DateTime.ParseExact(words[1], "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    return true;
                case "time":
                    DateTime time = DateTime.ParseExact(words[1], "HH:mm", CultureInfo.InvariantCulture);
                    Device.Time(time.Hour, time.Minute);
                    return true;
                case "pick":
                    Device.Pick(Path.GetFullPath(string.Join(" ", words.Skip(1))));
                    return true;
                case "pref":
                    Device.Pref(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
                    return true;
                case "back":
                    Device.Back();
                    return true;
                case "nfc":
                    Device.Nfc(Convert.FromHexString(words[1]));
                    return true;
                case "notification":
                    Device.OpenNotification(int.Parse(words[1]));
                    return true;
                case "boot":
                    Device.Broadcast(Android.Content.Intent.ActionBootCompleted);
                    return true;
                case "wait":
                    Device.Wait(int.Parse(words[1]));
                    return true;
                default:
                    return false;
            }
        }
    }
}

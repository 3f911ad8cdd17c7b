// Test helper: the phones the app tests drive. The phone of this process (Android.Driver.Device) is
// started once and shared by the tests that need it; host-example processes (stubs/AndroidHost)
// are phones on their own storage folders, driven line by line.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Driver;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using SylaNia.AppLayer;
using SylaNia.View;
using Xunit;

namespace AppTests
{
    internal static class Phones
    {
        private static string _storage;

        /// <summary>The screen of this process's phone when it had started.</summary>
        public static string FirstScreen { get; private set; }

        public static string NewStorage()
        {
            string storage = Path.Combine(Path.GetTempPath(), "sylania-apptests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            return storage;
        }

        /// <summary>The storage folder of this process's phone, started at the first call.</summary>
        public static string InProcess()
        {
            if (_storage == null)
            {
                _storage = NewStorage();
                Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", _storage);
                Environment.SetEnvironmentVariable("FIREBASE_DIR", Path.Combine(_storage, "firebase"));
                Device.Start(typeof(WPCApp).Assembly);
                Device.Launch();
                FirstScreen = Device.Screen();
            }
            return _storage;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Makes the phone of this process paid or unpaid (the test's own purchase), as the store answers at the app's start.</summary>
        public static void SetPaid(bool paid)
        {
            if (paid)
                InAppBillingStandIn.AddPurchaseForTest(WPCApp.PremiumProduct.premium99.ToString(), ItemType.InAppPurchase);
            else
                InAppBillingStandIn.ClearPurchasesForTest();
            ((WPCApp)Device.App).CheckPremiumPurchase().GetAwaiter().GetResult();
        }

        /// <summary>Back on the main screen with no dialog open.</summary>
        public static void ToMain()
        {
            for (int i = 0; i < 10 && !(Device.CurrentActivity is FMain && Device.OpenDialog == null); i++)
            {
                if (Device.OpenDialog != null && Device.Screen().Contains("Layout_Close"))
                    Device.Tap("Layout_Close");
                else if (Device.OpenDialog != null && Device.Screen().Contains("neutral \"OK\""))
                    Device.Button("neutral");
                else
                    Device.Back();
            }
        }

        /// <summary>The host example on the storage folder, given the actions and then quit; its whole output.</summary>
        public static string Host(string storage, params string[] actions)
        {
            using (var phone = new HostPhone(storage))
            {
                foreach (string action in actions)
                    phone.Do(action);
                return phone.Output;
            }
        }
    }

    /// <summary>A host-example process: a phone on its own storage folder.</summary>
    internal sealed class HostPhone : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public HostPhone(string storage, string firebase = null)
        {
            Storage = storage;
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll") + "\" \"" + storage + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["FIREBASE_DIR"] = firebase ?? Path.Combine(storage, "firebase");
            start.Environment.Remove("FCM_URL");
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                    _output.AppendLine(e.Data);
            };
            _process.BeginOutputReadLine();
        }

        public string Storage { get; }

        public string Output
        {
            get
            {
                lock (_output)
                    return _output.ToString();
            }
        }

        /// <summary>Does the action; returns the screens printed after it (for it and for a following "wait 0").</summary>
        public string Do(string action)
        {
            int from = Output.Length;
            _process.StandardInput.WriteLine(action);
            _process.StandardInput.WriteLine("wait 0");
            string printed = null;
            SpinWait.SpinUntil(() =>
            {
                string output = Output;
                int start = output.IndexOf("> " + action.Trim(), from, StringComparison.Ordinal);
                int wait = start < 0 ? -1 : output.IndexOf("> wait 0", start, StringComparison.Ordinal);
                int end = wait < 0 ? -1 : output.IndexOf(Environment.NewLine + Environment.NewLine, wait, StringComparison.Ordinal);
                if (end < 0)
                    return false;
                printed = output.Substring(start, end - start);
                return true;
            }, 60000);
            Assert.True(printed != null, "the host did not answer " + action + ":\n" + Output.Substring(from));
            return printed;
        }

        /// <summary>Waits (letting the phone run, and doing the other work given meanwhile) until the screen shows the text; returns what was printed meanwhile.</summary>
        public string Until(string text, int timeoutMs = 20000, Action meanwhile = null)
        {
            var printed = new StringBuilder();
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            do
            {
                meanwhile?.Invoke();
                printed.Append(Do("wait 100"));
                if (printed.ToString().Contains(text))
                    return printed.ToString();
            }
            while (DateTime.UtcNow < end);
            Assert.Fail("\"" + text + "\" did not show:\n" + printed);
            return null;
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.WriteLine("quit");
                _process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!_process.WaitForExit(20000))
                _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}

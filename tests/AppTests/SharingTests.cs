/*
 * Sends a card collection from phone A, the app in this process, to phone B, a separate host
 * phone. The first test sends over Bluetooth and the second through registered network contacts. A
 * is driven with the static Device and waited on with Until, while the HostPhone overload of Until
 * keeps pumping A as B works, so both ends make progress. The helpers at the bottom chain into the
 * sending flow: SendTo, then Request, then AcceptAndOpen. A is shared by every test in the
 * process, so each test undoes what it changed on A (paid state, associated devices, output
 * manager, cards, files) in its finally block.
 */
using System;
using System.IO;
using System.Linq;
using Android.Driver;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using SylaNia.AppLayer;
using SylaNia.View;
using Xunit;

namespace AppTests
{
    public class SharingTests
    {
        /// <summary>Phone A (this process) sends its collection over Bluetooth to phone B (a host), which denies from the main screen, then accepts from the collections screen.</summary>
        [Fact]
        public void ACollectionSentOverBluetoothIsDeniedNamingTheReceiverThenAcceptedWithItsFiles()
        {
            string storage = Phones.InProcess();
            var app = (WPCApp)Device.App;
            string bStorage = Phones.NewStorage();
            // Two free ports, one per phone, written into both bluetooth.txt files.
            int portA = Phones.FreePort(), portB = Phones.FreePort();
            string bluetooth = Path.Combine(storage, "bluetooth.txt");
            // Each phone's file lists itself first and the other phone second, each with its port
            // and name.
            File.WriteAllText(bluetooth, "AA:07:00:00:00:0A " + portA + " PhoneA\nBB:07:00:00:00:0B " + portB + " PhoneB\n");
            File.WriteAllText(Path.Combine(bStorage, "bluetooth.txt"), "BB:07:00:00:00:0B " + portB + " PhoneB\nAA:07:00:00:00:0A " + portA + " PhoneA\n");
            // 30000 bytes, where each is its index times 7 cut to a byte: index 37 gives 259,
            // stored as 3. The file received on B must match it byte for byte.
            byte[] picture = Enumerable.Range(0, 30000).Select(x => (byte)(x * 7)).ToArray();
            var kiwi = AddPictureCard("Kiwi", "kiwi.jpg", picture);
            try
            {
                using (var b = new HostPhone(bStorage))
                {
                    // A associates B as an output device and switches its connections on; B then
                    // adds A from its own dialog and switches on too.
                    Device.Menu("menu_main_connections");
                    Device.Swipe("pager", 1);
                    Device.Menu("AddMnu");
                    ChooseItem("PhoneB");
                    SwitchOn();
                    b.Do("menu menu_main_connections");
                    b.Do("menu AddMnu");
                    b.Do("choose 0");
                    b.Do("menu SwitchConnectionsMnu");
                    // Both screens must list the other phone as connected before anything is sent.
                    Until(b, "PhoneA | Mobile Phone | blue | Connected");
                    Until("PhoneB | Mobile Phone | blue | Connected");
                    Phones.ToMain();

                    Device.Menu("menu_main_collections");
                    // Sending needs premium, so the first attempt opens the premium prompt.
                    Device.LongTap("EditMyCollection");
                    Device.Choose(0);
                    Assert.Contains("This function needs the premium version.", Device.Screen());
                    Device.Button("positive");
                    // Registers a purchase for premium99 before the tap, so the premium screen
                    // reports the version as active.
                    InAppBillingStandIn.AddPurchaseForTest("premium99", ItemType.InAppPurchase);
                    Device.Tap("premium99");
                    Assert.Contains("Premium version active", Device.Screen());
                    Device.Button("neutral");
                    Device.Back();

                    // B goes back to its main screen, where the request arrives as a notification.
                    Assert.Contains("activity FMain", b.Do("back"));
                    Request(b, "PhoneB", "PhoneA");
                    b.Do("button negative");
                    // Reads the final message before closing, since closing removes that layout;
                    // the message must name B as the phone that denied.
                    string denied = Line(Until("Transfer failed"), "Layout_FinalMessage");
                    Device.Tap("Layout_Close");
                    Assert.Equal("Layout_FinalMessage TextView \"Transfer failed: PhoneB denied the sharing\"", denied);

                    Request(b, "PhoneB", "PhoneA");
                    AcceptAndOpen(b, "PhoneA", "Kiwi");
                    // Received files are stored under a folder named after the sender.
                    string received = Path.Combine(bStorage, "SylaNia", "Received", "PhoneA");
                    Assert.Equal(picture, File.ReadAllBytes(Path.Combine(received, "kiwi.jpg")));
                }
            }
            finally
            {
                // Undoes A's changes even when an assert failed: paid state, B's association, the
                // output manager, the card and the bluetooth file.
                Phones.SetPaid(false);
                var devices = app.MainVM.DevicesVM;
                // ToList copies the matches first, so removing devices does not change the
                // sequence being enumerated.
                foreach (var device in devices.AssociatedOutputDevices.Where(x => x.Name == "PhoneB").ToList())
                    devices.RemoveAssociatedDeviceFromOutput(device);
                app.SwitchOutputManager(false);
                app.MainVM.DatabaseVM.DelCard(kiwi);
                File.Delete(bluetooth);
                Phones.ToMain();
            }
        }

        /// <summary>Phone A (this process) and phone B (a host) register, find each other as contacts, then a card and a collection go from A to B.</summary>
        [Fact]
        public void NetworkContactsRegisterFindEachOtherPlayACardAndShareACollection()
        {
            string storage = Phones.InProcess();
            var app = (WPCApp)Device.App;
            string contacts = Path.Combine(storage, "contacts.txt");
            // The contacts file may already exist on A. Its text is kept so the finally block can
            // put it back, or delete the file when there was none.
            string oldContacts = File.Exists(contacts) ? File.ReadAllText(contacts) : null;
            // A may already be signed in from an earlier test in this process, and only then is
            // its registration skipped.
            bool registered = app.FireClient.IsUserAuthenticated;
            byte[] picture = Enumerable.Range(0, 20000).Select(x => (byte)(x * 3)).ToArray();
            var fig = AddPictureCard("Fig", "fig.jpg", picture);
            try
            {
                using (var b = new HostPhone(Phones.NewStorage(), Path.Combine(storage, "firebase")))
                {
                    b.Do("menu menu_main_connections");
                    // B's first prompt says its number is not registered; it then registers with a
                    // number and a verification code.
                    Assert.Contains("Your phone number is not registered", b.Do("menu CheckRegisteredUsersMnu"));
                    b.Do("button positive");
                    b.Do("type dialog +393331010002");
                    b.Do("button positive");
                    b.Do("type dialog 123456");
                    Assert.Contains("Phone number verified", b.Do("button positive"));
                    b.Do("button neutral");

                    Device.Menu("menu_main_connections");
                    Device.Swipe("pager", 1);
                    if (!registered)
                    {
                        Device.Menu("CheckRegisteredUsersMnu");
                        Device.Button("positive");
                        Device.Type(null, "+393331010001");
                        Device.Button("positive");
                        Device.Type(null, "123456");
                        Device.Button("positive");
                        Assert.Contains("Phone number verified", Device.Screen());
                        Device.Button("neutral");
                    }
                    // A's registered number goes into B's contacts file, while B's entry is
                    // appended to A's file.
                    string number = app.FireClient.UserPhoneNumber;
                    File.AppendAllText(contacts, "Bea|+393331010002\n");
                    File.WriteAllText(Path.Combine(b.Storage, "contacts.txt"), "Al|" + number + "\n");
                    Device.Menu("CheckRegisteredUsersMnu");
                    ChooseItem("Bea");
                    SwitchOn();
                    b.Do("menu CheckRegisteredUsersMnu");
                    // B's contact list must show A at index 0 before B chooses it.
                    Until(b, "0 \"Al\"");
                    b.Do("choose 0");
                    b.Do("menu SwitchConnectionsMnu");
                    Until(b, "Al | Another Dorvator | blue | Connected");
                    Until("Bea | Another Dorvator | blue | Connected");
                    Phones.ToMain();

                    Device.Tap("main_start");
                    Device.Menu("menu_choosecard_list");
                    Device.TapRow("Categories", 0);
                    // Takes the card name from the "row 0: name | ..." line, so the check on B
                    // does not rely on a fixed card name.
                    string card = Line(Device.Screen(), "row 0:").Substring("row 0: ".Length).Split(" | ")[0];
                    Device.TapRow("Cards", 0);
                    // After keeps only what B printed from its last preview line on, so the card
                    // checked is the one just played on A.
                    Assert.Contains("activity FPreviewCard \"" + card + "\"", After(Until(b, "activity FPreviewCard"), "activity FPreviewCard"));
                    b.Do("back");
                    Phones.ToMain();

                    // Marks A as paid directly, instead of going through the purchase flow of the
                    // Bluetooth test.
                    Phones.SetPaid(true);
                    Request(b, "Bea", "Al");
                    AcceptAndOpen(b, "Al", "Fig");
                    Assert.Equal(picture, File.ReadAllBytes(Path.Combine(b.Storage, "SylaNia", "Received", "Al", "fig.jpg")));
                }
            }
            finally
            {
                Phones.SetPaid(false);
                var devices = app.MainVM.DevicesVM;
                foreach (var device in devices.AssociatedOutputDevices.Where(x => x.Name == "Bea").ToList())
                {
                    devices.RemoveAssociatedDeviceFromOutput(device);
                    // Also removes the contact from the network client, by the device's address.
                    app.FireClient.DelOutputContact(device.Address);
                }
                app.SwitchOutputManager(false);
                if (oldContacts == null)
                    File.Delete(contacts);
                else
                    File.WriteAllText(contacts, oldContacts);
                // Deletes the session file only when this test made the registration, so a session
                // that existed before is kept.
                if (!registered)
                    File.Delete(Path.Combine(storage, ".firebase-session"));
                app.MainVM.DatabaseVM.DelCard(fig);
                Phones.ToMain();
            }
        }

        /// <summary>Adds a card of the current user with its own picture file in the app folder.</summary>
        private static libWPC.ViewModel.VMCard AddPictureCard(string name, string file, byte[] picture)
        {
            // Writes the bytes into the in-process app's MyCollection folder and adds a card whose
            // picture is that file's URL, with no media.
            string path = Path.Combine(Phones.InProcess(), "SylaNia", "MyCollection", file);
            File.WriteAllBytes(path, picture);
            return ((WPCApp)Device.App).MainVM.DatabaseVM.AddCard(name, "I want it", "file://" + path, "", 1, -1, -1, false);
        }

        /// <summary>The trimmed line of the screen that starts with the view id.</summary>
        private static string Line(string screen, string id)
        {
            // Lines are trimmed and must start with the id and a space, so an id does not match a
            // longer id that starts with it; First throws if no line matches.
            return screen.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith(id + " "));
        }

        /// <summary>What a host printed after the line.</summary>
        private static string After(string printed, string line)
        {
            // Uses the last occurrence, so earlier screens with the same line are cut off; a
            // missing line gives index -1, and Substring then throws.
            return printed.Substring(printed.LastIndexOf(line, StringComparison.Ordinal));
        }

        /// <summary>Pumps this process's phone until its screen shows the text; returns the screen.</summary>
        private static string Until(string text, int timeoutMs = 20000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string screen;
            // Reads the screen before checking the time, so a screen that shows the text at the
            // deadline still passes; each miss waits 100 ms on this process's phone.
            while (!(screen = Device.Screen()).Contains(text))
            {
                // The failure message carries the last screen that was read.
                Assert.True(DateTime.UtcNow < end, "\"" + text + "\" did not show:\n" + screen);
                Device.Wait(100);
            }
            return screen;
        }

        /// <summary>Waits until the host phone shows the text, pumping this process's phone meanwhile; returns what the host printed.</summary>
        private static string Until(HostPhone phone, string text, int timeoutMs = 20000)
        {
            // The callback lets A run 50 ms per poll while B is awaited, so A's side of a
            // connection or transfer keeps going.
            return phone.Until(text, timeoutMs, () => Device.Wait(50));
        }

        /// <summary>Chooses the item of the open dialog with this text.</summary>
        private static void ChooseItem(string text)
        {
            // Dialog items print as an index and the quoted text, such as 1 "PhoneB"; the leading
            // number of the line ending in that text is the index chosen.
            string line = Until("\"" + text + "\"").Split('\n').First(l => l.Trim().EndsWith(" \"" + text + "\""));
            Device.Choose(int.Parse(line.Trim().Split(' ')[0]));
        }

        /// <summary>Switches the shown connections side on (when off) and waits for the switch.</summary>
        private static void SwitchOn()
        {
            // The menu item toggles, so it is tapped only while the screen shows it off.
            if (Device.Screen().Contains("SwitchConnectionsMnu \"On/Off\" [PowerConnectionOff]"))
                Device.Menu("SwitchConnectionsMnu");
            Until("SwitchConnectionsMnu \"On/Off\" [PowerConnectionOn]");
        }

        /// <summary>Sends the own collection to the output device; the host phone opens the request from its notification.</summary>
        private static void Request(HostPhone phone, string device, string sender)
        {
            SendTo(device);
            // The request is awaited on B, then B's first notification opens the accept dialog
            // naming the sender.
            Until(phone, sender + " wants to send you a collection");
            Assert.Contains("Accept the collection from " + sender + "?", phone.Do("notification 0"));
        }

        /// <summary>The host phone accepts the open request; once both ends complete, it opens the received collection's cards.</summary>
        private static void AcceptAndOpen(HostPhone phone, string sender, string card)
        {
            phone.Do("button positive");
            // B gets up to 30 s for the transfer, and then A must report completion too.
            Until(phone, "Transfer completed", 30000);
            Until("Transfer completed");
            Device.Tap("Layout_Close");
            // Closing B's dialog shows its received collections, with the sender's collection as
            // row 0.
            Assert.Contains("row 0: " + sender, phone.Do("tap Layout_Close"));
            phone.Do("tap Collections 0");
            Assert.Contains(card, phone.Do("tap FCollection_Cards"));
        }

        /// <summary>Sends the own collection from the collections screen to the named output device.</summary>
        private static void SendTo(string device)
        {
            // The menu is opened only when A is not already on the collections screen.
            if (!(Device.CurrentActivity is FCollections))
                Device.Menu("menu_main_collections");
            Device.LongTap("EditMyCollection");
            // Chooses the first action of the long-tap menu, then the target device from the
            // dialog.
            Device.Choose(0);
            ChooseItem(device);
        }
    }
}

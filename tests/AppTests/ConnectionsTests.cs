/*
 * Tests the connections screens of a host phone against ReaderStandIn readers listening on free
 * local ports. Before the phone starts, each test writes bluetooth.txt into the storage folder
 * with one bonded device per line: address, port and name. The add menu lists those devices, and a
 * wand's line carries the port of its reader. Results that arrive later are awaited with Until
 * rather than read from the reply to Do. The finally blocks stop the readers even when an assert
 * fails.
 */
using System.IO;
using RfidReader;
using Xunit;
using static AppTests.CollectionsTests;

namespace AppTests
{
    public class ConnectionsTests
    {
        /// <summary>
        /// A tag id the wand reports while SetTags holds it; SetTags() with no arguments is called
        /// after each use so that no tag is reported.
        /// </summary>
        private const string Tag = "E200000000000007";

        /// <summary>A host phone with a wand stand-in and a bonded friend: add, remove, switch, status colours, found/lost, a wand tag plays its card, the switches kept after a restart.</summary>
        [Fact]
        public void BondedDevicesAreAddedSwitchedAndRememberedAndAWandTagPlaysItsCard()
        {
            string storage = Phones.NewStorage();
            var wand = new ReaderStandIn(Phones.FreePort(), false);
            wand.Start();
            // The Friend line gets a free port that no reader in this test listens on. Switched
            // on, that device shows red Disconnected instead of connecting.
            File.WriteAllText(Path.Combine(storage, "bluetooth.txt"), "AA:00:00:00:00:09 " + Phones.FreePort() + " Phone\n"
                + "AA:00:00:00:00:01 " + wand.Port + " Wand\nAA:00:00:00:00:02 " + Phones.FreePort() + " Friend\n");
            try
            {
                using (var phone = new HostPhone(storage))
                {
                    phone.Do("menu menu_main_connections");
                    string bonded = phone.Do("menu AddMnu");
                    Assert.Contains("\"Friend\"", bonded);
                    // Once added but before the switch is on, a device shows type Unknown, gray
                    // and Unavailable; the type Wand appears only once it is connected.
                    Assert.Contains("row 0: Wand | Unknown | gray | Unavailable", phone.Do("choose " + RowOf(bonded, "\"Wand\"")));
                    // Switching opens a dialog first; the blue row and the PowerConnectionOn menu
                    // icon appear only later.
                    Assert.Contains("dialog \"Switching the input devices\"", phone.Do("menu SwitchConnectionsMnu"));
                    phone.Until("row 0: Wand | Wand | blue | Connected");
                    Assert.Contains("SwitchConnectionsMnu \"On/Off\" [PowerConnectionOn]", phone.Until("[PowerConnectionOn]"));

                    phone.Do("swipe pager 1");
                    phone.Do("menu AddMnu");
                    Assert.Contains("row 0: Friend | Mobile Phone | gray | Unavailable", phone.Do("choose " + RowOf(bonded, "\"Friend\"")));
                    phone.Do("menu SwitchConnectionsMnu");
                    phone.Until("row 0: Friend | Mobile Phone | red | Disconnected");
                    phone.Until("[PowerConnectionOn]");
                    phone.Do("menu SwitchConnectionsMnu");
                    // Switching off returns the friend to gray Unavailable, and long-press item 0
                    // then removes it.
                    Assert.Contains("row 0: Friend | Mobile Phone | gray | Unavailable", phone.Until("[PowerConnectionOff]"));
                    phone.Do("long DevicesList 0");
                    Assert.DoesNotContain("row 0:", phone.Do("choose 0"));

                    phone.Do("swipe pager 0");
                    wand.Stop();
                    // Stopping the reader must give the disconnect message and a red row. A new
                    // reader on the same port is found again, and the wait ends on the second
                    // device-event notification.
                    Assert.Contains("row 0: Wand | Unknown | red | Disconnected", phone.Until("Wand: Reader device left the network", 40000));
                    wand = new ReaderStandIn(wand.Port, false);
                    wand.Start();
                    Assert.Contains("row 0: Wand | Wand | blue | Connected", phone.Until("Device events: 2 new device events", 40000));

                    // A history notification opened while History is open shows its own filter and resets its counter.
                    phone.Do("nfc 0A0B0C");
                    phone.Do("back");
                    // Notification 1 counts card events and opens History on the Cards filter.
                    // Notification 2 counts device events and opens on Devices, without the NFC
                    // read.
                    Assert.Contains("EventType Button \"Cards\"", phone.Do("notification 1"));
                    wand.Stop();
                    phone.Until("Device events: 3 new device events", 40000);
                    string devices = phone.Do("notification 2");
                    Assert.Contains("EventType Button \"Devices\"", devices);
                    Assert.DoesNotContain("| NFC", devices);
                    Assert.Contains("row 0: Wand | Unknown | red | Disconnected", phone.Do("back"));
                    wand = new ReaderStandIn(wand.Port, false);
                    wand.Start();
                    // Opening the notification restarted its counter, so the next connect is
                    // announced as (1).
                    Assert.Contains("row 0: Wand | Wand | blue | Connected", phone.Until("notification #2 Wand: New Input Device Found (1)", 40000));

                    phone.Do("menu home");
                    phone.Do("menu menu_main_collections");
                    phone.Do("tap EditMyCollection");
                    phone.Do("tap FCollection_Tags");
                    phone.Do("menu ConfigureTagsMenu_BindTag");
                    wand.SetTags(Tag);
                    phone.Until("text_TagCode TextView \"" + Tag + "\"");
                    wand.SetTags();
                    // Source item 2 is External, the source a wand tag is bound with.
                    phone.Do("select list_TagSources 2");
                    phone.Do("select list_Cards 1");
                    Assert.Contains("row 0: " + Tag + " | Basic 2 | External", phone.Do("tap button_Bind"));
                    // With the binding saved, a wand read of the tag plays Basic 2, opening its
                    // preview together with a notification.
                    wand.SetTags(Tag);
                    Assert.Contains("notification #1 Basic 2", phone.Until("activity FPreviewCard \"Basic 2\""));
                    wand.SetTags();
                }

                using (var phone = new HostPhone(storage))
                {
                    // The second session starts with the switch already on and reconnects the wand
                    // without a switch. Page 1 shows no row because the friend was removed
                    // earlier.
                    Assert.Contains("[PowerConnectionOn]", phone.Do("menu menu_main_connections"));
                    phone.Until("row 0: Wand | Wand | blue | Connected");
                    phone.Do("menu SwitchConnectionsMnu");
                    Assert.Contains("row 0: Wand | Unknown | gray | Unavailable", phone.Until("[PowerConnectionOff]"));
                    string output = phone.Do("swipe pager 1");
                    Assert.Contains("[PowerConnectionOff]", output);
                    Assert.DoesNotContain("row 0:", output);
                }
            }
            finally
            {
                // The variable wand was reassigned at each restart, so this stops the reader
                // started last.
                wand.Stop();
            }
        }

        /// <summary>A wand added while the input side is on is started as if it had been there at switch-on.</summary>
        [Fact]
        public void AWandAddedWhileTheInputIsOnIsConnected()
        {
            string storage = Phones.NewStorage();
            var wand1 = new ReaderStandIn(Phones.FreePort(), false);
            var wand2 = new ReaderStandIn(Phones.FreePort(), false);
            wand1.Start();
            wand2.Start();
            File.WriteAllText(Path.Combine(storage, "bluetooth.txt"), "AA:00:00:00:00:09 " + Phones.FreePort() + " Phone\n"
                + "AA:00:00:00:00:01 " + wand1.Port + " Wand1\nAA:00:00:00:00:02 " + wand2.Port + " Wand2\n");
            try
            {
                using (var phone = new HostPhone(storage))
                {
                    phone.Do("menu menu_main_connections");
                    string bonded = phone.Do("menu AddMnu");
                    phone.Do("choose " + RowOf(bonded, "\"Wand1\""));
                    phone.Do("menu SwitchConnectionsMnu");
                    phone.Until("Wand1 | Wand | blue | Connected");
                    // Wand2 is added while the input side is already on, and it must connect
                    // without the switch being turned off and on again.
                    phone.Do("menu AddMnu");
                    phone.Do("choose " + RowOf(bonded, "\"Wand2\""));
                    phone.Until("Wand2 | Wand | blue | Connected");
                }
            }
            finally
            {
                wand1.Stop();
                wand2.Stop();
            }
        }
    }
}

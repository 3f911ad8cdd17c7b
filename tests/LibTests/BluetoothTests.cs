/*
 * Exercises the Bluetooth device layer over loopback TCP. Phone.Start takes one line per bonded
 * device (address, port, name), and ReaderStandIn instances or raw TcpClients listen or connect on
 * those ports as readers and companion phones. Each test loads the bonded devices into DevicesVM,
 * associates them as input or output, and switches the receivers on. Because connection status,
 * tag reads and transfers change asynchronously, the test polls with Phone.WaitFor. A finally
 * block always switches the receivers off and stops the readers, so no link or background thread
 * outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using libInterfaces.ViewModel;
using libRFID.Business;
using libWPC.Business;
using libWPC.Data;
using libWPC.ViewModel;
using RfidReader;
using Xunit;

namespace LibTests
{
    public class BluetoothTests
    {
        /// <summary>
        /// Each address appears both in the device list given to Phone.Start and in the lookups by
        /// address. The port paired with it comes from the reader it belongs to.
        /// </summary>
        private const string WandAddress = "AA:00:00:00:00:01";
        private const string BoardAddress = "AA:00:00:00:00:02";
        private const string FriendAddress = "BB:00:00:00:00:01";

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. The listener is stopped right away,
        /// so the number can be handed to whoever binds it next.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Builds one line of the device list that Phone.Start reads. For example, an address, port
        /// 5000 and "Wand" give the address followed by " 5000 Wand\n".
        /// </summary>
        private static string Line(string address, int port, string name)
        {
            return address + " " + port + " " + name + "\n";
        }

        /// <summary>As WPCApp.LoadBluetoothDevices: the bonded devices become the selectable ones.</summary>
        private static void LoadBonded(VMMain main)
        {
            // The bonded devices are turned into an address-to-name map, which is the input
            // LoadBluetoothDevices takes.
            main.DevicesVM.LoadBluetoothDevices(Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices.ToDictionary(x => x.Address, x => x.Name));
        }

        private static void Select(VMMain main, string address)
        {
            // Finds the device's entry by address and sets the selection to its position in
            // BluetoothDevices. The Associate*Selected* calls that follow act on this index.
            main.DevicesVM.SelectedBluetoothDeviceIndex = main.DevicesVM.BluetoothDevices.ToList().IndexOf(main.DevicesVM.GetBluetoothDeviceByAddress(address).Value);
        }

        /// <summary>A reader that reads no tags, to drive TagReader's own calls.</summary>
        private class IdleReader : TagReader
        {
            public IdleReader(DeviceReader deviceReader) : base(deviceReader, false) { }
            /// <summary>
            /// ReadTags is overridden to read nothing and return false, so only TagReader's own
            /// Start, Write and Terminate behaviour is exercised.
            /// </summary>
            protected override bool ReadTags() { return false; }
        }

        /// <summary>Stopped without disconnecting and started again at once, as the collection transfer does, then stopped: it ends once.</summary>
        private static void AssertRestartEndsOnce(Action<EventHandler> subscribe, Action start, Action<bool> terminate)
        {
            // The counter is incremented with Interlocked because Terminated may be raised on a
            // worker thread while this thread waits.
            int ended = 0;
            subscribe((s, e) => Interlocked.Increment(ref ended));
            start();
            // The first terminate passes false and is followed at once by a new start. Only the
            // final terminate passes true.
            terminate(false);
            start();
            terminate(true);
            // WaitFor returns at the first Terminated event. The 300 ms sleep gives a second, late
            // event time to arrive before the count is checked to be exactly one.
            Phone.WaitFor(() => ended > 0);
            Thread.Sleep(300);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void WandAndBoardAreIdentifiedReadRescoutedAndConfigured()
        {
            // Port 0 lets each reader pick its own port, which is read back through Port for the
            // device list. The second argument is the reader's initial IsBoard, so one reader is
            // later identified as Wand and the other as Board.
            var wand = new ReaderStandIn(0, false);
            var board = new ReaderStandIn(0, true);
            wand.Start();
            board.Start();
            // The phone is listed with its own free port, followed by both readers.
            var main = Phone.Start(Line(Phone.Address, FreePort(), "Phone") + Line(WandAddress, wand.Port, "Wand") + Line(BoardAddress, board.Port, "Board"));
            var db = main.DatabaseVM;
            // Binding these two tag codes to known cards lets a tag read be checked by the card
            // name that RetrievedCard reports.
            db.BindTagToCard("E200000000000001", DbTag.SourceType.External, db.OwnCards.First(x => x.Name == "Basic 1").Data, false);
            db.BindTagToCard("E200000000000002", DbTag.SourceType.External, db.OwnCards.First(x => x.Name == "Basic 2").Data, false);
            var played = new List<string>();
            // Cards arrive from reader threads while WaitFor polls from the test thread, so the
            // list is only touched under its lock.
            main.RetrievedCard += (s, card) => { lock (played) played.Add(card.Name); };
            var found = new List<string>();
            main.DevicesVM.FoundDevice += (s, device, isInput) => found.Add(device);
            var messages = new List<string>();
            main.DevicesVM.NewMessage += (s, message) => messages.Add(message);
            try
            {
                LoadBonded(main);
                // Every operative bonded device becomes an input at once. The wait for two
                // connected inputs covers both readers before their types are checked.
                main.DevicesVM.AssociateOperativeBluetoothDevicesAsInput();
                main.DevicesVM.SwitchInputOn();
                Phone.WaitFor(() => main.DevicesVM.NumConnectedInputDevices == 2);
                Assert.Equal(VMDevice.DeviceType.Wand, main.DevicesVM.GetDevice(WandAddress).Type);
                Assert.Equal(VMDevice.DeviceType.Board, main.DevicesVM.GetDevice(BoardAddress).Type);

                wand.SetTags("E200000000000001");
                Phone.WaitFor(() => { lock (played) return played.Contains("Basic 1"); });
                // The log length is recorded so that only polls after the tags are cleared are
                // inspected. A poll line without the code shows the wand reporting an empty read.
                int logged = wand.LogLines.Length;
                wand.SetTags();
                Phone.WaitFor(() => wand.LogLines.Skip(logged).Any(l => l.StartsWith("poll:") && !l.Contains("E200000000000001")));
                board.SetTags("E200000000000002");
                Phone.WaitFor(() => { lock (played) return played.Contains("Basic 2"); });
                // The board logs the beep once its tag has been matched to a card.
                Phone.WaitFor(() => board.LogLines.Contains("beep found"));

                // Stopping the wand drops the link. A new reader on the same port brings it back,
                // and the phone finds it again on its own, raising FoundDevice with that address.
                wand.Stop();
                Phone.WaitFor(() => !main.DevicesVM.IsInputDeviceConnected(WandAddress));
                wand = new ReaderStandIn(wand.Port, false);
                wand.Start();
                Phone.WaitFor(() => found.Contains(WandAddress));
                Assert.True(main.DevicesVM.IsInputDeviceConnected(WandAddress));

                // With input running, the type change is followed by a message. After the input is
                // switched off, the type and auto-off settings are sent again and still reach the
                // reader, as its IsBoard and AutoOffSeconds show.
                main.DevicesVM.SetDeviceTagReaderType(main.DevicesVM.GetDevice(WandAddress), true);
                Assert.Equal("Connected to NETWORK", messages.Last());
                main.DevicesVM.SwitchInputOff();
                main.DevicesVM.SetDeviceTagReaderType(main.DevicesVM.GetDevice(WandAddress), true);
                main.DevicesVM.SetDeviceAutoOff(main.DevicesVM.GetDevice(WandAddress), 300);
                Phone.WaitFor(() => wand.IsBoard && wand.AutoOffSeconds == 300);

                // A write on a link that is not open fails.
                var idle = new IdleReader(new XDeviceReader(WandAddress));
                Assert.False(idle.Write("$:0\r\n"));
                // The same unstarted reader then checks that a stop-and-restart followed by a
                // final stop raises Terminated once.
                AssertRestartEndsOnce(h => idle.Terminated += h, idle.Start, idle.Terminate);
            }
            finally
            {
                // Switching input off before stopping the readers ends the phone's connections
                // first, whether or not an assert failed.
                main.DevicesVM.SwitchInputOff();
                wand.Stop();
                board.Stop();
            }
        }

        [Fact]
        public void TheListenerAcceptsAnAssociatedPhoneAnswersAsAWandAndForwardsTagsAndCards()
        {
            // This port is the phone's own, where its listener accepts incoming phones. The test
            // connects to it as the companion.
            int port = FreePort();
            var main = Phone.Start(Line(Phone.Address, port, "Phone") + Line(FriendAddress, FreePort(), "Friend"));
            var db = main.DatabaseVM;
            LoadBonded(main);
            Select(main, FriendAddress);
            // Before any phone has connected, the associated output device reports Disconnected.
            main.DevicesVM.AssociateSelectedBluetoothDeviceAsOutput();
            main.DevicesVM.SwitchOutputOn();
            var friend = main.DevicesVM.GetDevice(FriendAddress);
            Assert.Equal(VMDevice.ConnectionStatus.Disconnected, friend.StatusOutput);

            using (var stranger = new TcpClient())
            using (var client = new TcpClient())
            {
                try
                {
                    // This connection announces an address that is not associated. The wait
                    // succeeds when the socket polls readable with no data available, which is how
                    // a connection closed by the listener appears.
                    stranger.Connect(IPAddress.Loopback, port);
                    stranger.GetStream().Write(Encoding.UTF8.GetBytes("CC:00:00:00:00:09\n"));
                    Phone.WaitFor(() => stranger.Client.Poll(0, SelectMode.SelectRead) && stranger.Available == 0);

                    client.Connect(IPAddress.Loopback, port);
                    var stream = client.GetStream();
                    var received = new StringBuilder();
                    // A background thread collects everything the listener sends. Disposing the
                    // client makes Read fail, and the IOException ends the thread.
                    var reader = new Thread(() =>
                    {
                        var buffer = new byte[1024];
                        int n;
                        try
                        {
                            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                                lock (received) received.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        }
                        catch (IOException) { }
                    });
                    reader.Start();
                    // The reader thread appends to received while got reads it, so both sides lock
                    // the builder.
                    Func<string, bool> got = text => { lock (received) return received.ToString().Contains(text); };
                    // The first line names the associated address and is followed by a query. The
                    // output becomes Connected only after the reply to that query arrives.
                    stream.Write(Encoding.UTF8.GetBytes(FriendAddress + "\n$:06000E\r\n"));
                    Phone.WaitFor(() => got(".:12000002AA01AAAAAA"));
                    Phone.WaitFor(() => friend.StatusOutput == VMDevice.ConnectionStatus.Connected);

                    // A tag read through NFC, a chosen card and a poll are sent toward the friend.
                    // The wait needs all three to come back over the link.
                    main.DevicesVM.ReceiveTagFromNFC("E200000000000007");
                    main.PlayVM.ChooseCard(db.OwnCards.First(x => x.Name == "Basic 2"));
                    stream.Write(Encoding.UTF8.GetBytes("$:0\r\n"));

                    Phone.WaitFor(() => got("E200000000000007") && got("DATA\nCARD\nBasic 2/DATA") && got("$:0\r\n"));

                    // A deny read with the friend's polls before and after it ends the sending, and the poll after it is answered.
                    Func<int> answers = () => { lock (received) return received.ToString().Split("$:0\r\n").Length - 1; };
                    int answered = answers();
                    string reason = null;
                    // The sender uses the same link to the friend address. Terminated reports
                    // success and a reason, and only the reason is kept.
                    var sender = new CollectionSender(FriendAddress);
                    sender.Terminated += (s, ok, why) => reason = why;
                    sender.Start("COLLECTION\n");
                    Phone.WaitFor(() => got("DATA\nCOLLECTION\n/DATA"));
                    stream.Write(Encoding.UTF8.GetBytes("$:0\r\nNO$:0\r\n"));
                    Phone.WaitFor(() => reason != null);
                    Assert.Equal("Friend denied the sharing", reason);
                    // The count taken before the sharing started must rise by exactly one.
                    Phone.WaitFor(() => answers() == answered + 1);

                    // Like the idle reader, this emulator sits on an XDeviceReader that was never
                    // started. Both Write overloads fail, and it gets the same restart check.
                    var emulator = new WandEmulator(new XDeviceReader(FriendAddress));
                    Assert.False(emulator.Write(WandEmulator.PingPattern));
                    Assert.False(emulator.Write(new byte[] { 1 }, 1));
                    AssertRestartEndsOnce(h => emulator.Terminated += h, emulator.Start, emulator.Terminate);
                }
                finally
                {
                    // Switching output off closes the listener whatever the outcome; the clients
                    // are disposed by the using blocks.
                    main.DevicesVM.SwitchOutputOff();
                }
            }
        }

        /// <summary>What the app's Bluetooth sharing test does not see: a file goes in chunks, and a file the receiver has is not sent again.</summary>
        [Fact]
        public void FilesAreSentInChunksAndFilesTheReceiverHasAreSkipped()
        {
            int port = FreePort();
            // Both lines carry the phone's own address and port, so the bonded list holds only
            // this phone.
            var main = Phone.Start(Line(Phone.Address, port, "Phone") + Line(Phone.Address, port, "Phone"));
            string picture = Path.Combine(Phone.Storage, "apple.jpg");
            // A 20000-byte file is what the receiver gets as three chunks below.
            File.WriteAllBytes(picture, new byte[20000]);
            main.DatabaseVM.AddCard("Apple", "I want an apple", "file://" + picture, "", 1, -1, -1, false);
            string receivedDir = Directory.CreateDirectory(Path.Combine(Phone.Storage, "Received")).FullName;

            // This phone is its own companion: its input reads its own output, as another phone would.
            LoadBonded(main);
            Select(main, Phone.Address);
            main.DevicesVM.AssociateSelectedBluetoothDeviceAsOutput();
            main.DevicesVM.AssociateSelectedBluetoothDeviceAsInput();
            main.DevicesVM.SwitchOutputOn();
            main.DevicesVM.SwitchInputOn();
            try
            {
                // Output and input must both be connected to the same address before a send can
                // loop back.
                Phone.WaitFor(() => main.DevicesVM.IsInputDeviceConnected(Phone.Address) && main.DevicesVM.IsOutputDeviceConnected(Phone.Address));
                int chunks = 0;
                // When the input side sees a collection request, it builds a CollectionReceiver
                // that is told which file names are already in receivedDir. It starts reading each
                // announced file, and every chunk raises the count.
                main.PlayVM.ReceivedCollectionRequest += (s, device) =>
                {
                    var receiver = new CollectionReceiver(device, "Friend");
                    receiver.ReceivedFileInfo += (r, name, length) => receiver.StartReadingFile(name, length);
                    receiver.ReceivedFileChunk += (r, received) => chunks++;
                    receiver.Start(receivedDir, Directory.GetFiles(receivedDir).Select(Path.GetFileName).ToList());
                };

                // The first send writes the picture in three chunks. That leaves it in
                // receivedDir, so the second send has it in ExistingFiles and sends no chunk.
                Assert.True(Send(main));
                Assert.Equal(3, chunks);
                chunks = 0;
                Assert.True(Send(main));
                Assert.Equal(0, chunks);

                // A file another reader holds open is sent as well.
                File.Delete(Path.Combine(receivedDir, "apple.jpg"));
                // The picture is held open by another reader during the send, and the send still
                // succeeds with the same three chunks.
                using (File.OpenRead(picture))
                    Assert.True(Send(main));
                Assert.Equal(3, chunks);
            }
            finally
            {
                main.DevicesVM.SwitchInputOff();
                main.DevicesVM.SwitchOutputOff();
            }
        }

        /// <summary>Sends the own collection the way FrSendingDialog drives CollectionSender.</summary>
        private static bool Send(VMMain main)
        {
            // Each completion event triggers the next step. Start leads to SentDatabase, then to
            // WriteNumFiles or WriteEnd. SentNumFiles writes the first file's info, SentFileInfo
            // starts writing that file, and SentFile moves to the next file or ends. Terminated
            // finally sets result.
            var sender = new CollectionSender(Phone.Address);
            var files = new List<FileInfo>();
            // Index starts at -1 so the first next() writes files[0].
            int index = -1;
            bool? result = null;
            Action next = () => sender.WriteFileInfo(files[++index]);
            sender.SentDatabase += (s, e) =>
            {
                // The list is built only after the database is sent, because ExistingFiles holds
                // the names the receiver reported. Those names are removed, and with nothing left
                // WriteEnd is called directly.
                files = main.DatabaseVM.OwnCollection.GetUsedFiles().Select(x => new FileInfo(new Uri(x).LocalPath)).ToList();
                files.RemoveAll(x => sender.ExistingFiles.Contains(x.Name));
                if (files.Count > 0)
                    sender.WriteNumFiles(files.Count);
                else
                    sender.WriteEnd();
            };
            sender.SentNumFiles += (s, e) => next();
            sender.SentFileInfo += (s, file) => sender.StartWritingFile();
            // With one file, next() has set index to 0, so 0 < 0 is false and WriteEnd follows the
            // first file.
            sender.SentFile += (s, e) => { if (index < files.Count - 1) next(); else sender.WriteEnd(); };
            sender.Terminated += (s, ok, reason) => result = ok;
            sender.Start("COLLECTION\n");
            // File transfer takes longer than the status waits, so this wait is given 30000 ms.
            Phone.WaitFor(() => result.HasValue, 30000);
            return result.Value;
        }

        [Fact]
        public void DevicesAreAssociatedSwitchedOnAndOffWithStatusesAndMessages()
        {
            var wand = new ReaderStandIn(0, false);
            wand.Start();
            var main = Phone.Start(Line(Phone.Address, FreePort(), "Phone") + Line(WandAddress, wand.Port, "Wand"));
            var devices = main.DevicesVM;
            var messages = new List<string>();
            devices.NewMessage += (s, message) => messages.Add(message);
            try
            {
                // With no device associated, SwitchInputOn only reports a message.
                devices.SwitchInputOn();
                Assert.Equal("Unable to start Input Receiver - No device associated", messages.Last());

                LoadBonded(main);
                Select(main, WandAddress);
                devices.AssociateSelectedBluetoothDeviceAsInput();
                var vmWand = devices.GetDevice(WandAddress);
                // An associated input reads Unavailable until the receiver is switched on, then
                // turns Connected.
                Assert.Equal(VMDevice.ConnectionStatus.Unavailable, vmWand.StatusInput);
                devices.SwitchInputOn();
                Assert.Equal("OK", messages.Last());
                Phone.WaitFor(() => vmWand.StatusInput == VMDevice.ConnectionStatus.Connected);
                Assert.Equal("Connected", vmWand.StatusInputTranslatedString);

                // Net devices are loaded from a number-to-name map. The single entry is at index
                // 0.
                devices.LoadNetDevices(new Dictionary<string, string> { { "+393330000001", "Anna" } });
                devices.SelectedNetDeviceIndex = 0;
                devices.AssociateSelectedNetDeviceAsOutput(false);
                var anna = devices.GetDevice("+393330000001");
                devices.SwitchOutputOn();
                // The device's status is reported connected, but it stays Unavailable until
                // IAmOnlineOutput is set. It then becomes Connected and is the only entry in
                // AssociatedConnectedOutputNetDevices.
                devices.SetOutputNetDeviceStatus(anna.Address, true, true);
                Assert.Equal(VMDevice.ConnectionStatus.Unavailable, anna.StatusOutput);
                devices.IAmOnlineOutput = true;
                Assert.Equal(VMDevice.ConnectionStatus.Connected, anna.StatusOutput);
                Assert.Equal(VMDevice.DeviceType.Contact, anna.Type);
                Assert.Equal(new[] { anna }, devices.AssociatedConnectedOutputNetDevices);

                // Removing the only input device stops the input receiver, and the wand logs the
                // phone's disconnection.
                devices.RemoveAssociatedDeviceFromInput(vmWand);
                Assert.Equal("Unable to update Input Receiver - No device associated", messages.Last());
                Assert.False(devices.IsInputRunning);
                Phone.WaitFor(() => wand.LogLines.Contains("disconnected " + Phone.Address));

                // Switching output off puts the contact back to Unavailable.
                devices.SwitchOutputOff();
                Assert.False(devices.IsOutputRunning);
                Assert.Equal(VMDevice.ConnectionStatus.Unavailable, anna.StatusOutput);
            }
            finally
            {
                // These switch-offs and the wand stop also run when an assert fails partway.
                devices.SwitchInputOff();
                devices.SwitchOutputOff();
                wand.Stop();
            }
        }
    }
}

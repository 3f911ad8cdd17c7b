/*
 * Accepts incoming connections instead of dialling out: scouting here is only a list of associated
 * addresses waiting for their device to connect, and a background thread takes each connection
 * from the listener. A connection whose address is scouted becomes a started WandEmulator, is
 * moved to the connected list, and FoundDevice is raised; any other connection is disconnected.
 * When an emulator terminates on its own, its address returns to the scouted list and LostDevice
 * is raised. SendMessage and SendData broadcast to the connected emulators.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace libRFID.Business
{
    public class OutputManager : DevicesManager
    {
        private ConnectionListener _listener = new XConnectionListener();
        private Thread _listeningThread;

        private List<string> _scoutedDevices = new List<string>();
        private List<WandEmulator> _connectedDevices = new List<WandEmulator>();

        public override int NumConnectedDevices
        {
            get { lock (_connectedDevices) return _connectedDevices.Count; }
        }
        public override int NumScoutedDevices
        {
            get { lock (_scoutedDevices) return _scoutedDevices.Count; }
        }

        /// <summary>
        /// Only an emulator still listed is put back to scouting. UpdateInternal and SwitchOff
        /// remove one before terminating it, so deliberate closes raise no LostDevice.
        /// </summary>
        private void On_WandEmulator_Terminated(object sender, System.EventArgs e)
        {
            WandEmulator wand = (WandEmulator)sender;
            if (wand != default(WandEmulator))
            {
                wand.Terminated -= On_WandEmulator_Terminated;

                bool connected;
                lock (_connectedDevices)
                    connected = _connectedDevices.Remove(wand);
                if (connected)
                {
                    lock (_scoutedDevices)
                        _scoutedDevices.Add(wand.DeviceAddress);
                    RaiseLostDevice(wand.DeviceAddress);
                }
            }
        }

        public override bool IsDeviceConnected(string deviceAddress)
        {
            lock (_connectedDevices)
                return _connectedDevices.Where(x => x.DeviceAddress == deviceAddress).Count() > 0;
        }
        public override bool IsDeviceScouted(string deviceAddress)
        {
            lock (_scoutedDevices)
                return _scoutedDevices.Where(x => x == deviceAddress).Count() > 0;
        }

        public WandEmulator GetWandEmulator(string deviceAddress)
        {
            lock (_connectedDevices)
                return _connectedDevices.Where(x => x.DeviceAddress == deviceAddress).FirstOrDefault();
        }
        
        public override void SwitchOn(List<string> associatedDevices)
        {
            if (!IsRunning && associatedDevices != null && associatedDevices.Count > 0)
            {
                // The scouted list is filled before the listener is enabled, so the first accepted
                // connection can already be matched.
                UpdateInternal(associatedDevices);
                _listener.Enable();
                // The listening thread is created anew on each SwitchOn and joined by SwitchOff.
                _listeningThread = new Thread(new ThreadStart(ListeningThread));
                _listeningThread.Start();
            }
        }
        
        /// <summary>
        /// Example: associated [A, B, C], with A and D scouted and B and E connected. D is dropped
        /// from the list, E is removed and terminated, and C is added as scouted. No thread is
        /// involved, since scouting only marks which connections will be accepted.
        /// </summary>
        protected override void UpdateInternal(List<string> associatedDevices)
        {
            List<string> devicesToScout = new List<string>(associatedDevices);

            // Check each scouted device correspondence with associatedDevices
            List<string> scouted;
            lock (_scoutedDevices)
                scouted = new List<string>(_scoutedDevices);
            foreach (string deviceAddress in scouted)
            {
                if (associatedDevices.Contains(deviceAddress))
                    devicesToScout.Remove(deviceAddress);
                // Close now
                // Because it's no longer associated
                else
                    lock (_scoutedDevices)
                        _scoutedDevices.Remove(deviceAddress);
            }

            // Check each reading device correspondence with associatedDevices
            List<WandEmulator> connected;
            lock (_connectedDevices)
                connected = new List<WandEmulator>(_connectedDevices);
            foreach (WandEmulator wandEmulator in connected)
            {
                if (associatedDevices.Contains(wandEmulator.DeviceAddress))
                    devicesToScout.Remove(wandEmulator.DeviceAddress);
                // Close now
                // Because it's no longer associated
                else
                {
                    // Removed before Terminate so its Terminated handler does not put it back into
                    // the scouted list.
                    lock (_connectedDevices)
                        _connectedDevices.Remove(wandEmulator);
                    wandEmulator.Terminate(true);
                }
            }

            // Start scouting each devices left
            foreach (string deviceAddress in devicesToScout)
                lock (_scoutedDevices)
                    _scoutedDevices.Add(deviceAddress);
        }

        public override void SwitchOff()
        {
            if (!IsRunning)
                return;

            // Disabling ends the listening loop once its current Listen call returns, and Join
            // waits for that before emulators are closed.
            _listener.Disable();
            _listeningThread.Join();

            List<WandEmulator> connected;
            lock (_connectedDevices)
                connected = new List<WandEmulator>(_connectedDevices);
            foreach (WandEmulator wandEmulator in connected)
            {
                lock (_connectedDevices)
                    _connectedDevices.Remove(wandEmulator);
                wandEmulator.Terminate(true);
            }
            lock (_scoutedDevices)
                _scoutedDevices.Clear();
        }

        /// <summary>
        /// A failed write terminates that companion, which then moves it back to scouting through
        /// its Terminated handler; the companions are taken from a copy of the list, which that
        /// handler changes.
        /// </summary>
        public void SendMessage(string message, string deviceToExclude)
        {
            List<WandEmulator> connectedDevices;
            lock (_connectedDevices)
                connectedDevices = _connectedDevices.Where(x => x.DeviceAddress != deviceToExclude).ToList();
            foreach (WandEmulator connectedDevice in connectedDevices)
            {
                if (!connectedDevice.Write(message))
                    connectedDevice.Terminate(true);
            }
        }

        public void SendData(string data, string deviceToExclude)
        {
            // Example: data "42" is sent as "DATA\n42/DATA"; no line break comes before the
            // closing marker.
            SendMessage("DATA\n" + data + "/DATA", deviceToExclude);
        }

        private void ListeningThread()
        {
            while (_listener.IsEnabled)
            {
                DeviceReader deviceReader = _listener.Listen();
                // A null or unconnected result is skipped, and the loop re-checks IsEnabled.
                if (deviceReader != default(DeviceReader) && deviceReader.Connected)
                {
                    // Connections from addresses that are not scouted, whether unassociated or
                    // already connected, are refused by disconnecting the reader.
                    if (IsDeviceScouted(deviceReader.DeviceAddress))
                    {
                        WandEmulator wandEmulator = new WandEmulator(deviceReader);
                        wandEmulator.Terminated += On_WandEmulator_Terminated;
                        // Listed as connected before it starts, so its Terminated handler finds it.
                        lock (_connectedDevices)
                            _connectedDevices.Add(wandEmulator);
                        // Between these two steps the address is both connected and scouted, so a
                        // concurrent IsDeviceScouted may still see it.
                        lock (_scoutedDevices)
                            _scoutedDevices.Remove(deviceReader.DeviceAddress);
                        wandEmulator.Start();
                        RaiseFoundDevice(deviceReader.DeviceAddress);
                    }
                    else
                        deviceReader.Disconnect();
                }
            }
        }
    }
}

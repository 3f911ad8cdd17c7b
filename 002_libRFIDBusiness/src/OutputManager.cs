using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace libRFID.Business
{
    /// <summary>
    /// Manages companion devices: associated addresses wait in the scouted list until they connect
    /// in through the listener, then become WandEmulators.
    /// </summary>
    public class OutputManager : DevicesManager
    {
        private ConnectionListener _listener = new XConnectionListener();
        private Thread _listeningThread;

        private List<string> _scoutedDevices = new List<string>();
        private List<WandEmulator> _connectedDevices = new List<WandEmulator>();

        public override int NumConnectedDevices
        {
            get { return _connectedDevices.Count; }
        }
        public override int NumScoutedDevices
        {
            get { return _scoutedDevices.Count; }
        }

        private void On_WandEmulator_Terminated(object sender, System.EventArgs e)
        {
            WandEmulator wand = (WandEmulator)sender;
            if (wand != default(WandEmulator))
            {
                wand.Terminated -= On_WandEmulator_Terminated;

                if (_connectedDevices.Contains(wand))
                {
                    _connectedDevices.Remove(wand);
                    // A lost companion goes back to the scouted list so it can connect again
                    // through the listener.
                    _scoutedDevices.Add(wand.DeviceAddress);
                    RaiseLostDevice(wand.DeviceAddress);
                }
            }
        }

        public override bool IsDeviceConnected(string deviceAddress)
        {
            return _connectedDevices.Where(x => x.DeviceAddress == deviceAddress).Count() > 0;
        }
        public override bool IsDeviceScouted(string deviceAddress)
        {
            return _scoutedDevices.Where(x => x == deviceAddress).Count() > 0;
        }

        public WandEmulator GetWandEmulator(string deviceAddress)
        {
            return _connectedDevices.Where(x => x.DeviceAddress == deviceAddress).FirstOrDefault();
        }
        
        /// <summary>
        /// Fills the scouted list before enabling the listener so the first accepted connection can
        /// already be matched.
        /// </summary>
        public override void SwitchOn(List<string> associatedDevices)
        {
            if (!IsRunning && associatedDevices != null && associatedDevices.Count > 0)
            {
                UpdateInternal(associatedDevices);
                _listener.Enable();
                _listeningThread = new Thread(new ThreadStart(ListeningThread));
                _listeningThread.Start();
            }
        }
        
        /// <summary>
        /// Unlike InputManager no connection is opened here; new addresses are only added to the
        /// scouted list for the listener to accept.
        /// </summary>
        protected override void UpdateInternal(List<string> associatedDevices)
        {
            List<string> scoutedDevices = new List<string>(associatedDevices);

            // Check each scouted device correspondence with associatedDevices
            foreach (string deviceAddress in new List<string>(_scoutedDevices))
            {
                if (associatedDevices.Contains(deviceAddress))
                    scoutedDevices.Remove(deviceAddress);
                // Close now
                // Because it's no longer associated
                else
                    _scoutedDevices.Remove(deviceAddress);
            }

            // Check each reading device correspondence with associatedDevices
            foreach (WandEmulator wandEmulator in new List<WandEmulator>(_connectedDevices))
            {
                if (associatedDevices.Contains(wandEmulator.DeviceAddress))
                    scoutedDevices.Remove(wandEmulator.DeviceAddress);
                // Close now
                // Because it's no longer associated
                else
                {
                    // Removed before Terminate so the Terminated handler does not move it back to
                    // the scouted list.
                    _connectedDevices.Remove(wandEmulator);
                    wandEmulator.Terminate(true);
                }
            }

            // Start scouting each devices left
            foreach (string deviceAddress in scoutedDevices)
                _scoutedDevices.Add(deviceAddress);
        }

        public override void SwitchOff()
        {
            if (!IsRunning)
                return;

            // Disabling the listener ends the loop in ListeningThread; Join waits until the
            // current Listen call returns.
            _listener.Disable();
            _listeningThread.Join();

            foreach (WandEmulator wandEmulator in new List<WandEmulator>(_connectedDevices))
            {
                _connectedDevices.Remove(wandEmulator);
                wandEmulator.Terminate(true);
            }
            _scoutedDevices.Clear();
        }

        /// <summary>
        /// A failed write terminates that companion, which then moves it back to scouting through
        /// its Terminated handler.
        /// </summary>
        public void SendMessage(string message, string deviceToExclude)
        {
            foreach (WandEmulator connectedDevice in _connectedDevices.Where(x => x.DeviceAddress != deviceToExclude))
            {
                if (!connectedDevice.Write(message))
                    connectedDevice.Terminate(true);
            }
        }

        public void SendData(string data, string deviceToExclude)
        {
            // Data is framed as "DATA\n" + payload + "/DATA".
            SendMessage("DATA\n" + data + "/DATA", deviceToExclude);
        }

        private void ListeningThread()
        {
            while (_listener.IsEnabled)
            {
                DeviceReader deviceReader = _listener.Listen();
                if (deviceReader != default(DeviceReader) && deviceReader.Connected)
                {
                    // Connections from addresses not awaited are closed straight away.
                    if (_scoutedDevices.Contains(deviceReader.DeviceAddress))
                    {
                        WandEmulator wandEmulator = new WandEmulator(deviceReader);
                        wandEmulator.Terminated += On_WandEmulator_Terminated;
                        wandEmulator.Start();
                        _connectedDevices.Add(wandEmulator);
                        _scoutedDevices.Remove(deviceReader.DeviceAddress);
                        RaiseFoundDevice(deviceReader.DeviceAddress);
                    }
                    else
                        deviceReader.Disconnect();
                }
            }
        }
    }
}

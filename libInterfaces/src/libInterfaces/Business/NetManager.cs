/*
 * Tracks network devices in a dictionary keyed by address, where true means connected and false
 * means scouted, that is known but not connected. SwitchOn and UpdateInternal make the keys match
 * the associated device list. SetDeviceStatus changes a flag and raises found or lost events on a
 * real change, and SwitchOff clears the table. Counts and status queries all read this same
 * dictionary.
 */
using libRFID.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace libInterfaces.Business {
    public class NetManager : DevicesManager {
        /// <summary>
        /// The keys are the device list; an address missing from it is neither connected nor
        /// scouted.
        /// </summary>
        protected Dictionary<string, bool> _deviceConnections = new Dictionary<string, bool>();

        private bool _iAmOnline = false;
        public IEnumerable<string> Devices { get { return _deviceConnections.Keys; } }
        public override int NumConnectedDevices { get { return _deviceConnections.Where(x => x.Value).Count(); } }
        /// <summary>
        /// Example: {a:true, b:false, c:false} gives NumConnectedDevices 1 and NumScoutedDevices 2.
        /// </summary>
        public override int NumScoutedDevices { get { return _deviceConnections.Where(x => !x.Value).Count(); } }
        public bool IAmOnline { get { return _iAmOnline; } set { _iAmOnline = value; } }

        public NetManager() : base() { }

        public override bool IsDeviceConnected(string deviceAddress) {
            return _deviceConnections.ContainsKey(deviceAddress) ? _deviceConnections[deviceAddress] : false;
        }
        public override bool IsDeviceScouted(string deviceAddress) {
            return _deviceConnections.ContainsKey(deviceAddress) ? !_deviceConnections[deviceAddress] : false;
        }

        public override void SwitchOn(List<string> associatedDevices) {
            // Does nothing if IsRunning is already true or the list is null or empty; this method
            // does not change IsRunning itself.
            if (!IsRunning && associatedDevices != null && associatedDevices.Count > 0) {
                UpdateInternal(associatedDevices);
            }
        }

        // Setta se un dispositivo è connesso (i dispositivi vengono configurati dal DevicesManager)
        public void SetDeviceStatus(string deviceAddress, bool connected, bool notify) {
            // Unknown addresses are ignored, so a status can only be set for devices that
            // UpdateInternal has already added.
            if (!_deviceConnections.ContainsKey(deviceAddress))
                return;

            bool connBefore = _deviceConnections[deviceAddress];

            _deviceConnections[deviceAddress] = connected;

            // Events fire only on a real transition and only when notify is set; e.g. setting true
            // on an already connected device raises nothing.
            if (connBefore != connected && notify) {
                if (connected)
                    RaiseFoundDevice(deviceAddress);
                else
                    RaiseLostDevice(deviceAddress);
            }
        }


        protected override void UpdateInternal(List<string> associatedDevices) {
            // ToList takes a snapshot of the keys, so removing entries inside the loop does not
            // break the enumeration of the dictionary.
            IEnumerable<string> currConnDevs = Devices.ToList();
            foreach(string device in currConnDevs) {
                if (!associatedDevices.Contains(device)) {
                    _deviceConnections.Remove(device);
                }
            }
            // New devices start as scouted (false), while devices kept from before keep their
            // current flag.
            foreach (string device in associatedDevices) {
                if (!_deviceConnections.ContainsKey(device)) {
                    _deviceConnections[device] = false;
                }
            }
        }

        public override void SwitchOff() {
            // The table is cleared only while running; otherwise it is left as it is.
            if (!IsRunning)
                return;

            _deviceConnections.Clear();
        }
    }
}

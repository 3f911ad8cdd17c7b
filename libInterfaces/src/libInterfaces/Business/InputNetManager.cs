/*
 * Passes tags and raw data from network devices on to subscribers, but only for addresses that are
 * already keys in the inherited connection table. Input from any other address is dropped without
 * notice, and nothing is raised while no handler is attached.
 */
using libRFID.Business;
using System.Net.Sockets;

namespace libInterfaces.Business {
    public class InputNetManager : NetManager {
        public delegate void IncomingTagsEventHandler(object sender, string source, string[] tags);
        public delegate void IncomingDataEventHandler(object sender, string source, string data);

        public event IncomingTagsEventHandler IncomingTags;
        public event IncomingDataEventHandler IncomingData;

        public InputNetManager() : base() {
        }

        public void ReceiveTags(string deviceAddress, string[] tags) {
            // ContainsKey tests registration, not the connected flag, so a device still marked
            // scouted (value false) has its tags passed on too.
            if (_deviceConnections.ContainsKey(deviceAddress)) {
                if (IncomingTags != null) {
                    IncomingTags(this, deviceAddress, tags);
                }
            }
        }
        public void ReceiveData(string deviceAddress, string data) {
            if (_deviceConnections.ContainsKey(deviceAddress)) {
                if (IncomingData != null) {
                    IncomingData(this, deviceAddress, data);
                }
            }
        }


    }
}

using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace libInterfaces.Model {
    // Classe che contiene le informazioni sulla rete locale
    // contiene la lista di tutti gli indirizzi IP e le netmask
    // indirizzi locali temporanei (linklocal = IPv6) vengono ignorati

    internal struct NetworkInfo {
        /// <summary>
        /// Plain value holder: one entry per unicast address, pairing its text form with the text
        /// of its IPv4 mask.
        /// </summary>
        string _ip;
        string _netmask;
        public string Ip { get { return _ip; } }
        public string Netmask { get { return _netmask; } }
        public NetworkInfo(string ip, string netmask) {
            _ip = ip;
            _netmask = netmask;
        }

        /// <summary>
        /// Returns an empty list when no interface other than loopback is up, never null.
        /// </summary>
        public static List<NetworkInfo> GetLocalNetInfos() {
            List<NetworkInfo> list = new List<NetworkInfo>();

            IEnumerable<NetworkInterface> networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(
                (i) => {
                        // Loopback is dropped and only interfaces reported as up are scanned, so
                        // disabled adapters add no entries.
                        return i.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            && i.OperationalStatus == OperationalStatus.Up;
                    });


            foreach (NetworkInterface netIf in networkInterfaces) {
                // IP
                IEnumerable<UnicastIPAddressInformation> interfaceProperties = netIf.GetIPProperties().UnicastAddresses;

                // Net mask
                foreach (var addrInterface in interfaceProperties) {
                    var ip = addrInterface.Address;

                    // Escludiamo gli indirizzi ipv link local che sono temporanei e mal gestiti dall'uicast greedy address
                    if (!ip.IsIPv6LinkLocal) {
                        // Runs for every address that is not IPv6 link-local, IPv6 included, so
                        // whatever IPv4Mask gives for such an address is stored as its netmask.
                        string netmask = addrInterface.IPv4Mask.ToString();

                        // An interface with several addresses yields one entry per address, each
                        // paired with its own mask.
                        NetworkInfo netInfo = new NetworkInfo(ip.ToString(), netmask);
                        list.Add(netInfo);
                    }
                }
            }
            return list;
        }
    }
}

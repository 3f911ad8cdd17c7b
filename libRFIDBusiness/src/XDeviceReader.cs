/*
 * Implements DeviceReader over a Bluetooth RFCOMM socket, which is either handed over already
 * connected by a listener or opened outward to a paired device by its address. The _socket field
 * is the shared state: null means unconnected, and every connect and I/O method checks it first.
 * ConnectionProcedure tries two service ids in turn, DisconnectionProcedure closes and drops the
 * socket, and Read and Write wait at most five seconds, reporting failure as -1 or false instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace libRFID.Business
{
    public class XDeviceReader : DeviceReader
    {
        // ====================== VARIABILI PRIVATE ======================

        private BluetoothSocket _socket;


        // ===================== COSTRUTTORI ====================

        public XDeviceReader(string deviceAddress) : base(deviceAddress)
        {
            // Starting without a socket is what allows ConnectionProcedure to open one later.
            _socket = null;
        }

        public XDeviceReader(string deviceAddress, BluetoothSocket socket) : base(deviceAddress)
        {
            _socket = socket;
            // The inherited _connected flag is set because an accepted socket is already live.
            _connected = true;
        }


        // ======================= METODI =======================

        // >> Del padre
        protected override bool ConnectionProcedure()
        {
            // An existing socket, such as one accepted by a listener, makes this return false
            // rather than reconnect.
            if (_socket != null)
                return false;

            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                return false;

            // Only paired devices are searched, and the address must match the stored string
            // exactly.
            BluetoothDevice device = BluetoothAdapter.DefaultAdapter.BondedDevices.FirstOrDefault(x => x.Address.Equals(_deviceAddress));
            if (device == null)
                return false;

            // Index 0 tries _uuidSerial and index 1 a fixed service id; the first one to connect
            // wins.
            for (int i = 0; i < 2; i++)
            {
                Java.Util.UUID uuid = Java.Util.UUID.FromString((i == 0 ? _uuidSerial : "02e3da00-5cab-4cc4-9a2d-93b7ad545bd2"));

                BluetoothSocket socket = device.CreateRfcommSocketToServiceRecord(uuid);
                if (socket != null)
                {
                    try
                    {
                        // Discovery is cancelled before each attempt, because an active scan slows
                        // down RFCOMM connects.
                        BluetoothAdapter.DefaultAdapter.CancelDiscovery();
                        socket.Connect();

                        _socket = socket;
                        return true; // Esco
                    }
                    catch (Exception)
                    {
                        // Closes the failed socket and clears any partial state before the next
                        // service id is tried.
                        socket.Close();
                        socket.Dispose();
                        this.DisconnectionProcedure();
                    }
                }
            }
            // Reached when neither id connects or both socket creations return null.
            return false;
        }

        protected override void DisconnectionProcedure()
        {
            if (_socket != null)
            {
                _socket.Close();
                _socket.Dispose();
                _socket = null;
            }
        }

        public override bool CheckAvailableData()
        {
            // Non-blocking check, so callers can poll before calling Read.
            return _socket != null && _socket.InputStream.IsDataAvailable();
        }

        public override bool Write(byte[] data, int numBytes)
        {
            if (_socket == null)
                return false;

            try
            {
                Task t = _socket.OutputStream.WriteAsync(data, 0, numBytes);
                // The wait gives up after 5 s; an unfinished write is thrown into this method's
                // own catch, so the caller sees false.
                t.Wait(5000);
                if (t.IsCompleted)
                    return true;
                else
                    throw new Exception("Socket write timeout");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills data from offset to the buffer's end; with a 64-byte buffer and offset 10, up to
        /// 54 bytes are requested. Returns the byte count, or -1 when there is no socket, on
        /// timeout or on error.
        /// </summary>
        public override int Read(ref byte[] data, int offset)
        {
            if (_socket == null)
                return -1;

            try
            {
                Task<int> t = _socket.InputStream.ReadAsync(data, offset, data.Length - offset);
                t.Wait(5000);
                if (t.IsCompleted)
                    return t.Result;
                else
                    throw new Exception("Socket read timeout");
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}

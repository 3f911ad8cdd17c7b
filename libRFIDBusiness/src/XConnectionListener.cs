/*
 * Accepts incoming Bluetooth RFCOMM connections and turns each one into an XDeviceReader. Enable
 * opens a server socket advertised under the inherited _connectionName and SenderUUID, Listen
 * blocks until a client connects, and Disable closes the server socket. Enable has to run first,
 * because Listen uses the socket it creates.
 */
using System;
using Android.Bluetooth;

namespace libRFID.Business
{
    public class XConnectionListener : ConnectionListener
    {
        // ====================== VARIABILI PRIVATE ======================

        private BluetoothServerSocket _serverSocket;
        private bool _enabled;


        // ======================= PROPERTY ======================

        public override bool IsEnabled
        {
            get { return _enabled; }
        }


        // ===================== COSTRUTTORI ====================

        public XConnectionListener()
        { }


        // ======================= METODI =======================

        // >> Del padre
        public override void Enable()
        {
            Java.Util.UUID uuid = Java.Util.UUID.FromString(SenderUUID);
            _serverSocket = BluetoothAdapter.DefaultAdapter.ListenUsingRfcommWithServiceRecord(_connectionName, uuid);
            // Only a non-null server socket marks the listener enabled; a failed listen leaves the
            // flag at its previous value.
            if (_serverSocket != null)
            {
                _enabled = true;
            }
        }

        public override void Disable()
        {
            if (_serverSocket != null)
            {
                _serverSocket.Close();
            }
            // The flag is cleared even when no socket was ever opened; the field keeps the closed
            // socket, so a later Listen ends up in its catch and returns null.
            _enabled = false;
        }

        public override DeviceReader Listen()
        {
            try
            {
                // Blocks until a client connects; any exception, including a null _serverSocket
                // when Enable was never called, makes Listen return null.
                BluetoothSocket socket = _serverSocket.Accept();

                if (socket == null)
                    return null;

                // The remote address becomes the reader's device address, and this constructor
                // marks the reader as already connected.
                return new XDeviceReader(socket.RemoteDevice.Address, socket);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * Abstract byte connection to one device address, with text helpers built on the subclass's Write,
 * Read and CheckAvailableData. Connect and Disconnect wrap the subclass procedures and keep the
 * Connected flag in step with them. The command helpers build fixed-format text commands ending in
 * CR LF and send them through WriteText.
 */
using System;
using System.Text;
using System.Threading;

namespace libRFID.Business
{
    public abstract class DeviceReader
    {
        protected const string _uuidSerial = "00001101-0000-1000-8000-00805F9B34FB";

        protected string _deviceAddress;
        public string DeviceAddress
        {
            get { return _deviceAddress; }
        }

        protected bool _connected;
        public bool Connected { get { return _connected; } }

        public DeviceReader(string deviceAddress)
        {
            _deviceAddress = deviceAddress;
            _connected = false;
        }

        public bool Connect()
        {
            // The flag takes the procedure's result, so a failed reconnect also clears Connected.
            _connected = ConnectionProcedure();
            return _connected;
        }

        public void Disconnect()
        {
            DisconnectionProcedure();
            // Cleared after the procedure whatever its outcome, since the procedure reports none.
            _connected = false;
        }

        protected abstract bool ConnectionProcedure();
        protected abstract void DisconnectionProcedure();

        public abstract bool CheckAvailableData();

        public abstract bool Write(byte[] data, int numBytes);
        public bool WriteText(string text)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
            return Write(data, data.Length);
        }
        public bool WriteTextAndWaitAnswer(string text, int time)
        {
            if (!WriteText(text))
                return false;
            // Blocks the calling thread for the given milliseconds; the answer is only detected,
            // not read, so the caller must read it afterwards.
            System.Threading.Thread.Sleep(time);
            return CheckAvailableData();
        }

        public abstract int Read(ref byte[] data, int offset);
        public string ReadAsText()
        {
            byte[] buffer = new byte[1024];
            int bytesRead = Read(ref buffer, 0);
            // At most 1024 bytes are read per call; a zero or negative count gives an empty
            // string.
            if (bytesRead > 0)
                return System.Text.Encoding.UTF8.GetString(buffer, 0, bytesRead);
            return String.Empty;
        }

        public bool SetTagReaderType(bool isBoard)
        {
            string type = isBoard ? "000100" : "020001";
            string code = isBoard ? "0505" : "0202";
            string command = "$:12000E" + type + "00" + code + "\r\n";
            return WriteText(command);
        }

        public bool SetAutoOffDevice(int seconds)
        {
            // Lowercase four-digit hex, then uppercased: 300 seconds gives "012C" and the command
            // "$:0A000D012C\r\n"; values above 65535 give more than four digits.
            string stimeStr = String.Format("{0:x4}", seconds).ToUpper();
            string command = "$:0A000D" + stimeStr + "\r\n";
            return WriteText(command);
        }
    }
}

// Stand-in for an RFID wand or board (a Bluetooth serial reader) speaking the protocol of
// libRFIDBusiness over loopback TCP: the connecting phone first sends its own address and "\n",
// then commands ending in "\r\n". Answers the status query, the wand poll and the board
// inventory with the tags set on it (a wand reports the first once, as it reads it; the board
// lists them all at each query); beeps, reader type and auto-off are only logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RfidReader
{
    public class ReaderStandIn
    {
        private const string _statusQuery = "$:06000E";
        private const string _poll = "$:0";
        private const string _inventoryQuery = "$:08002105";
        private const string _foundBeep = "$:1600010190281401000000";
        private const string _lostBeep = "$:16000102BC140701000000";
        private const string _setTypePrefix = "$:12000E";
        private const string _setAutoOffPrefix = "$:0A000D";

        // Matches ".:12000002[0-9A-F]{2}01[0-9A-F]{6}" but is not the phone's ".:12000002AA01AAAAAA".
        private const string _wandStatus = "$:120000020001000000\r\n";
        // Matches ".:12000000[0-9A-F]{2}00[0-9A-F]{6}".
        private const string _boardStatus = "$:120000000000000000\r\n";

        private readonly object _lock = new object();
        private readonly List<string> _log = new List<string>();
        private string[] _tags = new string[0];
        private string _unread;
        private TcpListener _listener;
        private TcpClient _client;
        private Thread _thread;
        private volatile bool _stopping;

        public ReaderStandIn(int port, bool isBoard)
        {
            Port = port;
            IsBoard = isBoard;
            AutoOffSeconds = -1;
        }

        /// <summary>The listening port (the one chosen by the system after Start when 0 was given).</summary>
        public int Port { get; private set; }

        /// <summary>True when answering as a board, false as a wand; changed by SetTagReaderType.</summary>
        public bool IsBoard { get; private set; }

        /// <summary>The auto-off seconds last set by SetAutoOffDevice, -1 until set.</summary>
        public int AutoOffSeconds { get; private set; }

        /// <summary>The tags now held (a wand answers the next poll with the first) or lying on the board.</summary>
        public string[] Tags { get { return (string[])_tags.Clone(); } }

        /// <summary>Raised with each line of the log.</summary>
        public event Action<string> Log;

        /// <summary>A copy of every line logged so far.</summary>
        public string[] LogLines
        {
            get
            {
                lock (_log)
                    return _log.ToArray();
            }
        }

        public void SetTags(params string[] tags)
        {
            _tags = tags == null ? new string[0] : (string[])tags.Clone();
            _unread = _tags.Length > 0 ? _tags[0] : null;
            Write("tags: " + (_tags.Length == 0 ? "(none)" : string.Join(" ", _tags)));
        }

        public void Start()
        {
            _stopping = false;
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Write("listening on 127.0.0.1:" + Port + " as " + (IsBoard ? "board" : "wand"));
            _thread = new Thread(AcceptLoop) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            _listener?.Stop();
            lock (_lock)
                _client?.Close();
            _thread?.Join(2000);
            Write("stopped");
        }

        private void Write(string line)
        {
            lock (_log)
                _log.Add(line);
            Log?.Invoke(line);
        }

        private void AcceptLoop()
        {
            while (!_stopping)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_lock)
                    _client = client;
                Serve(client);
                lock (_lock)
                    _client = null;
                client.Close();
            }
        }

        /// <summary>Serves one connection until the peer closes it or the stand-in stops.</summary>
        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            string peer = null;
            string pending = string.Empty;
            byte[] buffer = new byte[1024];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending += Encoding.UTF8.GetString(buffer, 0, count);
                    if (peer == null)
                    {
                        int newLine = pending.IndexOf('\n');
                        if (newLine < 0)
                            continue;
                        peer = pending.Substring(0, newLine).Trim();
                        pending = pending.Substring(newLine + 1);
                        Write("connected " + peer);
                    }
                    int end;
                    while ((end = pending.IndexOf("\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        string command = pending.Substring(0, end).Trim();
                        pending = pending.Substring(end + 2);
                        if (command.Length == 0)
                            continue;
                        string reply = Answer(command);
                        if (reply != null)
                        {
                            byte[] data = Encoding.UTF8.GetBytes(reply);
                            stream.Write(data, 0, data.Length);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            Write("disconnected " + (peer ?? "(no address)"));
        }

        /// <summary>Logs one command and gives its reply, or null when it has none.</summary>
        private string Answer(string command)
        {
            string[] tags = _tags;
            if (command == _statusQuery)
            {
                string status = IsBoard ? _boardStatus : _wandStatus;
                Write("status: " + status.Trim());
                return status;
            }
            if (command == _poll)
            {
                // A wand always answers, or the reader drops the link after 600 ms; a tag only once.
                string tag = IsBoard ? null : Interlocked.Exchange(ref _unread, null);
                string reply = _poll + tag + "\r\n";
                Write("poll: " + reply.Trim());
                return reply;
            }
            if (command == _inventoryQuery && IsBoard)
            {
                StringBuilder reply = new StringBuilder();
                for (int i = 0; i < tags.Length; i++)
                    reply.Append("$:180000").Append(i.ToString("X2")).Append(tags[i]).Append("\r\n");
                reply.Append("$:080000").Append(tags.Length.ToString("X2")).Append("\r\n");
                Write("inventory: " + tags.Length + " tag(s)" + (tags.Length > 0 ? " " + string.Join(" ", tags) : string.Empty));
                return reply.ToString();
            }
            if (command == _foundBeep || command == _lostBeep)
            {
                Write(command == _foundBeep ? "beep found" : "beep lost");
                return null;
            }
            if (command.StartsWith(_setTypePrefix, StringComparison.Ordinal) && command.Length >= _setTypePrefix.Length + 6)
            {
                string type = command.Substring(_setTypePrefix.Length, 6);
                if (type == "000100" || type == "020001")
                {
                    IsBoard = type == "000100";
                    Write("set type " + (IsBoard ? "board" : "wand"));
                    return null;
                }
            }
            if (command.StartsWith(_setAutoOffPrefix, StringComparison.Ordinal) && command.Length == _setAutoOffPrefix.Length + 4)
            {
                int seconds;
                if (int.TryParse(command.Substring(_setAutoOffPrefix.Length), System.Globalization.NumberStyles.HexNumber, null, out seconds))
                {
                    AutoOffSeconds = seconds;
                    Write("set auto-off " + seconds + " s");
                    return null;
                }
            }
            Write("unknown command " + command);
            return null;
        }
    }
}

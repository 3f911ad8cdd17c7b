// Stand-in for Firebase.Database (the Realtime Database binding): a JSON tree in
// FIREBASE_DIR/database.json, shared by every app process that names the same folder, re-read on
// every access. Value listeners get the current value when added and again whenever it changes,
// here or in another process (the worker polls the file); every callback arrives on the app's UI
// thread. ".info/connected" is always true. Leaves are booleans and strings (what the app writes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using Android.Runtime;

namespace Firebase.Database
{
    /// <summary>
    /// FirebaseDatabase hands out DatabaseReference paths, and every read, write and listener on
    /// them goes through DatabaseServer. DatabaseServer keeps one JSON tree in a file and reports
    /// changes to this process's listeners through its worker and the UI thread.
    /// </summary>
    public class FirebaseDatabase : Java.Lang.Object
    {
        private static readonly FirebaseDatabase TheInstance = new FirebaseDatabase();

        private FirebaseDatabase() { }

        public static FirebaseDatabase Instance
        {
            get
            {
                Backend.CheckSession();
                return TheInstance;
            }
        }

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(DatabaseServer.Split(path));
        }
    }

    public class Query : Java.Lang.Object
    {
        internal Query(string[] path)
        {
            Segments = path;
        }

        internal string[] Segments { get; }

        public DatabaseReference Ref
        {
            get { return this as DatabaseReference ?? new DatabaseReference(Segments); }
        }

        public IValueEventListener AddValueEventListener(IValueEventListener listener)
        {
            DatabaseServer.Listen(Segments, listener);
            return listener;
        }

        public void AddListenerForSingleValueEvent(IValueEventListener listener)
        {
            DatabaseServer.ReadOnce(Ref, listener);
        }

        public void RemoveEventListener(IValueEventListener listener)
        {
            DatabaseServer.Unlisten(Segments, listener);
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path) : base(path) { }

        /// <summary>The last part of the path; null for the root.</summary>
        public string Key
        {
            get { return Segments.Length == 0 ? null : Segments[Segments.Length - 1]; }
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(Segments.Concat(DatabaseServer.Split(pathString)).ToArray());
        }

        public void SetValue(Java.Lang.Object value)
        {
            // Only a Boolean keeps its type when stored. Any other value, numbers and maps
            // included, is stored as its ToString text, unlike Firebase, which keeps numbers as
            // numbers and stores a map as child nodes.
            DatabaseServer.Write(Segments, DatabaseServer.ToNode(value));
        }

        public void RemoveValue()
        {
            DatabaseServer.Write(Segments, null);
        }

        public OnDisconnect OnDisconnect()
        {
            return new OnDisconnect(Segments);
        }

        /// <summary>Two references are equal when they name the same path.</summary>
        public override bool Equals(object obj)
        {
            return obj is DatabaseReference other && DatabaseServer.Join(other.Segments) == DatabaseServer.Join(Segments);
        }

        public override int GetHashCode()
        {
            return DatabaseServer.Join(Segments).GetHashCode();
        }

        public override string ToString()
        {
            // Gives just the path, such as "/a/b" (or "/" for the root), whereas Firebase's
            // DatabaseReference gives the full URL of the location.
            return DatabaseServer.Join(Segments);
        }
    }

    /// <summary>Writes made when this app process ends (or a new Device.Start replaces the app).</summary>
    public class OnDisconnect : Java.Lang.Object
    {
        private readonly string[] _path;

        internal OnDisconnect(string[] path)
        {
            _path = path;
        }

        public void SetValue(Java.Lang.Object value)
        {
            DatabaseServer.WriteOnDisconnect(_path, DatabaseServer.ToNode(value));
        }
    }

    public class DataSnapshot : Java.Lang.Object
    {
        private readonly object _node;

        internal DataSnapshot(DatabaseReference reference, object node)
        {
            Ref = reference;
            _node = node;
        }

        public DatabaseReference Ref { get; }

        public string Key
        {
            get { return Ref.Key; }
        }

        public Java.Lang.Object Value
        {
            get { return DatabaseServer.ToJava(_node); }
        }

        public DataSnapshotIterable Children
        {
            get
            {
                var children = new List<DataSnapshot>();
                if (_node is SortedDictionary<string, object> map)
                {
                    // Children come in ordinal key order here. Firebase puts keys that parse as
                    // 32-bit integers first, in numeric order, then the rest lexicographically. So
                    // "10" comes before "9" here but after it in Firebase.
                    foreach (KeyValuePair<string, object> child in map)
                    {
                        children.Add(new DataSnapshot(Ref.Child(child.Key), child.Value));
                    }
                }
                return new DataSnapshotIterable(children);
            }
        }

        public bool Exists()
        {
            return _node != null;
        }

        /// <summary>The value as the given class (null when there is none); only Java.Lang.Boolean.Type
        /// is converted, any other class gives Value.</summary>
        public Java.Lang.Object GetValue(Java.Lang.Class valueType)
        {
            if (_node == null)
            {
                return null;
            }
            if (ReferenceEquals(valueType, Java.Lang.Boolean.Type))
            {
                if (_node is bool value)
                {
                    return new Java.Lang.Boolean(value);
                }
                throw new Java.Lang.Exception("Failed to convert the value at " + Ref + " to boolean");
            }
            return Value;
        }
    }

    public class DataSnapshotIterable : Java.Lang.Object
    {
        private readonly List<DataSnapshot> _children;

        internal DataSnapshotIterable(List<DataSnapshot> children)
        {
            _children = children;
        }

        public IEnumerable<DataSnapshot> ToEnumerable()
        {
            return _children;
        }
    }

    public interface IValueEventListener : IJavaObject
    {
        /// <summary>
        /// No code of this stub ever calls OnCancelled, while Firebase calls it when the security
        /// rules deny a read.
        /// </summary>
        void OnCancelled(DatabaseError error);

        void OnDataChange(DataSnapshot snapshot);
    }

    /// <summary>
    /// Carries no code or message here, unlike Firebase's DatabaseError.
    /// </summary>
    public class DatabaseError : Java.Lang.Object
    {
        internal DatabaseError() { }
    }

    /// <summary>The shared tree: the file, its lock, the value listeners of this process and the
    /// writes left for a disconnect. Maps are SortedDictionary (ordinal), leaves bool or string.</summary>
    internal static class DatabaseServer
    {
        private static readonly object FileGate = new object();
        private static readonly List<Registration> Registrations = new List<Registration>();
        private static readonly Dictionary<string, KeyValuePair<string[], object>> DisconnectWrites = new Dictionary<string, KeyValuePair<string[], object>>();

        private sealed class Registration
        {
            public string[] Path;
            public IValueEventListener Listener;
            public string LastValue;
        }

        internal static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string Join(string[] path)
        {
            return "/" + string.Join("/", path);
        }

        internal static object ToNode(Java.Lang.Object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Java.Lang.Boolean flag)
            {
                return flag.BooleanValue();
            }
            return value.ToString();
        }

        internal static Java.Lang.Object ToJava(object node)
        {
            if (node is bool flag)
            {
                return new Java.Lang.Boolean(flag);
            }
            if (node is string text)
            {
                return new Java.Lang.String(text);
            }
            if (node is SortedDictionary<string, object> map)
            {
                // A map comes back as JavaMap, which only formats itself like a Java map. Firebase
                // gives a java.util.HashMap that can be read by key.
                return new JavaMap(map);
            }
            return null;
        }

        // Listeners.

        internal static void Listen(string[] path, IValueEventListener listener)
        {
            lock (Registrations)
            {
                Registrations.Add(new Registration { Path = path, Listener = listener });
            }
            Backend.RunOnWorker(Check);
        }

        internal static void Unlisten(string[] path, IValueEventListener listener)
        {
            string key = Join(path);
            lock (Registrations)
            {
                Registrations.RemoveAll(r => ReferenceEquals(r.Listener, listener) && Join(r.Path) == key);
            }
        }

        internal static void ReadOnce(DatabaseReference reference, IValueEventListener listener)
        {
            var snapshot = new DataSnapshot(reference, NodeAt(Read(), reference.Segments));
            Backend.Post(() => listener.OnDataChange(snapshot));
        }

        /// <summary>Worker: polls the file for changes made by other processes.</summary>
        internal static void Poll()
        {
            bool any;
            lock (Registrations)
            {
                any = Registrations.Count > 0;
            }
            if (any)
            {
                Check();
            }
        }

        /// <summary>Worker: each listener whose value differs from what it last got gets the new one.</summary>
        private static void Check()
        {
            SortedDictionary<string, object> tree = Read();
            var changes = new List<KeyValuePair<Registration, object>>();
            lock (Registrations)
            {
                foreach (Registration registration in Registrations)
                {
                    object node = NodeAt(tree, registration.Path);
                    string text = Serialize(node, false);
                    if (text != registration.LastValue)
                    {
                        registration.LastValue = text;
                        changes.Add(new KeyValuePair<Registration, object>(registration, node));
                    }
                }
            }
            foreach (KeyValuePair<Registration, object> change in changes)
            {
                Registration registration = change.Key;
                var snapshot = new DataSnapshot(new DatabaseReference(registration.Path), change.Value);
                Backend.Post(() =>
                {
                    bool listening;
                    lock (Registrations)
                    {
                        listening = Registrations.Contains(registration);
                    }
                    if (listening)
                    {
                        registration.Listener.OnDataChange(snapshot);
                    }
                });
            }
        }

        // Writes.

        internal static void Write(string[] path, object node)
        {
            if (path.Length > 0 && path[0] == ".info")
            {
                throw new Java.Lang.Exception("Invalid write location: " + Join(path));
            }
            Change(tree => SetAt(tree, path, node));
            Backend.RunOnWorker(Check);
        }

        internal static void WriteOnDisconnect(string[] path, object node)
        {
            lock (DisconnectWrites)
            {
                DisconnectWrites[Join(path)] = new KeyValuePair<string[], object>(path, node);
            }
        }

        /// <summary>The app process ends: its listeners go and the writes left for a disconnect are
        /// made (without callbacks: nobody of this app listens any more).</summary>
        internal static void EndSession()
        {
            lock (Registrations)
            {
                Registrations.Clear();
            }
            List<KeyValuePair<string[], object>> writes;
            lock (DisconnectWrites)
            {
                writes = DisconnectWrites.Values.ToList();
                DisconnectWrites.Clear();
            }
            // A folder removed meanwhile (a test's temporary one) is not made again for them.
            if (writes.Count > 0 && Directory.Exists(Backend.FolderPath))
            {
                try
                {
                    Change(tree => writes.ForEach(w => SetAt(tree, w.Key, w.Value)));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Firebase stand-in: the on-disconnect writes failed: " + e.Message);
                }
            }
        }

        // The tree.

        private static object NodeAt(SortedDictionary<string, object> tree, string[] path)
        {
            if (path.Length > 0 && path[0] == ".info")
            {
                // Only .info/connected has a value here. Firebase also serves other .info
                // children, such as serverTimeOffset, which read as null in this stub.
                return path.Length == 2 && path[1] == "connected" ? (object)true : null;
            }
            object node = tree;
            foreach (string key in path)
            {
                object child = null;
                if (!(node is SortedDictionary<string, object> map) || !map.TryGetValue(key, out child))
                {
                    return null;
                }
                node = child;
            }
            return node;
        }

        private static void SetAt(SortedDictionary<string, object> tree, string[] path, object node)
        {
            if (path.Length == 0)
            {
                tree.Clear();
                if (node is SortedDictionary<string, object> map)
                {
                    foreach (KeyValuePair<string, object> pair in map)
                    {
                        tree[pair.Key] = pair.Value;
                    }
                }
                return;
            }
            var parents = new List<SortedDictionary<string, object>> { tree };
            SortedDictionary<string, object> current = tree;
            for (int i = 0; i < path.Length - 1; i++)
            {
                object child;
                if (!current.TryGetValue(path[i], out child) || !(child is SortedDictionary<string, object>))
                {
                    if (node == null)
                    {
                        return;
                    }
                    child = NewMap();
                    current[path[i]] = child;
                }
                current = (SortedDictionary<string, object>)child;
                parents.Add(current);
            }
            if (node != null)
            {
                current[path[path.Length - 1]] = node;
                return;
            }
            current.Remove(path[path.Length - 1]);
            // Firebase keeps no empty maps.
            for (int i = parents.Count - 1; i > 0 && parents[i].Count == 0; i--)
            {
                parents[i - 1].Remove(path[i - 1]);
            }
        }

        private static SortedDictionary<string, object> NewMap()
        {
            return new SortedDictionary<string, object>(StringComparer.Ordinal);
        }

        // The file.

        private static string FilePath
        {
            get { return Path.Combine(Backend.Folder, "database.json"); }
        }

        private static SortedDictionary<string, object> Read()
        {
            string file = FilePath;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (!File.Exists(file))
                    {
                        return NewMap();
                    }
                    using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                    {
                        return FromJson(document.RootElement) as SortedDictionary<string, object> ?? NewMap();
                    }
                }
                catch (Exception e) when ((e is IOException || e is JsonException) && attempt < 50)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>Read, change and write the tree while holding the lock file (other processes wait).</summary>
        private static void Change(Action<SortedDictionary<string, object>> change)
        {
            lock (FileGate)
            {
                string file = FilePath;
                using (LockFile(file + ".lock"))
                {
                    SortedDictionary<string, object> tree = Read();
                    change(tree);
                    string temporary = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
                    File.WriteAllText(temporary, Serialize(tree, true));
                    File.Move(temporary, file, true);
                }
            }
        }

        private static FileStream LockFile(string path)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (DateTime.UtcNow < end)
                {
                    Thread.Sleep(5);
                }
            }
        }

        private static object FromJson(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    SortedDictionary<string, object> map = NewMap();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        object child = FromJson(property.Value);
                        if (child != null)
                        {
                            map[property.Name] = child;
                        }
                    }
                    return map.Count == 0 ? null : map;
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    return null;
                default:
                    // Numbers and arrays are not written by the app: they are kept as their text.
                    return element.GetRawText();
            }
        }

        private static string Serialize(object node, bool indented)
        {
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteJson(writer, node);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static void WriteJson(Utf8JsonWriter writer, object node)
        {
            if (node is SortedDictionary<string, object> map)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in map)
                {
                    writer.WritePropertyName(pair.Key);
                    WriteJson(writer, pair.Value);
                }
                writer.WriteEndObject();
            }
            else if (node is bool flag)
            {
                writer.WriteBooleanValue(flag);
            }
            else if (node is string text)
            {
                writer.WriteStringValue(text);
            }
            else
            {
                writer.WriteNullValue();
            }
        }

        /// <summary>A map value as Java shows one: {key=value, ...}.</summary>
        private sealed class JavaMap : Java.Lang.Object
        {
            private readonly SortedDictionary<string, object> _map;

            public JavaMap(SortedDictionary<string, object> map)
            {
                _map = map;
            }

            public override string ToString()
            {
                return "{" + string.Join(", ", _map.Select(p => p.Key + "=" + (ToJava(p.Value)?.ToString() ?? "null"))) + "}";
            }
        }
    }
}

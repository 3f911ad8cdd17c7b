// Stand-in for Android.Content.ISharedPreferences (Mono.Android): one default preferences store,
// kept as shared_prefs.xml in the storage folder (Android's own XML form).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor
    {
        void Apply();

        ISharedPreferencesEditor PutBoolean(string key, bool value);
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly object Sync = new object();
        private static SharedPreferences _default;
        private readonly string _file;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
            {
                // Only boolean and string entries are loaded; int, long, float and string set
                // entries that Android writes in this XML form are dropped.
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    string name = (string)element.Attribute("name");
                    if (element.Name.LocalName == "boolean")
                    {
                        _values[name] = (string)element.Attribute("value") == "true";
                    }
                    else if (element.Name.LocalName == "string")
                    {
                        _values[name] = element.Value;
                    }
                }
            }
        }

        /// <summary>The store of the current storage folder.</summary>
        public static SharedPreferences Default
        {
            get
            {
                // The file sits in the external storage folder, not in the app's private
                // shared_prefs folder where Android keeps one file per store.
                string file = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "shared_prefs.xml");
                lock (Sync)
                {
                    if (_default == null || _default._file != file)
                    {
                        _default = new SharedPreferences(file);
                    }
                    return _default;
                }
            }
        }

        public bool GetBoolean(string key, bool defValue)
        {
            lock (Sync)
            {
                object value;
                // A key that holds a string gives defValue here, where Android throws
                // ClassCastException.
                return _values.TryGetValue(key, out value) && value is bool b ? b : defValue;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (Sync)
            {
                object value;
                return _values.TryGetValue(key, out value) && value is string s ? s : defValue;
            }
        }

        public bool Contains(string key)
        {
            lock (Sync)
            {
                return _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public void Put(string key, object value)
        {
            lock (Sync)
            {
                _values[key] = value;
                Save();
            }
        }

        private void Save()
        {
            var root = new XElement("map");
            foreach (KeyValuePair<string, object> pair in _values.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (pair.Value is bool b)
                {
                    root.Add(new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false")));
                }
                else
                {
                    root.Add(new XElement("string", new XAttribute("name", pair.Key), pair.Value?.ToString() ?? string.Empty));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            new XDocument(root).Save(_file);
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public void Apply()
            {
                // The file is written at once on the caller's thread, while Android's Apply
                // updates memory at once and writes to disk in the background.
                lock (Sync)
                {
                    foreach (KeyValuePair<string, object> pair in _changes)
                    {
                        _owner._values[pair.Key] = pair.Value;
                    }
                    _owner.Save();
                }
            }
        }
    }
}

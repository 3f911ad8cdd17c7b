// Stand-in for Android.OS (Mono.Android): bundles, binders, the build version, handlers and
// StrictMode.
using System;
using System.Collections.Generic;
using Android.Driver;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }

        internal Bundle(Bundle other)
        {
            PutAll(other);
        }

        internal int Count { get { return _values.Count; } }

        internal IEnumerable<string> Keys { get { return _values.Keys; } }

        internal object Get(string key)
        {
            object value;
            return key != null && _values.TryGetValue(key, out value) ? value : null;
        }

        internal void Put(string key, object value)
        {
            _values[key] = value;
        }

        internal void PutAll(Bundle other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return Get(key) is bool value ? value : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            return Get(key) is int value ? value : defaultValue;
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public void PutBoolean(string key, bool value)
        {
            Put(key, value);
        }

        public void PutInt(string key, int value)
        {
            Put(key, value);
        }

        public void PutString(string key, string value)
        {
            Put(key, value);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in _values)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            return "Bundle[{" + string.Join(", ", parts) + "}]";
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always P in this stub, while Android reports the API level of the device running the
            /// app.
            /// </summary>
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
        }
    }

    /// <summary>Runs posted actions on the UI thread (the thread that started the phone): inline
    /// when posted from it, otherwise at the next pump.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }

        public bool Post(Action action)
        {
            Phone.RunOnUi(action);
            return true;
        }
    }

    public static class StrictMode
    {
        /// <summary>
        /// Ignores the policy, while Android installs it for the process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            private VmPolicy() { }

            public sealed class Builder : Java.Lang.Object
            {
                public Builder() { }

                public VmPolicy Build() { return new VmPolicy(); }
            }
        }
    }
}

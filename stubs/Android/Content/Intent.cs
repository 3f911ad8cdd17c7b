// Stand-in for Android.Content.Intent, IntentFilter and ActivityFlags (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        ReorderToFront = 0x20000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        private Bundle _extras;
        private readonly List<string> _categories = new List<string>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The class this intent names, or null for an implicit intent.</summary>
        internal Type Component { get; set; }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString { get { return Data?.ToString(); } }

        internal string Type { get; private set; }

        internal ActivityFlags Flags { get; private set; }

        internal IList<string> Categories { get { return _categories; } }

        public Bundle Extras { get { return _extras == null ? null : new Bundle(_extras); } }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        /// <summary>Null when the extra is not a parcelable (a string, for instance), as on Android.</summary>
        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return _extras?.Get(name) as IParcelable as Java.Lang.Object;
        }

        public Intent PutExtra(string name, int value)
        {
            Extras0.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras0.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            Extras0.Put(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            Extras0.PutAll(extras);
            return this;
        }

        private Bundle Extras0
        {
            get
            {
                if (_extras == null)
                {
                    _extras = new Bundle();
                }
                return _extras;
            }
        }

        /// <summary>A copy; a pending intent sends one, filled with what the sender adds.</summary>
        internal Intent Clone()
        {
            var copy = new Intent { Component = Component, Action = Action, Data = Data, Type = Type, Flags = Flags };
            copy._categories.AddRange(_categories);
            if (_extras != null)
            {
                copy._extras = new Bundle(_extras);
            }
            return copy;
        }

        internal void FillIn(Intent other)
        {
            if (Action == null)
            {
                Action = other.Action;
            }
            if (Data == null)
            {
                Data = other.Data;
            }
            if (other._extras != null)
            {
                Extras0.PutAll(other._extras);
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }
            if (Component != null)
            {
                parts.Add("cmp=" + Component.Name);
            }
            if (_extras != null && _extras.Count > 0)
            {
                parts.Add("(has extras)");
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }
}

// Stand-in for Android.Preferences (Mono.Android): a PreferenceFragment reads
// Resources/xml/<Name>.xml into typed preferences whose values live in the default shared
// preferences; the driver (Device.Pref) changes or clicks them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Driver;

namespace Android.Preferences
{
    public class Preference : Java.Lang.Object
    {
        public Preference() { }

        /// <summary>
        /// Key and Title are internal in this stub, while Mono.Android's Preference exposes both as
        /// public properties.
        /// </summary>
        internal string Key { get; set; }
        internal string Title { get; set; }
        internal string DefaultValue { get; set; }
        internal bool IsCategory { get; set; }

        public string Summary { get; set; }

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        /// <summary>Offers a new value to the listeners; true when accepted.</summary>
        internal bool CallChange(Java.Lang.Object newValue)
        {
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange?.Invoke(this, args);
            return args.Handled;
        }

        internal bool CallClick()
        {
            var args = new PreferenceClickEventArgs(true, this);
            PreferenceClick?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>Takes the stored value, or stores the default.</summary>
        internal virtual void Attach() { }

        /// <summary>The value as the driver gives it ("true", an entry value, a text).</summary>
        internal virtual Java.Lang.Object Parse(string value)
        {
            return value;
        }

        internal virtual void Accept(Java.Lang.Object value) { }

        internal virtual string Describe()
        {
            return Summary;
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }

            public Java.Lang.Object NewValue { get; }
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }
        }
    }

    public class CheckBoxPreference : Preference
    {
        private bool _checked;

        public CheckBoxPreference() { }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                if (Key != null)
                {
                    SharedPreferences.Default.Put(Key, value);
                }
            }
        }

        internal override void Attach()
        {
            if (Key != null && SharedPreferences.Default.Contains(Key))
            {
                _checked = SharedPreferences.Default.GetBoolean(Key, false);
            }
            else
            {
                Checked = DefaultValue == "true";
            }
        }

        internal override Java.Lang.Object Parse(string value)
        {
            return new Java.Lang.Boolean(value == null ? !Checked : bool.Parse(value));
        }

        internal override void Accept(Java.Lang.Object value)
        {
            Checked = (bool)value;
        }

        internal override string Describe()
        {
            return (Checked ? "[x]" : "[ ]") + (Summary == null ? string.Empty : " " + Summary);
        }
    }

    public class EditTextPreference : Preference
    {
        private string _text;

        public EditTextPreference() { }

        /// <summary>
        /// Text is internal in this stub, while Mono.Android's EditTextPreference has a public Text
        /// property.
        /// </summary>
        internal string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Key != null)
                {
                    SharedPreferences.Default.Put(Key, value);
                }
            }
        }

        internal override void Attach()
        {
            // Unlike the check box, a key with no stored value does not get the default written
            // back, while Android's EditTextPreference persists the default in that case.
            _text = Key == null ? DefaultValue : SharedPreferences.Default.GetString(Key, DefaultValue);
        }

        internal override void Accept(Java.Lang.Object value)
        {
            Text = value?.ToString();
        }

        internal override string Describe()
        {
            return Summary ?? _text;
        }
    }

    public class ListPreference : Preference
    {
        private string _value;

        public ListPreference() { }

        /// <summary>
        /// Internal here, while Android's ListPreference exposes its entries and entry values
        /// publicly through get and set methods.
        /// </summary>
        internal string[] Entries { get; set; } = new string[0];
        internal string[] EntryValues { get; set; } = new string[0];

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (Key != null)
                {
                    SharedPreferences.Default.Put(Key, value);
                }
            }
        }

        internal override void Attach()
        {
            // As with EditTextPreference, the default is not stored when the key has no value,
            // while Android's ListPreference stores it.
            _value = Key == null ? DefaultValue : SharedPreferences.Default.GetString(Key, DefaultValue);
        }

        internal override void Accept(Java.Lang.Object value)
        {
            Value = value?.ToString();
        }

        internal override string Describe()
        {
            int index = Array.IndexOf(EntryValues, _value);
            return _value + (index >= 0 && index < Entries.Length ? " (" + Entries[index] + ")" : string.Empty);
        }
    }

    public class PreferenceFragment : Android.App.Fragment
    {
        internal List<Preference> Preferences { get; } = new List<Preference>();

        public void AddPreferencesFromResource(int preferencesResId)
        {
            XDocument document = ResourceTable.LoadXml("xml", preferencesResId);
            if (document == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Preferences resource " + (ResourceTable.NameOf(preferencesResId) ?? preferencesResId.ToString()) + " not found");
            }
            Add(document.Root);
        }

        private void Add(XElement group)
        {
            foreach (XElement element in group.Elements())
            {
                Preference preference;
                switch (element.Name.LocalName)
                {
                    case "CheckBoxPreference":
                    // SwitchPreference is read as a CheckBoxPreference here, while Android creates
                    // its own SwitchPreference class.
                    case "SwitchPreference":
                        preference = new CheckBoxPreference();
                        break;
                    case "EditTextPreference":
                        preference = new EditTextPreference();
                        break;
                    case "ListPreference":
                        var list = new ListPreference();
                        string entries = ResourceTable.Attr(element, "entries");
                        string values = ResourceTable.Attr(element, "entryValues");
                        if (entries != null)
                        {
                            list.Entries = ResourceTable.GetStringArray(ResourceTable.IdFor(entries));
                        }
                        if (values != null)
                        {
                            list.EntryValues = ResourceTable.GetStringArray(ResourceTable.IdFor(values));
                        }
                        preference = list;
                        break;
                    case "PreferenceCategory":
                    case "PreferenceScreen":
                        preference = new Preference { IsCategory = true };
                        break;
                    default:
                        // Any other element name gives a plain Preference, while Android's
                        // inflater creates the named class or throws InflateException when no such
                        // class exists.
                        preference = new Preference();
                        break;
                }
                preference.Key = ResourceTable.Attr(element, "key");
                preference.Title = ResourceTable.ResolveText(ResourceTable.Attr(element, "title"));
                preference.Summary = ResourceTable.ResolveText(ResourceTable.Attr(element, "summary"));
                preference.DefaultValue = ResourceTable.ResolveText(ResourceTable.Attr(element, "defaultValue"));
                preference.Attach();
                Preferences.Add(preference);
                if (preference.IsCategory)
                {
                    Add(element);
                }
            }
        }

        public Preference FindPreference(string key)
        {
            return Preferences.FirstOrDefault(p => p.Key == key);
        }
    }

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferences.Default;
        }
    }
}

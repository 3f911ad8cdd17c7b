// Part of the Android stand-in: finds the app's Resource class (through its
// ResourceDesignerAttribute), maps ids to names, and reads the resource files next to the app
// assembly (Resources/<kind>/<Name>.<ext>, values from Resources/values*/*.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Driver
{
    internal static class ResourceTable
    {
        public const string AndroidNs = "http://schemas.android.com/apk/res/android";

        private static readonly object Sync = new object();
        private static Assembly _preferred;
        private static bool _loaded;
        private static Assembly _appAssembly;
        private static string _directory;
        // kind ("id", "layout", ...; framework kinds as "android:id") -> name -> id
        private static readonly Dictionary<string, Dictionary<string, int>> ByName = new Dictionary<string, Dictionary<string, int>>();
        private static readonly Dictionary<int, KeyValuePair<string, string>> ById = new Dictionary<int, KeyValuePair<string, string>>();
        private static int _nextDynamicId = 0x7F7F0000;
        private static string _language;
        private static Dictionary<string, string> _strings;
        private static Dictionary<string, string[]> _arrays;

        /// <summary>The assembly to look in first (the one given to Device.Start).</summary>
        public static void Prefer(Assembly assembly)
        {
            lock (Sync)
            {
                _preferred = assembly;
                _loaded = false;
                ByName.Clear();
                ById.Clear();
                _strings = null;
                _arrays = null;
                _language = null;
            }
        }

        public static Assembly AppAssembly
        {
            get
            {
                Load();
                return _appAssembly;
            }
        }

        /// <summary>The folder holding Resources/ and Assets/.</summary>
        public static string Directory
        {
            get
            {
                Load();
                return _directory;
            }
        }

        /// <summary>The language of values-xx folders to prefer (Resources.UpdateConfiguration).</summary>
        public static string Language
        {
            get { return _language; }
            set
            {
                lock (Sync)
                {
                    if (value != _language)
                    {
                        _language = value;
                        _strings = null;
                        _arrays = null;
                    }
                }
            }
        }

        private static void Load()
        {
            lock (Sync)
            {
                if (_loaded)
                {
                    return;
                }
                _loaded = true;
                Type resourceType = null;
                IEnumerable<Assembly> candidates = AppDomain.CurrentDomain.GetAssemblies();
                if (_preferred != null)
                {
                    candidates = new[] { _preferred }.Concat(candidates.Where(a => a != _preferred));
                }
                foreach (Assembly assembly in candidates)
                {
                    if (assembly.IsDynamic)
                    {
                        continue;
                    }
                    ResourceDesignerAttribute designer;
                    try
                    {
                        designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (designer != null && designer.IsApplication)
                    {
                        resourceType = assembly.GetType(designer.FullName);
                        _appAssembly = assembly;
                        break;
                    }
                }
                if (_appAssembly == null)
                {
                    _appAssembly = _preferred;
                }
                string location = _appAssembly?.Location;
                _directory = string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : System.IO.Path.GetDirectoryName(location);
                if (resourceType != null)
                {
                    AddKinds(resourceType, string.Empty);
                }
                AddKinds(typeof(Android.Resource), "android:");
            }
        }

        private static void AddKinds(Type resourceType, string prefix)
        {
            foreach (Type nested in resourceType.GetNestedTypes())
            {
                string kind = prefix + nested.Name.ToLowerInvariant();
                foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.FieldType == typeof(int))
                    {
                        Register(kind, field.Name, (int)field.GetValue(null));
                    }
                }
            }
        }

        private static void Register(string kind, string name, int id)
        {
            Dictionary<string, int> names;
            if (!ByName.TryGetValue(kind, out names))
            {
                names = new Dictionary<string, int>();
                ByName[kind] = names;
            }
            names[name] = id;
            if (!ById.ContainsKey(id))
            {
                ById[id] = new KeyValuePair<string, string>(kind, name);
            }
        }

        /// <summary>The name of an id ("main_user"; framework ids as "android:text1"), or null.</summary>
        public static string NameOf(int id)
        {
            Load();
            lock (Sync)
            {
                KeyValuePair<string, string> entry;
                if (!ById.TryGetValue(id, out entry))
                {
                    return null;
                }
                return entry.Key.StartsWith("android:") ? "android:" + Snake(entry.Value) : entry.Value;
            }
        }

        /// <summary>The kind ("layout", "menu", "android:id", ...) of an id, or null.</summary>
        public static string KindOf(int id)
        {
            Load();
            lock (Sync)
            {
                KeyValuePair<string, string> entry;
                return ById.TryGetValue(id, out entry) ? entry.Key : null;
            }
        }

        /// <summary>The id of a name of a kind; case is ignored when there is no exact match; 0 when none.</summary>
        public static int IdOf(string kind, string name)
        {
            Load();
            lock (Sync)
            {
                Dictionary<string, int> names;
                if (name == null || !ByName.TryGetValue(kind, out names))
                {
                    return 0;
                }
                int id;
                if (names.TryGetValue(name, out id))
                {
                    return id;
                }
                foreach (KeyValuePair<string, int> pair in names)
                {
                    if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return pair.Value;
                    }
                }
                return 0;
            }
        }

        /// <summary>A reference in a resource file ("@+id/x", "@id/x", "@android:id/text1",
        /// "@drawable/y") as an id; a view id missing from the Resource class gets a new one.</summary>
        public static int IdFor(string reference)
        {
            if (string.IsNullOrEmpty(reference) || !reference.StartsWith("@"))
            {
                return 0;
            }
            string body = reference.Substring(1).TrimStart('+');
            bool framework = body.StartsWith("android:");
            if (framework)
            {
                body = body.Substring("android:".Length);
            }
            int slash = body.IndexOf('/');
            if (slash < 0)
            {
                return 0;
            }
            string kind = body.Substring(0, slash);
            string name = body.Substring(slash + 1);
            int id = framework ? IdOf("android:" + kind, Pascal(name)) : IdOf(kind, name);
            if (id == 0 && kind == "id")
            {
                lock (Sync)
                {
                    id = _nextDynamicId++;
                    Register(framework ? "android:id" : "id", framework ? Pascal(name) : name, id);
                }
            }
            return id;
        }

        /// <summary>A view id named by the driver: an app id, else a framework id ("text1", "list").</summary>
        public static int ViewId(string name)
        {
            int id = IdOf("id", name);
            if (id == 0)
            {
                string plain = name.StartsWith("android:") ? name.Substring("android:".Length) : name;
                id = IdOf("android:id", Pascal(plain));
            }
            return id;
        }

        public static string Pascal(string snake)
        {
            var builder = new StringBuilder();
            foreach (string part in snake.Split('_'))
            {
                if (part.Length > 0)
                {
                    builder.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1));
                }
            }
            return builder.ToString();
        }

        private static string Snake(string pascal)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < pascal.Length; i++)
            {
                if (char.IsUpper(pascal[i]) && i > 0)
                {
                    builder.Append('_');
                }
                builder.Append(char.ToLowerInvariant(pascal[i]));
            }
            return builder.ToString();
        }

        /// <summary>The file Resources/&lt;folder&gt;/&lt;name&gt;.&lt;ext&gt; for the first extension that exists, or null.</summary>
        public static string FindFile(string folder, string name, params string[] extensions)
        {
            string root = System.IO.Path.Combine(Directory, "Resources");
            if (name == null || !System.IO.Directory.Exists(root))
            {
                return null;
            }
            var folders = new List<string> { System.IO.Path.Combine(root, folder) };
            // Unlike Android, which picks the folder whose qualifiers best match the device, the
            // unqualified folder is tried first. Qualified folders (any suffix after the dash) are
            // tried only after it, in the order GetDirectories returns them.
            folders.AddRange(System.IO.Directory.GetDirectories(root, folder + "-*"));
            foreach (string directory in folders)
            {
                foreach (string extension in extensions)
                {
                    string file = System.IO.Path.Combine(directory, name + extension);
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        /// <summary>The XML file of a resource id in the folder (layout, menu, xml), or null.</summary>
        public static XDocument LoadXml(string folder, int id)
        {
            string name = NameOf(id);
            if (name == null || name.StartsWith("android:"))
            {
                return null;
            }
            string file = FindFile(folder, name, ".xml");
            return file == null ? null : XDocument.Load(file);
        }

        /// <summary>An android: attribute of an element.</summary>
        public static string Attr(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(XName.Get(name, AndroidNs)) ?? element.Attribute(name);
            return attribute?.Value;
        }

        // Values.

        private static void LoadValues()
        {
            lock (Sync)
            {
                if (_strings != null)
                {
                    return;
                }
                var strings = new Dictionary<string, string>();
                var arrays = new Dictionary<string, string[]>();
                string root = System.IO.Path.Combine(Directory, "Resources");
                var folders = new List<string> { System.IO.Path.Combine(root, "values") };
                if (!string.IsNullOrEmpty(_language))
                {
                    // Only the plain values folder and one values-<language> folder are read, with
                    // later files overriding earlier names. Android also matches region and other
                    // qualifiers, such as values-fr-rCA, which are never read here.
                    folders.Add(System.IO.Path.Combine(root, "values-" + _language));
                }
                foreach (string folder in folders.Where(System.IO.Directory.Exists))
                {
                    foreach (string file in System.IO.Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        XDocument document = XDocument.Load(file);
                        foreach (XElement element in document.Root.Elements())
                        {
                            string name = (string)element.Attribute("name");
                            if (name == null)
                            {
                                continue;
                            }
                            if (element.Name.LocalName == "string")
                            {
                                strings[name] = Unescape(element.Value);
                            }
                            else if (element.Name.LocalName == "string-array" || element.Name.LocalName == "array")
                            {
                                arrays[name] = element.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                            }
                        }
                    }
                }
                _strings = strings;
                _arrays = arrays;
            }
        }

        private static string Unescape(string text)
        {
            string value = text.Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }
            var builder = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    builder.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
                }
                else
                {
                    builder.Append(value[i]);
                }
            }
            return builder.ToString();
        }

        public static string GetString(int id)
        {
            string name = NameOf(id);
            LoadValues();
            string value;
            if (name == null || !_strings.TryGetValue(name, out value))
            {
                throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            }
            return ResolveText(value);
        }

        public static string[] GetStringArray(int id)
        {
            string name = NameOf(id);
            LoadValues();
            string[] value;
            if (name == null || !_arrays.TryGetValue(name, out value))
            {
                throw new Android.Content.Res.Resources.NotFoundException("String array resource ID #0x" + id.ToString("x"));
            }
            return value.Select(ResolveText).ToArray();
        }

        /// <summary>A text attribute: "@string/x" is looked up, anything else is literal.</summary>
        public static string ResolveText(string text)
        {
            if (text != null && text.StartsWith("@string/"))
            {
                LoadValues();
                string value;
                return _strings.TryGetValue(text.Substring("@string/".Length), out value) ? value : text;
            }
            return text;
        }

        // Drawables.

        public static Drawable LoadDrawable(string reference)
        {
            if (reference == null || !reference.StartsWith("@"))
            {
                return null;
            }
            return LoadDrawable(IdFor(reference), reference);
        }

        public static Drawable LoadDrawable(int id)
        {
            return LoadDrawable(id, null);
        }

        private static Drawable LoadDrawable(int id, string reference)
        {
            string name = NameOf(id) ?? reference?.Substring(reference.IndexOf('/') + 1);
            if (name == null || name.StartsWith("android:"))
            {
                // Framework drawables and ids with no name give an empty bitmap here. Android
                // would load the platform image, or throw Resources.NotFoundException for an
                // unknown id.
                return new BitmapDrawable(new Bitmap(new byte[0])) { Name = name ?? "?" };
            }
            string file = FindFile("drawable", name, ".xml", ".png", ".jpg", ".jpeg", ".gif", ".webp")
                ?? FindFile("mipmap", name, ".xml", ".png", ".jpg", ".jpeg", ".gif", ".webp");
            Drawable drawable;
            if (file == null)
            {
                // A resource with no file also gives an empty bitmap rather than the
                // NotFoundException Android throws.
                drawable = new BitmapDrawable(new Bitmap(new byte[0]));
            }
            else if (file.EndsWith(".xml"))
            {
                XElement root = XDocument.Load(file).Root;
                // XML drawables are typed only by their root element. The frames of an
                // animation-list and a shape's colour, corners and other attributes are not read,
                // so these start blank unless code sets them; Android inflates all of them.
                switch (root.Name.LocalName)
                {
                    case "animation-list":
                        drawable = new AnimationDrawable();
                        break;
                    case "shape":
                        drawable = new GradientDrawable();
                        break;
                    case "bitmap":
                        // Only the src attribute is used; gravity, tileMode and the other bitmap
                        // attributes Android reads are ignored.
                        Drawable source = LoadDrawable(Attr(root, "src"));
                        drawable = new BitmapDrawable((source as BitmapDrawable)?.Bitmap ?? new Bitmap(new byte[0]));
                        break;
                    default:
                        // Other XML roots, such as selector or layer-list, become an empty bitmap
                        // instead of the matching Android drawable class.
                        drawable = new BitmapDrawable(new Bitmap(new byte[0]));
                        break;
                }
            }
            else
            {
                drawable = new BitmapDrawable(new Bitmap(File.ReadAllBytes(file)));
            }
            drawable.Name = name;
            return drawable;
        }
    }
}

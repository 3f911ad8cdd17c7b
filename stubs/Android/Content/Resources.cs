// Stand-in for Android.Content.Res (Mono.Android): strings and string arrays from the values files,
// the configured language, and assets read from the Assets folder next to the app.
using System;
using System.IO;
using System.Linq;
using Android.Driver;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }

        public string GetString(int id)
        {
            return ResourceTable.GetString(id);
        }

        public string[] GetStringArray(int id)
        {
            return ResourceTable.GetStringArray(id);
        }

        /// <summary>
        /// Only the locale's language is kept; the metrics and every other part of the
        /// configuration are ignored, unlike Android, which applies them all.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            if (config?.Locale != null)
            {
                ResourceTable.Language = config.Locale.Language;
            }
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }

        public Java.Util.Locale Locale { get; set; }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }

        private static string Full(string path)
        {
            return System.IO.Path.Combine(ResourceTable.Directory, "Assets", path.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public string[] List(string path)
        {
            string directory = Full(path);
            if (!Directory.Exists(directory))
            {
                return new string[0];
            }
            return Directory.GetFileSystemEntries(directory).Select(System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public Stream Open(string fileName)
        {
            string file = Full(fileName);
            if (!File.Exists(file))
            {
                throw new Java.IO.IOException(fileName);
            }
            return File.OpenRead(file);
        }
    }
}

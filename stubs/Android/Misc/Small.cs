// Stand-in for small parts of Mono.Android: Android.Text, Android.Util, Android.Webkit.MimeTypeMap,
// the Android.Database cursor, and empty placeholders for namespaces that the code only names in
// using lines (Android.Media, Android.Support.Design.Widget, Android.Support.V4.Widget,
// Android.Support.V7.Widget).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        TextVariationUri = 16
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        internal AfterTextChangedEventArgs() { }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Has no members in this stub, unlike Android's Log, which has the static logging methods.
    /// </summary>
    public static class Log
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics() { }
    }

    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second)
        {
            First = first;
            Second = second;
        }

        public Java.Lang.Object First { get; }

        public Java.Lang.Object Second { get; }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// A fixed table of these extensions only; Android's map knows many more, and an extension
        /// missing here gives null even where Android has a type for it.
        /// </summary>
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" },
            { "bmp", "image/bmp" }, { "webp", "image/webp" }, { "mp3", "audio/mpeg" }, { "wav", "audio/x-wav" },
            { "ogg", "audio/ogg" }, { "m4a", "audio/mp4" }, { "aac", "audio/aac" }, { "flac", "audio/flac" },
            { "mid", "audio/midi" }, { "mp4", "video/mp4" }, { "3gp", "video/3gpp" }, { "avi", "video/avi" },
            { "mkv", "video/x-matroska" }, { "webm", "video/webm" }, { "txt", "text/plain" }, { "html", "text/html" },
            { "xml", "text/xml" }, { "pdf", "application/pdf" }, { "zip", "application/zip" }
        };

        private MimeTypeMap() { }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out type) ? type : null;
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        bool IsAfterLast { get; }

        void Close();

        int GetColumnIndex(string columnName);

        int GetColumnIndexOrThrow(string columnName);

        string GetString(int columnIndex);

        bool MoveToFirst();

        bool MoveToNext();
    }

    /// <summary>A cursor over rows held in memory.</summary>
    internal sealed class ListCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<Dictionary<string, string>> _rows;
        private int _position = -1;

        public ListCursor(string[] columns, List<Dictionary<string, string>> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count { get { return _rows.Count; } }

        public bool IsAfterLast { get { return _position >= _rows.Count; } }

        public void Close() { }

        public int GetColumnIndex(string columnName)
        {
            return Array.IndexOf(_columns, columnName);
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = GetColumnIndex(columnName);
            if (index < 0)
            {
                throw new ArgumentException("column '" + columnName + "' does not exist");
            }
            return index;
        }

        public string GetString(int columnIndex)
        {
            string value;
            return _rows[_position].TryGetValue(_columns[columnIndex], out value) ? value : null;
        }

        public bool MoveToFirst()
        {
            _position = 0;
            return _rows.Count > 0;
        }

        public bool MoveToNext()
        {
            _position++;
            return _position < _rows.Count;
        }
    }
}

namespace Android.Media
{
    /// <summary>Placeholder: the code only names this namespace in using lines.</summary>
    public static class MediaNamespace
    {
    }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Placeholder: the code only names this namespace in using lines.</summary>
    public static class DesignWidgetNamespace
    {
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>Placeholder: the code only names this namespace in using lines.</summary>
    public static class V4WidgetNamespace
    {
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>Placeholder: the code only names this namespace in using lines.</summary>
    public static class V7WidgetNamespace
    {
    }
}

// Stand-in for Android.Net.Uri (Mono.Android): parses "scheme:" strings; Path is decoded.
using System;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text ?? string.Empty;
            int colon = _text.IndexOf(':');
            int slash = _text.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                Scheme = _text.Substring(0, colon);
            }
        }

        public string Scheme { get; }

        /// <summary>The decoded path: "/a b.jpg" for "file:///a%20b.jpg".</summary>
        public string Path
        {
            get
            {
                string rest = Scheme == null ? _text : _text.Substring(Scheme.Length + 1);
                if (rest.StartsWith("//"))
                {
                    int start = rest.IndexOf('/', 2);
                    rest = start < 0 ? string.Empty : rest.Substring(start);
                }
                int end = rest.IndexOfAny(new[] { '?', '#' });
                if (end >= 0)
                {
                    rest = rest.Substring(0, end);
                }
                return System.Uri.UnescapeDataString(rest);
            }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            // Only %, space, # and ? are escaped here, while Android's Uri.fromFile escapes every
            // character outside the unreserved set and the slash.
            string path = file.AbsolutePath.Replace("%", "%25").Replace(" ", "%20").Replace("#", "%23").Replace("?", "%3F");
            return new Uri("file://" + path);
        }

        public override string ToString()
        {
            return _text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other._text == _text;
        }

        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }
    }
}

// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): a Bitmap keeps the
// encoded bytes it was decoded from (and writes them back on Compress); drawables keep the state
// the code sets.
using System;
using System.IO;
using Android.Content.Res;
using Android.Driver;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] data)
        {
            // Keeps the encoded bytes and reads only the size from the header; no pixels are
            // decoded, unlike Android.
            Data = data ?? new byte[0];
            int width;
            int height;
            Measure(Data, out width, out height);
            Width = width;
            Height = height;
        }

        internal byte[] Data { get; }
        /// <summary>The file or resource it was decoded from, for the screen.</summary>
        internal string Source { get; set; }
        internal int Width { get; }
        internal int Height { get; }
        internal bool IsRecycled { get; private set; }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Ignores format and quality and writes the original bytes unchanged, so a PNG stays
            // PNG even when Jpeg is asked for; Android re-encodes.
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        public void Recycle()
        {
            // Only sets a flag that Describe shows; Android also frees the pixels.
            IsRecycled = true;
        }

        /// <summary>The size in a PNG, GIF or JPEG header; 1 x 1 otherwise.</summary>
        internal static void Measure(byte[] data, out int width, out int height)
        {
            width = 1;
            height = 1;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            else if (data.Length >= 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
            {
                width = data[6] | (data[7] << 8);
                height = data[8] | (data[9] << 8);
            }
            else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + length;
                }
            }
        }

        internal static string MimeType(byte[] data)
        {
            if (data.Length >= 4 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return "image/png";
            }
            if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            {
                return "image/jpeg";
            }
            if (data.Length >= 4 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8')
            {
                return "image/gif";
            }
            if (data.Length >= 2 && data[0] == 'B' && data[1] == 'M')
            {
                return "image/bmp";
            }
            if (data.Length >= 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' && data[8] == 'W' && data[9] == 'E' && data[10] == 'B' && data[11] == 'P')
            {
                return "image/webp";
            }
            return null;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string _name;

            private CompressFormat(string name)
            {
                _name = name;
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");

            public static CompressFormat Png { get; } = new CompressFormat("PNG");

            public override string ToString() { return _name; }
        }
    }

    public sealed class Rect : Java.Lang.Object
    {
        /// <summary>
        /// Empty, unlike Android's Rect with its four edges; DecodeStream never fills it.
        /// </summary>
        public Rect() { }
    }

    /// <summary>Decodes what looks like an image (PNG, JPEG, GIF, BMP, WebP); null otherwise.</summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id)
        {
            // A resource without a file gives a 1 x 1 bitmap with no data here, where Android
            // gives null.
            var drawable = ResourceTable.LoadDrawable(id) as BitmapDrawable;
            if (drawable?.Bitmap != null && drawable.Bitmap.Source == null)
            {
                drawable.Bitmap.Source = drawable.Name;
            }
            return drawable?.Bitmap;
        }

        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            var buffer = new MemoryStream();
            @is.CopyTo(buffer);
            byte[] data = buffer.ToArray();
            string mime = Bitmap.MimeType(data);
            if (mime == null)
            {
                return null;
            }
            var bitmap = new Bitmap(data) { Source = (@is as FileStream)?.Name };
            // InSampleSize is ignored, so nothing is scaled down as Android would do. BMP and WebP
            // are accepted but measure as 1 x 1.
            if (opts != null)
            {
                opts.OutWidth = bitmap.Width;
                opts.OutHeight = bitmap.Height;
                opts.OutMimeType = mime;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            return bitmap;
        }

        public class Options : Java.Lang.Object
        {
            public Options() { }

            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutHeight { get; set; }

            public string OutMimeType { get; set; }

            public int OutWidth { get; set; }
        }
    }

    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Blue { get { return new Color(unchecked((int)0xFF0000FF)); } }

        public static Color Gray { get { return new Color(unchecked((int)0xFF888888)); } }

        public static Color Red { get { return new Color(unchecked((int)0xFFFF0000)); } }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }

        /// <summary>"blue", "gray", "red" or #AARRGGBB.</summary>
        internal static string Name(int argb)
        {
            if (argb == Blue)
            {
                return "blue";
            }
            if (argb == Gray)
            {
                return "gray";
            }
            if (argb == Red)
            {
                return "red";
            }
            return "#" + argb.ToString("X8");
        }

        public override string ToString() { return Name(_argb); }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>The resource or file it came from, for the screen.</summary>
        internal string Name { get; set; }

        internal virtual string Describe()
        {
            return GetType().Name + (Name == null ? string.Empty : " " + Name);
        }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        internal override string Describe()
        {
            string source = Name ?? Bitmap?.Source;
            return GetType().Name + (source == null ? string.Empty : " " + source) + (Bitmap != null && Bitmap.IsRecycled ? " recycled" : string.Empty);
        }
    }

    public class DrawableContainer : Drawable
    {
        internal int Frame { get; private set; }

        public bool SelectDrawable(int index)
        {
            Frame = index;
            return true;
        }
    }

    public class AnimationDrawable : DrawableContainer
    {
        internal bool IsRunning { get; private set; }

        public void Start()
        {
            // Only sets a flag; frames never advance, unlike Android.
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        internal override string Describe()
        {
            return base.Describe() + (IsRunning ? " running" : " stopped");
        }
    }

    public class GradientDrawable : Drawable
    {
        internal int? Color { get; private set; }

        public void SetColor(int argb)
        {
            Color = argb;
        }

        internal override string Describe()
        {
            return base.Describe() + (Color.HasValue ? " " + Android.Graphics.Color.Name(Color.Value) : string.Empty);
        }
    }
}

// Stand-in for the Java types of Mono.Android that the code calls (java.lang, java.io, java.util).
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Object() { }

        protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// The handle is always IntPtr.Zero in this stub, unlike Mono.Android, where it is the JNI
        /// reference of the Java peer object.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }

        /// <summary>
        /// Dispose does nothing here, while Mono.Android releases the JNI reference.
        /// </summary>
        public void Dispose() { }

        public static implicit operator Object(bool value) { return new Boolean(value); }

        public static implicit operator Object(string value) { return value == null ? null : new String(value); }

        /// <summary>As Convert.ToBoolean: a missing value (null) is false.</summary>
        public static explicit operator bool(Object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is Boolean b)
            {
                return b.BooleanValue();
            }
            throw new InvalidCastException("Unable to convert " + value.GetType().Name + " to bool");
        }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) { _value = value ?? string.Empty; }

        public override string ToString() { return _value; }

        public override bool Equals(object obj) { return obj is String s && s._value == _value; }

        public override int GetHashCode() { return _value.GetHashCode(); }
    }

    public sealed class Boolean : Object
    {
        private readonly bool _value;

        public Boolean(bool value) { _value = value; }

        public static Class Type { get; } = new Class(typeof(bool));

        public bool BooleanValue() { return _value; }

        public override string ToString() { return _value ? "true" : "false"; }

        public override bool Equals(object obj) { return obj is Boolean b && b._value == _value; }

        public override int GetHashCode() { return _value.GetHashCode(); }
    }

    public sealed class Class : Object
    {
        internal Class(System.Type type) { NetType = type; }

        internal System.Type NetType { get; }

        public override string ToString() { return "class " + NetType.Name; }
    }

    public static class JavaSystem
    {
        public static string Getenv(string name) { return System.Environment.GetEnvironmentVariable(name); }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }

        public override string ToString() { return AbsolutePath; }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        private readonly Guid _guid;

        private UUID(Guid guid) { _guid = guid; }

        /// <summary>
        /// A malformed string throws FormatException here, while Java's UUID.fromString throws
        /// IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string uuid) { return new UUID(Guid.Parse(uuid)); }

        public override string ToString() { return _guid.ToString(); }
    }

    /// <summary>A language and a country. The default locale is Italian with the country of
    /// ANDROID_COUNTRY (default "IT").</summary>
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, string.Empty) { }

        internal Locale(string language, string country)
        {
            Language = (language ?? string.Empty).ToLowerInvariant();
            Country = (country ?? string.Empty).ToUpperInvariant();
        }

        public string Language { get; }

        public string Country { get; }

        public static Locale Default
        {
            // Always Italian with the country from TelephonyManager.CountryIso, unlike Android,
            // where it is the device's current default locale.
            get { return new Locale("it", Android.Telephony.TelephonyManager.CountryIso); }
        }

        public override string ToString() { return Country.Length > 0 ? Language + "_" + Country : Language; }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        private readonly string _name;

        private TimeUnit(string name, long milliseconds)
        {
            _name = name;
            Milliseconds = milliseconds;
        }

        internal long Milliseconds { get; }

        public static TimeUnit Seconds { get; } = new TimeUnit("SECONDS", 1000);

        public override string ToString() { return _name; }
    }
}

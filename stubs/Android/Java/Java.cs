// Stand-in for the Java types of Mono.Android that the code calls.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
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
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        private readonly Guid _guid;

        private UUID(Guid guid) { _guid = guid; }

        public static UUID FromString(string uuid) { return new UUID(Guid.Parse(uuid)); }

        public override string ToString() { return _guid.ToString(); }
    }
}

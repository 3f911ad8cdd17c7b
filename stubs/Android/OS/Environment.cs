// Stand-in for Android.OS.Environment: the external storage is the folder named by the
// environment variable EXTERNAL_STORAGE (as on Android), else ./storage.
namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "storage"); }
        }
    }
}

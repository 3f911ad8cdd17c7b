// Stand-in for Android.Content.PM (Mono.Android): package info (the version is the app manifest's),
// intent resolution (a viewer answers ACTION_VIEW), permissions and manifest enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Driver;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string versionName, int versionCode)
        {
            VersionName = versionName;
            VersionCode = versionCode;
        }

        public string VersionName { get; }

        public int VersionCode { get; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo(string label)
        {
            Label = label;
        }

        internal string Label { get; }

        public Drawable LoadIcon(PackageManager pm)
        {
            // The icon is an empty bitmap named after the label, not the activity's real icon.
            return new BitmapDrawable(new Bitmap(new byte[0])) { Name = Label };
        }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Properties/AndroidManifest.xml next to the app's Resources/ (the app's build copies it there).
            string manifest = Path.Combine(ResourceTable.Directory, "Properties", "AndroidManifest.xml");
            XElement root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // packageName and flags are ignored and nothing throws: any name gets this app's
            // manifest version (1.0 and 1 when missing), where Android throws
            // NameNotFoundException for an unknown package.
            return new PackageInfo((string)root?.Attribute(android + "versionName") ?? "1.0", (int?)root?.Attribute(android + "versionCode") ?? 1);
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            ResolveInfo info = ResolveActivity(intent, flags);
            return info == null ? new List<ResolveInfo>() : new List<ResolveInfo> { info };
        }

        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
        {
            if (intent.Component != null || Phone.FindActivityFor(intent) != null)
            {
                return new ResolveInfo(intent.Component?.Name ?? Phone.FindActivityFor(intent).Name);
            }
            return intent.Action == Intent.ActionView && intent.Data != null ? new ResolveInfo("viewer") : null;
        }
    }
}

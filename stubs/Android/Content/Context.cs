// Stand-in for Android.Content (Mono.Android): contexts, service connections, receivers,
// the content resolver and the dialog callback types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Driver;

namespace Android.Content
{
    /// <summary>Every context reaches the one simulated phone (Android.Driver.Phone).</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        public virtual Context ApplicationContext { get { return Phone.App; } }

        public virtual AssetManager Assets { get { return Phone.Assets; } }

        public virtual Resources Resources { get { return Phone.Resources; } }

        public virtual ContentResolver ContentResolver { get { return Phone.ContentResolver; } }

        public virtual PackageManager PackageManager { get { return Phone.PackageManager; } }

        public virtual string PackageName { get { return Phone.PackageName; } }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new Android.Views.LayoutInflater(this);
                case NotificationService:
                    return Phone.NotificationManager;
                case TelephonyService:
                    return new Android.Telephony.TelephonyManager();
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Phone.StartActivity(intent, null, -1);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Phone.StartService(service);
        }

        public virtual bool StopService(Intent name)
        {
            return Phone.StopService(name);
        }

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return Phone.BindService(service, conn, flags);
        }

        public virtual void UnbindService(IServiceConnection conn)
        {
            Phone.UnbindService(conn);
        }
    }

    public class ContextWrapper : Context
    {
        private readonly Context _base;

        public ContextWrapper(Context @base)
        {
            _base = @base;
        }

        public Context BaseContext { get { return _base; } }
    }

    /// <summary>The plain context under the application.</summary>
    internal sealed class ContextImpl : Context
    {
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        public override string ToString() { return "ComponentInfo{" + Type.FullName + "}"; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public BroadcastReceiverAttribute() { }
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
        {
            Which = which;
            IsChecked = isChecked;
        }

        public int Which { get; }

        public bool IsChecked { get; }
    }

    /// <summary>Serves file:// streams, and contacts from contacts.txt ("name|number" lines) in the
    /// storage folder.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver() { }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var rows = new List<Dictionary<string, string>>();
            string[] columns;
            if (uri != null && uri.ToString() == Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri.ToString())
            {
                columns = new[] { "_id", "data1", "display_name" };
                string file = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "contacts.txt");
                if (File.Exists(file))
                {
                    int id = 1;
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] parts = line.Split('|');
                        if (parts.Length < 2 || line.TrimStart().StartsWith("#"))
                        {
                            continue;
                        }
                        rows.Add(new Dictionary<string, string>
                        {
                            { "_id", (id++).ToString() },
                            { "data1", parts[1].Trim() },
                            { "display_name", parts[0].Trim() }
                        });
                    }
                }
            }
            else
            {
                columns = new[] { "_id", Android.Provider.MediaStore.MediaColumns.Data };
            }
            return new Android.Database.ListCursor(projection ?? columns, rows);
        }

        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file" || uri.Scheme == null)
            {
                return File.OpenRead(uri.Path);
            }
            throw new FileNotFoundException("No content provider: " + uri);
        }

        public string GetType(Android.Net.Uri uri)
        {
            if (uri.Scheme != "file")
            {
                return null;
            }
            string extension = Path.GetExtension(uri.Path).TrimStart('.').ToLowerInvariant();
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
        }
    }
}

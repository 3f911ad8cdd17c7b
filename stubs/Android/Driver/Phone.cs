// Part of the Android stand-in: the one simulated phone of the process. It keeps the UI queue, the
// activity back stack, the shown dialogs, the running services and the records, and plays the
// part of the Android system for them (Device is the public face).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Driver
{
    internal static class Phone
    {
        internal static readonly object Sync = new object();

        private static int _uiThreadId = -1;
        private static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        private static readonly HashSet<View> PendingLayouts = new HashSet<View>();
        private static bool _pumping;
        private static int _startId;

        // The back stack (UI thread only), the dialogs, the open context menu and a pending picker.
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static SimpleContextMenu ContextMenu;
        internal static Activity ContextMenuActivity;
        internal static Activity PickerActivity;
        internal static int PickerRequestCode;
        internal static Intent PickerIntent;

        // Running services by class.
        internal static readonly Dictionary<Type, ServiceRecord> Services = new Dictionary<Type, ServiceRecord>();

        // Records.
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<string> Spoken = new List<string>();
        internal static readonly List<PostedNotification> Notifications = new List<PostedNotification>();
        internal static readonly List<Exception> Errors = new List<Exception>();
        internal static readonly List<Exception> Crashes = new List<Exception>();
        internal static readonly List<Intent> ExternalIntents = new List<Intent>();

        internal static Application App { get; private set; }
        internal static Assembly AppAssembly { get; private set; }
        internal static Resources Resources { get; } = new Resources();
        internal static AssetManager Assets { get; } = new AssetManager();
        internal static ContentResolver ContentResolver { get; } = new ContentResolver();
        internal static PackageManager PackageManager { get; } = new PackageManager();
        internal static NotificationManager NotificationManager { get; } = new NotificationManager();

        internal static string PackageName
        {
            // The name is the lowered assembly name behind a fixed prefix, not the package that
            // Android reads from the manifest.
            get { return "com.companyname." + (AppAssembly?.GetName().Name ?? "app").ToLowerInvariant(); }
        }

        internal static bool IsUiThread
        {
            // Before the first Reset every thread counts as the UI thread, so RunOnUi runs work at
            // once on any thread; on Android, code off the main thread never counts as on it.
            get { return _uiThreadId < 0 || Thread.CurrentThread.ManagedThreadId == _uiThreadId; }
        }

        /// <summary>The activity on top of the back stack (not finishing).</summary>
        internal static Activity Top
        {
            get { return Stack.LastOrDefault(a => !a.Finishing && !a.Destroyed); }
        }

        /// <summary>A new phone: the caller's thread becomes the UI thread.</summary>
        internal static void Reset(Assembly app)
        {
            _uiThreadId = Thread.CurrentThread.ManagedThreadId;
            Action ignored;
            while (Queue.TryDequeue(out ignored))
            {
            }
            lock (Sync)
            {
                PendingLayouts.Clear();
                Stack.Clear();
                Dialogs.Clear();
                Services.Clear();
                Toasts.Clear();
                Spoken.Clear();
                Notifications.Clear();
                Errors.Clear();
                Crashes.Clear();
                ExternalIntents.Clear();
            }
            ContextMenu = null;
            ContextMenuActivity = null;
            PickerActivity = null;
            PickerIntent = null;
            App = null;
            AppAssembly = app;
            AndroidEnvironment.Reset();
            Android.Nfc.NfcAdapter.Reset();
            ResourceTable.Prefer(app);
        }

        internal static void SetApplication(Application app)
        {
            App = app;
        }

        internal static void Record<T>(List<T> list, T item)
        {
            lock (Sync)
            {
                list.Add(item);
            }
        }

        internal static List<T> Snapshot<T>(List<T> list)
        {
            lock (Sync)
            {
                return list.ToList();
            }
        }

        // The UI queue.

        internal static void Post(Action action)
        {
            // Posted work runs only when Pump drains the queue; nothing runs it by itself as
            // Android's main looper does.
            Queue.Enqueue(action);
        }

        /// <summary>Runs the action now on the UI thread, or queues it from another thread.</summary>
        internal static void RunOnUi(Action action)
        {
            if (IsUiThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        /// <summary>A layout pass for the view at the next pump (once however often it is asked for).</summary>
        internal static void RequestLayout(View view, Action layout)
        {
            lock (Sync)
            {
                if (!PendingLayouts.Add(view))
                {
                    return;
                }
            }
            Post(() =>
            {
                lock (Sync)
                {
                    PendingLayouts.Remove(view);
                }
                if (!(view.Root.Owner is Activity owner && owner.Destroyed))
                {
                    layout();
                }
            });
        }

        /// <summary>Runs app code; an exception that escapes goes to AndroidEnvironment.UnhandledExceptionRaiser
        /// and is recorded (Errors; Crashes when no handler took it).</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (!(e is DeviceException))
            {
                // Unlike Android, where an exception that no handler takes ends the process, here
                // it is only recorded in Crashes and the pump goes on.
                Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Record(Errors, error);
                bool handled;
                try
                {
                    handled = AndroidEnvironment.Raise(error);
                }
                catch (Exception)
                {
                    handled = false;
                }
                if (!handled)
                {
                    Record(Crashes, error);
                }
            }
        }

        /// <summary>Runs queued work and layout passes, then lets the system settle (finished
        /// activities go, results arrive, the top activity resumes and builds its menu), until
        /// nothing is left.</summary>
        internal static void Pump()
        {
            if (_pumping)
            {
                return;
            }
            _pumping = true;
            try
            {
                for (int steps = 0; steps < 100000; steps++)
                {
                    Action work;
                    if (Queue.TryDequeue(out work))
                    {
                        Guard(work);
                        continue;
                    }
                    bool settled = false;
                    Guard(() => settled = !Settle());
                    if (settled)
                    {
                        break;
                    }
                }
            }
            finally
            {
                _pumping = false;
            }
        }

        /// <summary>One settling step; true when something changed.</summary>
        private static bool Settle()
        {
            Activity finishing = Stack.LastOrDefault(a => a.Finishing);
            if (finishing != null)
            {
                Destroy(finishing);
                return true;
            }
            Activity top = Top;
            if (top == null)
            {
                return false;
            }
            if (PickerActivity == top)
            {
                // The picker covers its caller until Device.Pick or Device.Back answers it.
                if (top.Resumed)
                {
                    top.PerformPause();
                    return true;
                }
                return false;
            }
            if (!top.Resumed)
            {
                top.PerformStart();
                top.PerformResume();
                return true;
            }
            if (top.OptionsMenu == null)
            {
                top.BuildOptionsMenu();
                return true;
            }
            return false;
        }

        private static void Destroy(Activity activity)
        {
            Stack.Remove(activity);
            if (activity.Resumed)
            {
                Guard(activity.PerformPause);
            }
            Guard(activity.PerformStop);
            Guard(activity.PerformDestroy);
            foreach (Dialog dialog in Snapshot(Dialogs).Where(d => d.Owner == activity))
            {
                Guard(dialog.Dismiss);
            }
            if (ContextMenuActivity == activity)
            {
                ContextMenu = null;
                ContextMenuActivity = null;
            }
            if (PickerActivity == activity)
            {
                PickerActivity = null;
            }
            Activity caller = activity.ResultTo;
            if (activity.Finishing && caller != null && !caller.Destroyed)
            {
                Guard(() => caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData));
            }
        }

        internal static Activity ActivityOf(Context context)
        {
            while (context != null)
            {
                if (context is Activity activity)
                {
                    return activity;
                }
                context = (context as ContextWrapper)?.BaseContext;
            }
            return null;
        }

        // Activities.

        internal static void Finish(Activity activity)
        {
            activity.Finishing = true;
        }

        internal static void StartActivity(Intent intent, Activity from, int requestCode)
        {
            Post(() => DoStartActivity(intent, from, requestCode));
        }

        private static IEnumerable<Type> AppTypes()
        {
            Assembly app = AppAssembly ?? ResourceTable.AppAssembly;
            if (app == null)
            {
                return Enumerable.Empty<Type>();
            }
            try
            {
                return app.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>The app class of the kind whose [IntentFilter] takes the intent's action.</summary>
        private static Type FindFor(Intent intent, Type kind)
        {
            if (intent.Action == null)
            {
                return null;
            }
            // Only the action is matched, and the first matching class wins; categories, data and
            // MIME types, which Android also matches, are ignored.
            return AppTypes().FirstOrDefault(t => kind.IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains(intent.Action)));
        }

        internal static Type FindActivityFor(Intent intent)
        {
            return FindFor(intent, typeof(Activity));
        }

        internal static IEnumerable<Type> ReceiversFor(string action)
        {
            return AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains(action)));
        }

        internal static Type MainLauncher()
        {
            return AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true);
        }

        private static void DoStartActivity(Intent intent, Activity from, int requestCode)
        {
            Type type = intent.Component ?? FindActivityFor(intent);
            if (type == null)
            {
                // Android throws ActivityNotFoundException when nothing on the device takes an
                // intent, but nothing here throws: with a request code and a caller the intent
                // becomes the pending picker, otherwise it is only recorded in ExternalIntents.
                if (requestCode >= 0 && from != null)
                {
                    PickerActivity = from;
                    PickerRequestCode = requestCode;
                    PickerIntent = intent;
                }
                else
                {
                    Record(ExternalIntents, intent);
                }
                return;
            }
            ActivityFlags flags = intent.Flags;
            // SingleInstance has no branch below, so such an activity is launched like Multiple,
            // not kept alone in its own task as on Android.
            LaunchMode mode = type.GetCustomAttribute<ActivityAttribute>(false)?.LaunchMode ?? LaunchMode.Multiple;
            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
            {
                foreach (Activity old in Stack.AsEnumerable().Reverse().ToList())
                {
                    Destroy(old);
                }
            }
            else
            {
                Activity existing = null;
                Activity top = Top;
                if ((flags & ActivityFlags.ReorderToFront) != 0)
                {
                    existing = Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing && !a.Destroyed);
                }
                else if (mode == LaunchMode.SingleTop || (flags & ActivityFlags.SingleTop) != 0)
                {
                    existing = top != null && top.GetType() == type ? top : null;
                }
                else if (mode == LaunchMode.SingleTask || (flags & ActivityFlags.ClearTop) != 0)
                {
                    // With ClearTop on a standard activity and no SingleTop flag, Android finishes
                    // the found instance and creates a new one; here the found instance is kept
                    // and gets the intent through PerformNewIntent.
                    existing = Stack.LastOrDefault(a => a.GetType() == type && !a.Finishing && !a.Destroyed);
                    if (existing != null)
                    {
                        foreach (Activity above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                        {
                            Destroy(above);
                        }
                    }
                }
                if (existing != null)
                {
                    top = Stack.LastOrDefault(a => a.Resumed);
                    if (top != null && top != existing)
                    {
                        top.PerformPause();
                    }
                    Stack.Remove(existing);
                    Stack.Add(existing);
                    if (existing.Resumed)
                    {
                        existing.PerformPause();
                    }
                    existing.PerformNewIntent(intent);
                    existing.PerformStart();
                    existing.PerformResume();
                    return;
                }
            }
            // As on Android, the resumed activity is paused (even one that is finishing) before the
            // next one is created; a finishing one is stopped and destroyed after.
            Activity previous = Stack.LastOrDefault(a => a.Resumed);
            if (previous != null)
            {
                previous.PerformPause();
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (requestCode >= 0)
            {
                activity.ResultTo = from;
                activity.RequestCode = requestCode;
            }
            Stack.Add(activity);
            activity.PerformCreate();
            if (!activity.Finishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
        }

        /// <summary>Answers the pending picker (null data and Canceled when the user backs out).</summary>
        internal static void AnswerPicker(Result result, Intent data)
        {
            Activity caller = PickerActivity;
            int code = PickerRequestCode;
            PickerActivity = null;
            PickerIntent = null;
            if (caller != null && !caller.Destroyed)
            {
                caller.PerformActivityResult(code, result, data);
            }
        }

        // Dialogs and menus.

        internal static void ShowDialog(Dialog dialog)
        {
            lock (Sync)
            {
                Dialogs.Remove(dialog);
                Dialogs.Add(dialog);
                dialog.Showing = true;
            }
        }

        /// <summary>False when the dialog was not showing.</summary>
        internal static bool HideDialog(Dialog dialog)
        {
            lock (Sync)
            {
                dialog.Showing = false;
                return Dialogs.Remove(dialog);
            }
        }

        /// <summary>The dialog in front: the last shown one of the top activity (or of no activity).</summary>
        internal static Dialog OpenDialog
        {
            get
            {
                Activity top = Top;
                lock (Sync)
                {
                    return Dialogs.LastOrDefault(d => d.Owner == null || d.Owner == top);
                }
            }
        }

        // Services.

        internal sealed class ServiceRecord
        {
            public Service Service;
            public bool Started;
            public bool BinderMade;
            public IBinder Binder;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        private static Type ServiceType(Intent intent)
        {
            return intent.Component ?? FindFor(intent, typeof(Service));
        }

        private static ServiceRecord EnsureService(Type type)
        {
            ServiceRecord record;
            if (Services.TryGetValue(type, out record))
            {
                return record;
            }
            record = new ServiceRecord { Service = (Service)Activator.CreateInstance(type) };
            lock (Sync)
            {
                Services[type] = record;
            }
            record.Service.OnCreate();
            return record;
        }

        private static void DestroyServiceIfUnused(Type type, ServiceRecord record)
        {
            if (!record.Started && record.Connections.Count == 0)
            {
                lock (Sync)
                {
                    Services.Remove(type);
                }
                record.Service.OnDestroy();
            }
        }

        internal static ComponentName StartService(Intent intent)
        {
            Type type = ServiceType(intent);
            if (type == null)
            {
                return null;
            }
            Post(() =>
            {
                ServiceRecord record = EnsureService(type);
                record.Started = true;
                record.Service.OnStartCommand(intent, 0, Interlocked.Increment(ref _startId));
            });
            return new ComponentName(type);
        }

        internal static bool StopService(Intent intent)
        {
            Type type = ServiceType(intent);
            if (type == null)
            {
                return false;
            }
            Post(() =>
            {
                ServiceRecord record;
                if (Services.TryGetValue(type, out record))
                {
                    record.Started = false;
                    DestroyServiceIfUnused(type, record);
                }
            });
            lock (Sync)
            {
                return Services.ContainsKey(type);
            }
        }

        internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            Type type = ServiceType(intent);
            if (type == null)
            {
                return false;
            }
            Post(() =>
            {
                ServiceRecord record;
                if ((flags & Bind.AutoCreate) != 0)
                {
                    record = EnsureService(type);
                }
                else if (!Services.TryGetValue(type, out record))
                {
                    return;
                }
                if (!record.BinderMade)
                {
                    record.BinderMade = true;
                    record.Binder = record.Service.OnBind(intent);
                }
                record.Connections.Add(connection);
                // The connection is told even when OnBind returned null, where Android does not
                // call OnServiceConnected for a null binder.
                connection.OnServiceConnected(new ComponentName(type), record.Binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection connection)
        {
            Post(() =>
            {
                // A connection bound to no service is passed over silently, where Android's
                // UnbindService throws IllegalArgumentException.
                foreach (KeyValuePair<Type, ServiceRecord> pair in Services.ToList())
                {
                    if (pair.Value.Connections.Remove(connection))
                    {
                        DestroyServiceIfUnused(pair.Key, pair.Value);
                    }
                }
            });
        }

        // Notifications.

        internal static void Notify(int id, Notification notification)
        {
            lock (Sync)
            {
                foreach (PostedNotification old in Notifications.Where(n => n.Id == id && !n.Cancelled))
                {
                    old.Cancelled = true;
                }
                Notifications.Add(new PostedNotification(id, notification));
            }
        }

        internal static void CancelNotification(int id)
        {
            lock (Sync)
            {
                foreach (PostedNotification posted in Notifications.Where(n => n.Id == id))
                {
                    posted.Cancelled = true;
                }
            }
        }
    }
}

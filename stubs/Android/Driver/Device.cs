// Part of the Android stand-in: the driver API. Device is the one simulated phone of the process;
// a host program or a test starts the app with it, acts as the user and reads the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Driver
{
    /// <summary>A notification the app posted.</summary>
    public sealed class PostedNotification
    {
        private readonly Notification _notification;

        internal PostedNotification(int id, Notification notification)
        {
            Id = id;
            _notification = notification;
        }

        public int Id { get; }

        public string Title { get { return _notification.Title; } }

        public string Text { get { return _notification.Text; } }

        public string Ticker { get { return _notification.Ticker; } }

        public int Number { get { return _notification.Number; } }

        /// <summary>Cancelled by the app, replaced by one with the same id, or opened (auto-cancel).</summary>
        public bool Cancelled { get; internal set; }

        internal PendingIntent ContentIntent { get { return _notification.ContentIntent; } }

        internal bool AutoCancel { get { return _notification.AutoCancel; } }

        public override string ToString()
        {
            return "#" + Id + " " + Title + ": " + Text + (Number > 0 ? " (" + Number + ")" : string.Empty)
                + ((_notification.Defaults & Android.Support.V4.App.NotificationCompat.DefaultSound) != 0 ? " [sound]" : string.Empty)
                + ((_notification.Defaults & Android.Support.V4.App.NotificationCompat.DefaultVibrate) != 0 ? " [vibrate]" : string.Empty)
                + (Cancelled ? " [gone]" : string.Empty);
        }
    }

    /// <summary>The user could not do what the driver was asked (no such view, no dialog open, ...).</summary>
    public sealed class DeviceException : InvalidOperationException
    {
        internal DeviceException(string message) : base(message) { }
    }

    /// <summary>The app crashed: an exception escaped app code and no UnhandledExceptionRaiser handler took it.</summary>
    public sealed class AppCrashException : Exception
    {
        internal AppCrashException(Exception inner) : base("The app crashed: " + inner.GetType().Name + ": " + inner.Message, inner) { }
    }

    /// <summary>The one simulated phone. The UI thread is the thread that called Start: RunOnUiThread
    /// and Handler.Post from it run inline, from other threads they wait for Pump, which every action
    /// (and Wait, and Screen) calls. Ids are Resource.Id names ("text1", "list", ... for Android's).
    /// An action throws DeviceException when the user could not do it (no such view, no dialog, ...),
    /// and AppCrashException when app code threw and no UnhandledExceptionRaiser handler took it.</summary>
    public static class Device
    {
        private static int _seenToasts;
        private static int _seenNotifications;
        private static int _seenSpoken;
        private static int _seenErrors;
        private static int _seenExternal;
        private static int _thrownCrashes;

        // Records.

        public static IReadOnlyList<string> Toasts { get { return Phone.Snapshot(Phone.Toasts); } }

        public static IReadOnlyList<PostedNotification> Notifications { get { return Phone.Snapshot(Phone.Notifications); } }

        public static IReadOnlyList<string> Spoken { get { return Phone.Snapshot(Phone.Spoken); } }

        /// <summary>Exceptions that escaped app code (handled or not by UnhandledExceptionRaiser).</summary>
        public static IReadOnlyList<Exception> Errors { get { return Phone.Snapshot(Phone.Errors); } }

        /// <summary>Intents no app activity takes (ACTION_VIEW of a media file, ...), "opened by another app".</summary>
        public static IReadOnlyList<Intent> ExternalIntents { get { return Phone.Snapshot(Phone.ExternalIntents); } }

        public static Application App { get { return Phone.App; } }

        public static Activity CurrentActivity { get { return Phone.Top; } }

        /// <summary>The activities of the back stack, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities { get { return Phone.Stack.Where(a => !a.Finishing && !a.Destroyed).ToList(); } }

        public static Dialog OpenDialog { get { return Phone.OpenDialog; } }

        public static IReadOnlyList<Service> Services
        {
            get
            {
                lock (Phone.Sync)
                {
                    return Phone.Services.Values.Select(r => r.Service).ToList();
                }
            }
        }

        // Start.

        /// <summary>A new phone running the app: creates the [Application] class of the assembly and
        /// calls its OnCreate.</summary>
        public static Application Start(Assembly app)
        {
            Phone.Reset(app);
            _seenToasts = _seenNotifications = _seenSpoken = _seenErrors = _seenExternal = _thrownCrashes = 0;
            Type type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>(false) != null)
                ?? typeof(Application);
            var application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Phone.SetApplication(application);
            Run(application.OnCreate);
            return application;
        }

        /// <summary>Starts the activity marked [Activity(MainLauncher = true)] and returns the one in front.</summary>
        public static Activity Launch()
        {
            Type type = Phone.MainLauncher();
            if (type == null)
            {
                throw new DeviceException("No activity has MainLauncher = true");
            }
            Run(() => Phone.StartActivity(new Intent(App, type).SetFlags(ActivityFlags.NewTask), null, -1));
            return CurrentActivity;
        }

        /// <summary>Runs what waits for the UI thread, and lets the system settle.</summary>
        public static void Pump()
        {
            Run(() => { });
        }

        /// <summary>Pumps for the given time (work from other threads arrives meanwhile).</summary>
        public static void Wait(int ms)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            do
            {
                Pump();
                Thread.Sleep(10);
            }
            while (DateTime.UtcNow < end);
            Pump();
        }

        /// <summary>Runs an action as the UI thread would (with its synchronization context), then pumps.</summary>
        private static void Run(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UiContext.Instance);
            try
            {
                Phone.Pump();
                Phone.Guard(action);
                Phone.Pump();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            List<Exception> crashes = Phone.Snapshot(Phone.Crashes);
            if (crashes.Count > _thrownCrashes)
            {
                Exception crash = crashes[_thrownCrashes];
                _thrownCrashes = crashes.Count;
                throw new AppCrashException(crash);
            }
        }

        private sealed class UiContext : SynchronizationContext
        {
            public static readonly UiContext Instance = new UiContext();

            public override void Post(SendOrPostCallback d, object state)
            {
                Phone.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Phone.RunOnUi(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        // Finding views.

        private static int IdOf(string name)
        {
            int id = ResourceTable.ViewId(name);
            if (id == 0)
            {
                throw new DeviceException("No view id named '" + name + "'");
            }
            return id;
        }

        private static Activity Foreground
        {
            get
            {
                Activity activity = Phone.Top;
                if (activity == null)
                {
                    throw new DeviceException("No activity is showing");
                }
                return activity;
            }
        }

        /// <summary>A view the user can see: in the open dialog first, then in the activity (only the
        /// current page of a pager).</summary>
        internal static View Find(string name)
        {
            int id = IdOf(name);
            Dialog dialog = Phone.OpenDialog;
            View found = dialog?.CustomView == null ? null : FindShown(dialog.CustomView, id);
            if (found == null)
            {
                found = FindShown(Foreground.ContentRoot, id);
            }
            if (found == null)
            {
                throw new DeviceException("No view '" + name + "' on the screen of " + Foreground.GetType().Name);
            }
            return found;
        }

        private static View FindShown(View view, int id)
        {
            if (view.Visibility == ViewStates.Gone)
            {
                return null;
            }
            if (view.Id == id)
            {
                return view;
            }
            IEnumerable<View> children = ScreenText.ShownChildren(view);
            foreach (View child in children)
            {
                View found = FindShown(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static ListView FindList(string name)
        {
            View view = Find(name);
            ListView list = view as ListView ?? Descendants(view).OfType<ListView>().FirstOrDefault();
            if (list == null)
            {
                throw new DeviceException("'" + name + "' is not a list");
            }
            return list;
        }

        private static IEnumerable<View> Descendants(View view)
        {
            foreach (View child in ScreenText.ShownChildren(view))
            {
                yield return child;
                foreach (View below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        private static View Row(ListView list, int row)
        {
            if (row < 0 || row >= list.ChildCount)
            {
                throw new DeviceException("The list has " + list.ChildCount + " rows, no row " + row);
            }
            return list.GetChildAt(row);
        }

        // Actions.

        /// <summary>Taps a view: a clickable one is clicked (a check box toggles); anything else goes
        /// to the activity's OnTouchEvent. Null or "" touches the activity.</summary>
        public static void Tap(string id)
        {
            Run(() =>
            {
                Activity activity = Foreground;
                View view = string.IsNullOrEmpty(id) ? null : Find(id);
                if (view != null && (view.Clickable || view.HasClickHandlers))
                {
                    view.PerformClick();
                }
                else
                {
                    activity.OnTouchEvent(new MotionEvent());
                }
            });
        }

        public static void TapRow(string listId, int row)
        {
            Run(() =>
            {
                ListView list = FindList(listId);
                list.PerformItemClick(Row(list, row), row);
            });
        }

        /// <summary>A long press on a list row: its context menu opens (answer with Choose).</summary>
        public static void LongRow(string listId, int row)
        {
            Run(() =>
            {
                ListView list = FindList(listId);
                View rowView = Row(list, row);
                OpenContextMenu(list, new AdapterView.AdapterContextMenuInfo(rowView, row, row));
            });
        }

        /// <summary>A long press on a view: its context menu opens (answer with Choose).</summary>
        public static void LongTap(string id)
        {
            Run(() => OpenContextMenu(Find(id), null));
        }

        private static void OpenContextMenu(View view, IContextMenuContextMenuInfo info)
        {
            Activity activity = Foreground;
            var menu = new SimpleContextMenu(activity);
            if (view.ContextMenuOwner is Activity owner)
            {
                owner.OnCreateContextMenu(menu, view, info);
            }
            else if (view.ContextMenuOwner is Android.Support.V4.App.Fragment fragment)
            {
                fragment.OnCreateContextMenu(menu, view, info);
            }
            else
            {
                throw new DeviceException("The view has no context menu");
            }
            foreach (SimpleMenuItem item in menu.All())
            {
                item.MenuInfo = info;
            }
            if (menu.Items.Count > 0)
            {
                Phone.ContextMenu = menu;
                Phone.ContextMenuActivity = activity;
            }
        }

        /// <summary>Types into a text field (replacing its text). Null or "" is the open dialog's field.</summary>
        public static void Type(string id, string text)
        {
            Run(() =>
            {
                View view;
                if (string.IsNullOrEmpty(id))
                {
                    View custom = Phone.OpenDialog?.CustomView;
                    view = custom == null ? null : custom is TextView ? custom : Descendants(custom).OfType<EditText>().FirstOrDefault();
                    if (view == null)
                    {
                        throw new DeviceException("No dialog with a text field is open");
                    }
                }
                else
                {
                    view = Find(id);
                }
                var field = view as TextView;
                if (field == null)
                {
                    throw new DeviceException("'" + id + "' is not a text field");
                }
                if (field.Enabled && field.Focusable)
                {
                    field.Text = text;
                }
            });
        }

        /// <summary>Taps a check box (toggles it).</summary>
        public static void Check(string id)
        {
            Run(() =>
            {
                var box = Find(id) as CompoundButton;
                if (box == null)
                {
                    throw new DeviceException("'" + id + "' is not a check box");
                }
                box.PerformClick();
            });
        }

        public static void Select(string spinnerId, int position)
        {
            Run(() =>
            {
                var spinner = Find(spinnerId) as Spinner;
                if (spinner == null)
                {
                    throw new DeviceException("'" + spinnerId + "' is not a spinner");
                }
                int count = spinner.Adapter == null ? 0 : spinner.Adapter.Count;
                if (!spinner.Enabled || position < 0 || position >= count)
                {
                    throw new DeviceException("The spinner has " + count + " items" + (spinner.Enabled ? string.Empty : " and is disabled"));
                }
                spinner.SetSelection(position);
            });
        }

        /// <summary>Pages a pager to a page, as a swipe would.</summary>
        public static void Swipe(string pagerId, int page)
        {
            Run(() =>
            {
                var pager = Find(pagerId) as Android.Support.V4.View.ViewPager;
                if (pager == null)
                {
                    throw new DeviceException("'" + pagerId + "' is not a pager");
                }
                pager.SetCurrentItem(page, true);
            });
        }

        /// <summary>Selects a visible options-menu item by its id name, or "home" (the up button).</summary>
        public static void Menu(string item)
        {
            Run(() =>
            {
                Activity activity = Foreground;
                IMenuItem selected;
                if (string.Equals(item, "home", StringComparison.OrdinalIgnoreCase))
                {
                    selected = new SimpleMenuItem(Android.Resource.Id.Home, "home");
                }
                else
                {
                    if (activity.OptionsMenu == null)
                    {
                        activity.BuildOptionsMenu();
                    }
                    int id = IdOf(item);
                    SimpleMenuItem found = activity.OptionsMenu.All().FirstOrDefault(i => i.ItemId == id);
                    if (found == null || !found.IsVisible || !activity.OptionsMenuShown)
                    {
                        throw new DeviceException("No visible menu item '" + item + "' on " + activity.GetType().Name);
                    }
                    selected = found;
                }
                bool handled = activity.DispatchOptionsItem(selected);
                Type parent = activity.Attribute?.ParentActivity;
                if (!handled && selected.ItemId == Android.Resource.Id.Home && parent != null)
                {
                    activity.Finish();
                    activity.StartActivity(new Intent(activity, parent).SetFlags(ActivityFlags.ClearTop));
                }
            });
        }

        /// <summary>Chooses the n-th item (counting visible items from 0) of the open context menu, or
        /// of the open dialog's list (a multi-choice item toggles).</summary>
        public static void Choose(int n)
        {
            Run(() =>
            {
                SimpleContextMenu menu = Phone.ContextMenu;
                if (menu != null && Phone.ContextMenuActivity == Phone.Top)
                {
                    List<SimpleMenuItem> items = menu.All().Where(i => i.IsVisible).ToList();
                    if (n < 0 || n >= items.Count)
                    {
                        throw new DeviceException("The menu has " + items.Count + " items");
                    }
                    Phone.ContextMenu = null;
                    Phone.ContextMenuActivity = null;
                    Foreground.DispatchContextItem(items[n]);
                    return;
                }
                Dialog dialog = Phone.OpenDialog;
                if (dialog?.Items == null)
                {
                    throw new DeviceException("No menu or list dialog is open");
                }
                if (n < 0 || n >= dialog.Items.Length)
                {
                    throw new DeviceException("The dialog has " + dialog.Items.Length + " items");
                }
                if (dialog.CheckedItems != null)
                {
                    dialog.CheckedItems[n] = !dialog.CheckedItems[n];
                    dialog.MultiChoiceHandler?.Invoke(dialog, new DialogMultiChoiceClickEventArgs(n, dialog.CheckedItems[n]));
                }
                else
                {
                    dialog.ItemsHandler?.Invoke(dialog, new DialogClickEventArgs(n));
                    dialog.Dismiss();
                }
            });
        }

        /// <summary>Presses a button of the open dialog: "positive", "negative" or "neutral".</summary>
        public static void Button(string which)
        {
            Run(() =>
            {
                Dialog dialog = Phone.OpenDialog;
                if (dialog == null)
                {
                    throw new DeviceException("No dialog is open");
                }
                DialogButtonType type;
                if (!Enum.TryParse(which, true, out type))
                {
                    throw new DeviceException("A dialog button is positive, negative or neutral");
                }
                Dialog.DialogButton button;
                if (!dialog.Buttons.TryGetValue((int)type, out button))
                {
                    throw new DeviceException("The dialog has no " + which + " button");
                }
                if (button.View.HasClickHandlers)
                {
                    button.View.PerformClick();
                }
                else
                {
                    button.Handler?.Invoke(dialog, new DialogClickEventArgs((int)type));
                    dialog.Dismiss();
                }
            });
        }

        /// <summary>Sets the date of the open date picker and presses OK.</summary>
        public static void Date(DateTime date)
        {
            Run(() =>
            {
                var picker = Phone.OpenDialog as DatePickerDialog;
                if (picker == null)
                {
                    throw new DeviceException("No date picker is open");
                }
                picker.Set(date);
            });
        }

        /// <summary>Sets the time of the open time picker and presses OK.</summary>
        public static void Time(int hour, int minute)
        {
            Run(() =>
            {
                var picker = Phone.OpenDialog as TimePickerDialog;
                if (picker == null)
                {
                    throw new DeviceException("No time picker is open");
                }
                picker.Set(hour, minute);
            });
        }

        /// <summary>Answers the pending picker (StartActivityForResult of an image or media chooser) with
        /// the file as a file:// Uri.</summary>
        public static void Pick(string path)
        {
            Run(() =>
            {
                if (Phone.PickerActivity == null)
                {
                    throw new DeviceException("No picker is open");
                }
                var data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
                Phone.AnswerPicker(Result.Ok, data);
            });
        }

        /// <summary>Changes a preference of the preference screen in front (raising PreferenceChange;
        /// a check box takes "true"/"false"), or clicks it when value is null (a check box toggles).</summary>
        public static void Pref(string key, string value)
        {
            Run(() =>
            {
                Preference preference = Foreground.FragmentManager.Fragments.OfType<PreferenceFragment>()
                    .Select(f => f.FindPreference(key)).FirstOrDefault(p => p != null);
                if (preference == null)
                {
                    throw new DeviceException("No preference '" + key + "' on the screen");
                }
                if (value != null || preference is CheckBoxPreference)
                {
                    Java.Lang.Object newValue = preference.Parse(value);
                    if (preference.CallChange(newValue))
                    {
                        preference.Accept(newValue);
                    }
                }
                if (value == null)
                {
                    preference.CallClick();
                }
            });
        }

        /// <summary>The back key: closes the context menu, a picker or a cancelable dialog, else goes to
        /// the activity's OnBackPressed.</summary>
        public static void Back()
        {
            Run(() =>
            {
                if (Phone.ContextMenu != null)
                {
                    Phone.ContextMenu = null;
                    Phone.ContextMenuActivity = null;
                    return;
                }
                if (Phone.PickerActivity != null)
                {
                    Phone.AnswerPicker(Result.Canceled, null);
                    return;
                }
                Dialog dialog = Phone.OpenDialog;
                if (dialog != null)
                {
                    if (dialog.IsCancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                Foreground.OnBackPressed();
            });
        }

        /// <summary>A tag comes near: it goes to the foreground dispatch of the activity in front, else
        /// to the activity whose [IntentFilter] takes ACTION_TAG_DISCOVERED.</summary>
        public static void Nfc(byte[] id)
        {
            Run(() =>
            {
                var intent = new Intent(NfcAdapter.ActionTagDiscovered);
                intent.PutExtra(NfcAdapter.ExtraTag, new Tag(id));
                Activity front = Phone.Top;
                if (NfcAdapter.DispatchIntent != null && NfcAdapter.DispatchActivity == front && front.Resumed)
                {
                    NfcAdapter.DispatchIntent.Send(intent);
                }
                else
                {
                    Phone.StartActivity(intent.AddFlags(ActivityFlags.NewTask), null, -1);
                }
            });
        }

        /// <summary>Opens the newest shown notification with the id (its content intent).</summary>
        public static void OpenNotification(int id)
        {
            Run(() =>
            {
                PostedNotification posted = Notifications.LastOrDefault(n => n.Id == id && !n.Cancelled);
                if (posted == null)
                {
                    throw new DeviceException("No notification #" + id + " is shown");
                }
                if (posted.AutoCancel)
                {
                    posted.Cancelled = true;
                }
                posted.ContentIntent?.Send(null);
            });
        }

        /// <summary>Sends a broadcast (Intent.ActionBootCompleted, ...) to the receivers whose
        /// [IntentFilter] takes it.</summary>
        public static void Broadcast(string action)
        {
            Run(() =>
            {
                foreach (Type type in Phone.ReceiversFor(action))
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    receiver.OnReceive(App, new Intent(action));
                }
            });
        }

        // Screen.

        /// <summary>What the user sees: the activity, its views, lists, pager page, preferences, the
        /// open dialog or context menu, the menu; then toasts, notifications, spoken texts, errors and
        /// external intents new since the last call.</summary>
        public static string Screen()
        {
            Pump();
            var text = new System.Text.StringBuilder();
            ScreenText.Write(text);
            List<string> toasts = Phone.Snapshot(Phone.Toasts);
            for (; _seenToasts < toasts.Count; _seenToasts++)
            {
                text.AppendLine("toast: " + toasts[_seenToasts]);
            }
            List<PostedNotification> notifications = Phone.Snapshot(Phone.Notifications);
            for (; _seenNotifications < notifications.Count; _seenNotifications++)
            {
                text.AppendLine("notification " + notifications[_seenNotifications]);
            }
            List<string> spoken = Phone.Snapshot(Phone.Spoken);
            for (; _seenSpoken < spoken.Count; _seenSpoken++)
            {
                text.AppendLine("spoken: " + spoken[_seenSpoken]);
            }
            List<Intent> external = Phone.Snapshot(Phone.ExternalIntents);
            for (; _seenExternal < external.Count; _seenExternal++)
            {
                text.AppendLine("external: " + external[_seenExternal]);
            }
            List<Exception> errors = Phone.Snapshot(Phone.Errors);
            for (; _seenErrors < errors.Count; _seenErrors++)
            {
                text.AppendLine("error: " + errors[_seenErrors].GetType().Name + ": " + errors[_seenErrors].Message);
            }
            return text.ToString();
        }
    }
}

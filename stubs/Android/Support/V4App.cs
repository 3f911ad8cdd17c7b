// Stand-in for Android.Support.V4.App (the support library): fragments with their lifecycle,
// FragmentActivity and its fragment manager, ListFragment, FragmentStatePagerAdapter and
// NotificationCompat.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Driver;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        private bool _hasOptionsMenu;

        public Fragment() { }

        public FragmentActivity Activity { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool HasOptionsMenu
        {
            get { return _hasOptionsMenu; }
            set
            {
                _hasOptionsMenu = value;
                Activity?.InvalidateOptionsMenu();
            }
        }

        public bool UserVisibleHint { get; set; } = true;

        public Resources Resources { get { return Phone.Resources; } }

        internal int Id { get; set; }
        internal bool MenuVisible { get; set; } = true;
        internal View FragmentView { get; set; }
        internal bool Resumed { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnResume() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuOwner = this;
        }

        /// <summary>Every permission is granted, answered at the next pump.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }
    }

    public static class ActivityCompat
    {
        /// <summary>Every permission is granted, answered at the next pump.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Phone.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager _supportFragmentManager;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager
        {
            get
            {
                if (_supportFragmentManager == null)
                {
                    _supportFragmentManager = new FragmentManager(this);
                }
                return _supportFragmentManager;
            }
        }

        internal override void ResumeFragments()
        {
            base.ResumeFragments();
            _supportFragmentManager?.ResumeAll();
        }

        internal override void PauseFragments()
        {
            _supportFragmentManager?.PauseAll();
            base.PauseFragments();
        }

        internal override void DestroyFragments()
        {
            _supportFragmentManager?.DestroyAll();
            base.DestroyFragments();
        }

        private IEnumerable<Fragment> MenuFragments()
        {
            return _supportFragmentManager == null
                ? Enumerable.Empty<Fragment>()
                : _supportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.MenuVisible).ToList();
        }

        internal override void BuildOptionsMenu()
        {
            base.BuildOptionsMenu();
            foreach (Fragment fragment in MenuFragments())
            {
                fragment.OnCreateOptionsMenu(OptionsMenu, MenuInflater);
            }
        }

        internal override bool DispatchOptionsItem(IMenuItem item)
        {
            if (base.DispatchOptionsItem(item))
            {
                return true;
            }
            return MenuFragments().Any(f => f.OnOptionsItemSelected(item));
        }

        internal override bool DispatchContextItem(IMenuItem item)
        {
            if (base.DispatchContextItem(item))
            {
                return true;
            }
            return _supportFragmentManager != null && _supportFragmentManager.Fragments.ToList().Any(f => f.OnContextItemSelected(item));
        }

        internal override IEnumerable<object> ShownFragments()
        {
            IEnumerable<object> own = _supportFragmentManager == null ? Enumerable.Empty<object>() : _supportFragmentManager.Fragments.Cast<object>();
            return base.ShownFragments().Concat(own);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;

        internal FragmentManager(FragmentActivity activity)
        {
            _activity = activity;
        }

        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        public Fragment FindFragmentById(int id)
        {
            return Fragments.FirstOrDefault(f => f.Id == id);
        }

        /// <summary>A fragment named by a layout's &lt;fragment&gt;: created with its view, which takes the id.</summary>
        internal View AddFromLayout(Fragment fragment, int id, ViewGroup parent, LayoutInflater inflater)
        {
            fragment.Id = id;
            View view = Add(fragment, parent, inflater);
            if (view != null && id != 0)
            {
                view.Id = id;
            }
            return view;
        }

        /// <summary>Attaches and creates a fragment; returns its view (not yet added to the container).</summary>
        internal View Add(Fragment fragment, ViewGroup container, LayoutInflater inflater)
        {
            fragment.Activity = _activity;
            Fragments.Add(fragment);
            // OnCreate, and OnCreateView below, always get a null bundle here, while the real
            // fragment manager passes the saved state when a fragment is created again.
            fragment.OnCreate(null);
            View view = fragment.OnCreateView(inflater ?? _activity.LayoutInflater, container, null);
            fragment.FragmentView = view;
            if (fragment.HasOptionsMenu)
            {
                _activity.InvalidateOptionsMenu();
            }
            if (_activity.Resumed)
            {
                fragment.Resumed = true;
                fragment.OnResume();
            }
            return view;
        }

        internal void Remove(Fragment fragment)
        {
            if (!Fragments.Remove(fragment))
            {
                return;
            }
            fragment.Resumed = false;
            if (fragment.FragmentView != null)
            {
                fragment.OnDestroyView();
                if (fragment.FragmentView.Parent is ViewGroup parent)
                {
                    parent.RemoveView(fragment.FragmentView);
                }
            }
            fragment.OnDestroy();
            if (fragment.HasOptionsMenu)
            {
                _activity.InvalidateOptionsMenu();
            }
        }

        internal void ResumeAll()
        {
            foreach (Fragment fragment in Fragments.ToList())
            {
                if (!fragment.Resumed)
                {
                    fragment.Resumed = true;
                    Phone.Guard(fragment.OnResume);
                }
            }
        }

        /// <summary>
        /// Pausing here only clears the flag and runs no fragment callback, while the real fragment
        /// manager calls each fragment's OnPause.
        /// </summary>
        internal void PauseAll()
        {
            foreach (Fragment fragment in Fragments)
            {
                fragment.Resumed = false;
            }
        }

        internal void DestroyAll()
        {
            foreach (Fragment fragment in Fragments.ToList())
            {
                Phone.Guard(() => Remove(fragment));
            }
        }
    }

    public class ListFragment : Fragment
    {
        private IListAdapter _listAdapter;
        private ListView _listView;

        public ListFragment() { }

        public IListAdapter ListAdapter
        {
            get { return _listAdapter; }
            set
            {
                _listAdapter = value;
                if (_listView != null)
                {
                    _listView.Adapter = value;
                }
            }
        }

        public ListView ListView { get { return _listView; } }

        /// <summary>A frame holding a ListView with the id android:list.</summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = new FrameLayout(Activity);
            _listView = new ListView(Activity) { Id = Android.Resource.Id.List };
            _listView.ItemClick += (sender, e) => OnListItemClick(_listView, e.View, e.Position, e.Id);
            root.AddView(_listView);
            if (_listAdapter != null)
            {
                _listView.Adapter = _listAdapter;
            }
            return root;
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }

    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;

        public FragmentStatePagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        internal override object InstantiatePage(Android.Support.V4.View.ViewPager pager, int position)
        {
            Fragment fragment = GetItem(position);
            fragment.MenuVisible = false;
            fragment.UserVisibleHint = false;
            _fragmentManager.Add(fragment, pager, null);
            return fragment;
        }

        internal override View PageView(object page)
        {
            return ((Fragment)page).FragmentView;
        }

        /// <summary>
        /// Each fragment is removed here without its state being kept, while the real adapter saves
        /// a removed fragment's state and gives it back when that position is created again.
        /// </summary>
        internal override void DestroyPage(Android.Support.V4.View.ViewPager pager, int position, object page)
        {
            _fragmentManager.Remove((Fragment)page);
        }

        internal override bool SetPrimary(object page, bool primary)
        {
            var fragment = (Fragment)page;
            bool changed = fragment.MenuVisible != primary && fragment.HasOptionsMenu;
            fragment.MenuVisible = primary;
            fragment.UserVisibleHint = primary;
            return changed;
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int DefaultAll = -1;
        public const int DefaultSound = 1;
        public const int DefaultVibrate = 2;

        protected NotificationCompat() { }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            /// <summary>
            /// The context is not used in this stub; only the channel id is stored.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                _notification.Defaults = defaults;
                return this;
            }

            public Builder SetNumber(int number)
            {
                _notification.Number = number;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                _notification.Ticker = tickerText;
                return this;
            }

            public Notification Build()
            {
                return new Notification
                {
                    ChannelId = _notification.ChannelId,
                    AutoCancel = _notification.AutoCancel,
                    ContentIntent = _notification.ContentIntent,
                    Text = _notification.Text,
                    Title = _notification.Title,
                    Defaults = _notification.Defaults,
                    Number = _notification.Number,
                    SmallIcon = _notification.SmallIcon,
                    Ticker = _notification.Ticker
                };
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        protected ContextCompat() { }

        /// <summary>Every permission is granted.</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }
}

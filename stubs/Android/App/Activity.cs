// Stand-in for Android.App.Activity (Mono.Android): lifecycle calls made by the simulated phone,
// the content view built from layout files, menus, results and the platform fragment manager.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Driver;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        private string _title;
        private LayoutInflater _inflater;
        private FragmentManager _fragmentManager;
        private readonly Window _window = new Window();

        public Activity() : base(new ContextImpl())
        {
            ContentRoot = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            ContentRoot.Owner = this;
        }

        // State kept by the phone.
        internal FrameLayout ContentRoot { get; }
        internal bool Created { get; set; }
        internal bool Resumed { get; set; }
        internal bool Destroyed { get; set; }
        internal bool Finishing { get; set; }
        internal Activity ResultTo { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; set; } = Result.Canceled;
        internal Intent ResultData { get; set; }
        internal SimpleMenu OptionsMenu { get; set; }
        internal bool OptionsMenuShown { get; set; }

        internal ActivityAttribute Attribute
        {
            get { return GetType().GetCustomAttribute<ActivityAttribute>(false); }
        }

        public Application Application { get { return Phone.App; } }

        public Intent Intent { get; set; }

        public string Title
        {
            // With no title set and no Label on the ActivityAttribute, this stub answers the class
            // name; on Android an activity without its own label shows the application's label.
            get { return _title ?? Attribute?.Label ?? GetType().Name; }
            set { _title = value; }
        }

        public Window Window { get { return _window; } }

        public LayoutInflater LayoutInflater
        {
            get
            {
                if (_inflater == null)
                {
                    _inflater = new LayoutInflater(this);
                }
                return _inflater;
            }
        }

        public MenuInflater MenuInflater { get { return new MenuInflater(this); } }

        public FragmentManager FragmentManager
        {
            get
            {
                if (_fragmentManager == null)
                {
                    _fragmentManager = new FragmentManager(this);
                }
                return _fragmentManager;
            }
        }

        public View FindViewById(int id)
        {
            return ContentRoot.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void SetContentView(int layoutResID)
        {
            ContentRoot.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ContentRoot, true);
        }

        public void Finish()
        {
            Phone.Finish(this);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent)
        {
            Phone.StartActivity(intent, this, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.StartActivity(intent, this, requestCode);
        }

        public void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            // The options bundle is ignored in this stub; Android uses it as start options for the
            // new activity, such as transition animations.
            Phone.StartActivity(intent, this, requestCode);
        }

        public void RunOnUiThread(Action action)
        {
            Phone.RunOnUi(action);
        }

        public void InvalidateOptionsMenu()
        {
            // This stub only drops the built menu and calls nothing itself; on Android,
            // invalidating makes the system call OnCreateOptionsMenu again to rebuild it.
            OptionsMenu = null;
        }

        public void RegisterForContextMenu(View view)
        {
            view.ContextMenuOwner = this;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Phone.App?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnResume()
        {
            Phone.App?.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Phone.App?.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnDestroy()
        {
            Phone.App?.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }

        public virtual bool OnContextItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        // Calls made by the phone.

        internal void PerformCreate()
        {
            Created = true;
            // This stub always passes a null bundle, so saved state never reaches OnCreate;
            // Android passes the saved bundle when it recreates an activity.
            OnCreate(null);
        }

        internal void PerformStart()
        {
            // No OnStart is called here, only the lifecycle callbacks; on Android the activity's
            // OnStart runs and its base version notifies those callbacks.
            Phone.App?.Dispatch(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            Resumed = true;
            OnResume();
            ResumeFragments();
        }

        internal void PerformPause()
        {
            Resumed = false;
            PauseFragments();
            OnPause();
        }

        internal void PerformStop()
        {
            Phone.App?.Dispatch(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            Destroyed = true;
            DestroyFragments();
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        internal virtual void ResumeFragments()
        {
            _fragmentManager?.ResumeAll();
        }

        internal virtual void PauseFragments()
        {
            _fragmentManager?.PauseAll();
        }

        internal virtual void DestroyFragments()
        {
            _fragmentManager?.DestroyAll();
        }

        /// <summary>Builds the options menu: the activity's items, then those of its fragments.</summary>
        internal virtual void BuildOptionsMenu()
        {
            var menu = new SimpleMenu(this);
            OptionsMenu = menu;
            OptionsMenuShown = OnCreateOptionsMenu(menu);
        }

        internal virtual bool DispatchOptionsItem(IMenuItem item)
        {
            return OnOptionsItemSelected(item);
        }

        internal virtual bool DispatchContextItem(IMenuItem item)
        {
            return OnContextItemSelected(item);
        }

        /// <summary>The fragments whose views show now (for the screen and for taps).</summary>
        internal virtual System.Collections.Generic.IEnumerable<object> ShownFragments()
        {
            return _fragmentManager == null ? Enumerable.Empty<object>() : _fragmentManager.Fragments.Cast<object>();
        }
    }
}

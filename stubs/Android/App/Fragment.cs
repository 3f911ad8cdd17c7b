// Stand-in for the platform fragments of Android.App (Mono.Android): Fragment, FragmentManager,
// FragmentTransaction and DialogFragment.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Driver;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        internal int ContainerId { get; set; }
        internal string FragmentTag { get; set; }
        internal View FragmentView { get; set; }
        internal bool Resumed { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void OnDestroy() { }

        public void StartActivity(Intent intent)
        {
            Activity.StartActivity(intent);
        }

        /// <summary>The view the fragment shows in its container, if any.</summary>
        internal virtual View CreateView(LayoutInflater inflater, ViewGroup container)
        {
            return null;
        }

        internal virtual void PerformResume()
        {
            Resumed = true;
        }

        internal virtual void PerformPause()
        {
            Resumed = false;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity _activity;
        private readonly List<Fragment> _fragments = new List<Fragment>();

        internal FragmentManager(Activity activity)
        {
            _activity = activity;
        }

        internal IList<Fragment> Fragments { get { return _fragments; } }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.Activity = _activity;
            fragment.ContainerId = containerId;
            fragment.FragmentTag = tag;
            _fragments.Add(fragment);
            fragment.OnCreate(null);
            ViewGroup container = containerId == 0 ? null : _activity.ContentRoot.FindViewById(containerId) as ViewGroup;
            if (container != null)
            {
                View view = fragment.CreateView(_activity.LayoutInflater, container);
                if (view != null)
                {
                    fragment.FragmentView = view;
                    container.AddView(view);
                }
            }
            if (_activity.Resumed)
            {
                fragment.PerformResume();
            }
        }

        internal void Remove(Fragment fragment)
        {
            if (!_fragments.Remove(fragment))
            {
                return;
            }
            if (fragment.Resumed)
            {
                fragment.PerformPause();
            }
            if (fragment.FragmentView?.Parent is ViewGroup parent)
            {
                parent.RemoveView(fragment.FragmentView);
            }
            fragment.OnDestroy();
        }

        internal void ResumeAll()
        {
            foreach (Fragment fragment in _fragments.ToList())
            {
                if (!fragment.Resumed)
                {
                    fragment.PerformResume();
                }
            }
        }

        internal void PauseAll()
        {
            foreach (Fragment fragment in _fragments.ToList())
            {
                if (fragment.Resumed)
                {
                    fragment.PerformPause();
                }
            }
        }

        internal void DestroyAll()
        {
            foreach (Fragment fragment in _fragments.ToList())
            {
                Phone.Guard(() => Remove(fragment));
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<System.Action> _operations = new List<System.Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            _operations.Add(() =>
            {
                foreach (Fragment old in _manager.Fragments.Where(f => f.ContainerId == containerViewId).ToList())
                {
                    _manager.Remove(old);
                }
                _manager.Add(fragment, containerViewId, null);
            });
            return this;
        }

        public int Commit()
        {
            foreach (System.Action operation in _operations)
            {
                operation();
            }
            _operations.Clear();
            return 0;
        }
    }

    public class DialogFragment : Fragment
    {
        private bool _cancelable = true;
        private bool _dismissed;

        public bool Cancelable
        {
            get { return _cancelable; }
            set
            {
                _cancelable = value;
                Dialog?.SetCancelable(value);
            }
        }

        internal Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity);
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_dismissed)
            {
                _dismissed = true;
                Activity?.FragmentManager.Remove(this);
            }
        }

        public void Show(FragmentManager manager, string tag)
        {
            manager.Add(this, 0, tag);
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(_cancelable);
            Dialog.Dismissed += d => OnDismiss(d);
            Dialog.Show();
        }

        public void Dismiss()
        {
            if (Dialog != null)
            {
                Dialog.Dismiss();
            }
            else
            {
                OnDismiss(null);
            }
        }
    }
}

// Stand-in for Android.Support.V4.View (the support library): PagerAdapter and ViewPager. The pager
// keeps the current page and its neighbours, marks the current one as visible (UserVisibleHint, its
// menu) and tells its listeners about page changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Driver;
using Android.Views;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }

        public virtual void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }

        internal virtual object InstantiatePage(ViewPager pager, int position)
        {
            return null;
        }

        internal virtual Android.Views.View PageView(object page)
        {
            return page as Android.Views.View;
        }

        internal virtual void DestroyPage(ViewPager pager, int position, object page) { }

        /// <summary>Marks a page as the current one or not; true when the menu has to change.</summary>
        internal virtual bool SetPrimary(object page, bool primary)
        {
            return false;
        }
    }

    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private PagerAdapter _adapter;
        private int _currentItem;
        private readonly SortedDictionary<int, object> _pages = new SortedDictionary<int, object>();
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();

        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= Populate;
                    foreach (KeyValuePair<int, object> page in _pages.ToList())
                    {
                        DestroyPage(page.Key, page.Value);
                    }
                }
                _adapter = value;
                _currentItem = 0;
                if (_adapter != null)
                {
                    _adapter.Changed += Populate;
                }
                Populate();
            }
        }

        public int CurrentItem
        {
            get { return _currentItem; }
            set { SetCurrentItem(value, false); }
        }

        /// <summary>The view of the current page.</summary>
        internal Android.Views.View CurrentPageView
        {
            get
            {
                object page;
                return _adapter != null && _pages.TryGetValue(_currentItem, out page) ? _adapter.PageView(page) : null;
            }
        }

        internal object CurrentPage
        {
            get
            {
                object page;
                return _pages.TryGetValue(_currentItem, out page) ? page : null;
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            _listeners.Add(listener);
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count <= 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
            if (item == _currentItem && _pages.Count > 0)
            {
                return;
            }
            // A smooth scroll is not animated here: listeners get settling, the selection, a
            // single scroll event at offset 0 and then idle, all at once, while the real pager
            // reports scroll progress over the animation.
            if (smoothScroll)
            {
                Notify(l => l.OnPageScrollStateChanged(ScrollStateSettling));
            }
            _currentItem = item;
            Populate();
            Notify(l => l.OnPageSelected(item));
            if (smoothScroll)
            {
                Notify(l => l.OnPageScrolled(item, 0, 0));
                Notify(l => l.OnPageScrollStateChanged(ScrollStateIdle));
            }
        }

        private void Notify(Action<IOnPageChangeListener> call)
        {
            foreach (IOnPageChangeListener listener in _listeners.ToList())
            {
                call(listener);
            }
        }

        /// <summary>Keeps the current page and its neighbours, creating or destroying pages.</summary>
        private void Populate()
        {
            if (_adapter == null)
            {
                return;
            }
            int count = _adapter.Count;
            if (_currentItem >= count)
            {
                _currentItem = Math.Max(0, count - 1);
            }
            int first = Math.Max(0, _currentItem - 1);
            int last = Math.Min(count - 1, _currentItem + 1);
            foreach (KeyValuePair<int, object> page in _pages.Where(p => p.Key < first || p.Key > last).ToList())
            {
                DestroyPage(page.Key, page.Value);
            }
            for (int position = first; position <= last; position++)
            {
                if (!_pages.ContainsKey(position))
                {
                    object page = _adapter.InstantiatePage(this, position);
                    _pages[position] = page;
                    Android.Views.View view = _adapter.PageView(page);
                    if (view != null && view.Parent == null)
                    {
                        AddView(view);
                    }
                }
            }
            bool menuChanged = false;
            foreach (KeyValuePair<int, object> page in _pages)
            {
                menuChanged |= _adapter.SetPrimary(page.Value, page.Key == _currentItem);
            }
            if (menuChanged)
            {
                Phone.ActivityOf(Context)?.InvalidateOptionsMenu();
            }
        }

        private void DestroyPage(int position, object page)
        {
            _pages.Remove(position);
            Android.Views.View view = _adapter.PageView(page);
            _adapter.DestroyPage(this, position, page);
            if (view != null && view.Parent == this)
            {
                RemoveView(view);
            }
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageScrollStateChanged(int state);

            void OnPageSelected(int position);
        }
    }
}

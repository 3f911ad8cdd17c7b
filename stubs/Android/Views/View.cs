// Stand-in for Android.Views (Mono.Android): View and ViewGroup with plain state and events,
// ContextThemeWrapper, Window and MotionEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Views keep plain state with no measuring or drawing: ViewGroup links children into a tree,
    /// FindViewById searches it depth first with the parent ahead of its children, and taps reach
    /// the handlers through PerformClick.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        private EventHandler _click;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; } = true;

        public bool Clickable { get; set; }

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click
        {
            add
            {
                _click += value;
                Clickable = true;
            }
            remove
            {
                _click -= value;
            }
        }

        /// <summary>The activity or fragment that builds this view's context menu.</summary>
        internal object ContextMenuOwner { get; set; }

        /// <summary>The activity or dialog at the root of a view tree.</summary>
        internal object Owner { get; set; }

        /// <summary>The layout element name when no stand-in class has it.</summary>
        internal string XmlName { get; set; }

        internal bool HasClickHandlers { get { return _click != null; } }

        public bool CallOnClick()
        {
            EventHandler handler = _click;
            if (handler == null)
            {
                return false;
            }
            handler(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A tap: nothing when disabled or not clickable.</summary>
        internal virtual bool PerformClick()
        {
            if (!Enabled || !Clickable)
            {
                return false;
            }
            CallOnClick();
            return true;
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        /// <summary>
        /// Does nothing here, where Android recomputes the drawable state.
        /// </summary>
        public void RefreshDrawableState() { }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>The root of the tree this view is in.</summary>
        internal View Root
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }
                return view;
            }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount { get { return _children.Count; } }

        internal IList<View> Children { get { return _children; } }

        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        internal void AddView(View child)
        {
            AddView(child, -1);
        }

        internal void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent.");
            }
            // An index past the end appends the child here, where Android throws
            // IndexOutOfBoundsException; only a negative index means append in both.
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }
            child.Parent = this;
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        internal void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
            }
        }

        internal void RemoveAllViews()
        {
            foreach (View child in _children.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in _children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            internal int Width { get; }
            internal int Height { get; }
        }

        public class ChildViewAddedEventArgs : EventArgs
        {
            internal ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            internal ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }

            public View Child { get; }
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        internal ContextThemeWrapper(Context @base) : base(@base) { }
    }

    public class Window : Java.Lang.Object
    {
        internal Window() { }

        /// <summary>
        /// Ignores both sizes, where Android resizes the window.
        /// </summary>
        public void SetLayout(int width, int height) { }
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent() { }
    }
}

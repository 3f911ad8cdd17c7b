// Stand-in for the adapters and adapter views of Android.Widget (Mono.Android): ArrayAdapter fills
// the row layout's text view with ToString(); ListView builds every row at the next layout pass
// (raising ChildViewRemoved/ChildViewAdded); Spinner reports its selection at the next layout pass.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Driver;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Adapter views rebuild on demand: a BaseAdapter's Changed event makes its
    /// AdapterView&lt;T&gt; queue Layout through Phone.RequestLayout, and Layout then replaces
    /// every child with views fresh from the adapter.
    /// </summary>
    public interface IAdapter
    {
        int Count { get; }

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent);
        }

        public virtual void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }

        public virtual void NotifyDataSetInvalidated()
        {
            Changed?.Invoke();
        }

        /// <summary>The item at a position, for the screen.</summary>
        internal virtual object ItemAt(int position)
        {
            return null;
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly int _resource;
        private readonly int _fieldId;
        private int _dropDownResource;

        internal ArrayAdapter(Context context, int resource, int textViewResourceId)
        {
            Context = context;
            _resource = resource;
            _dropDownResource = resource;
            _fieldId = textViewResourceId;
        }

        internal List<object> Items { get; } = new List<object>();

        public Context Context { get; }

        public override int Count { get { return Items.Count; } }

        public void SetDropDownViewResource(int resource)
        {
            _dropDownResource = resource;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, _resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return CreateView(position, convertView, parent, _dropDownResource);
        }

        internal override object ItemAt(int position)
        {
            return Items[position];
        }

        private View CreateView(int position, View convertView, ViewGroup parent, int resource)
        {
            View view = convertView ?? new LayoutInflater(Context).Inflate(resource, parent, false);
            TextView text = _fieldId == 0 ? view as TextView : view.FindViewById(_fieldId) as TextView;
            if (text == null)
            {
                throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            }
            // A null item shows as empty text here, because TextView.Text turns null into an empty
            // string; Android throws on a null item.
            text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId) { }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId)
        {
            Items.AddRange(objects.Cast<object>());
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0)
        {
            Items.AddRange(objects.Cast<object>());
        }

        public void Add(T @object)
        {
            Items.Add(@object);
            NotifyDataSetChanged();
        }

        public void AddAll(params T[] items)
        {
            Items.AddRange(items.Cast<object>());
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }

        public T GetItem(int position)
        {
            return (T)Items[position];
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Does nothing for ListView here, where Android scrolls the list to the position.
        /// </summary>
        public virtual void SetSelection(int position) { }

        internal abstract IAdapter RawAdapter { get; }

        internal void PerformItemClick(View view, int position)
        {
            // The id is always the position here, where Android asks the adapter for the item's
            // id.
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, position));
        }

        internal void RaiseItemSelected(View view, int position)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, position));
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            internal AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public int Position { get; }

            internal View TargetView { get; }

            internal long Id { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            internal ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T _adapter;

        protected AdapterView(Context context) : base(context) { }

        public virtual T Adapter
        {
            get { return _adapter; }
            set
            {
                if (_adapter is BaseAdapter oldAdapter)
                {
                    oldAdapter.Changed -= OnDataChanged;
                }
                _adapter = value;
                if (_adapter is BaseAdapter newAdapter)
                {
                    newAdapter.Changed += OnDataChanged;
                }
                OnDataChanged();
            }
        }

        internal override IAdapter RawAdapter { get { return _adapter; } }

        internal virtual void OnDataChanged()
        {
            Phone.RequestLayout(this, Layout);
        }

        /// <summary>The layout pass, run by the phone after a change.</summary>
        internal abstract void Layout();
    }

    public class ListView : AdapterView<IListAdapter>
    {
        public ListView(Context context) : base(context) { }

        /// <summary>
        /// Only stored: no checked items are tracked here, unlike Android.
        /// </summary>
        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>Builds every row from the adapter, replacing the old rows.</summary>
        internal override void Layout()
        {
            RemoveAllViews();
            IListAdapter adapter = Adapter;
            if (adapter == null)
            {
                return;
            }
            for (int i = 0; i < adapter.Count; i++)
            {
                // convertView is always null, so no row is reused, unlike Android, which recycles
                // scrapped rows.
                AddView(adapter.GetView(i, null, this));
            }
        }
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        private int _selected = -1;
        private int _reported = -1;

        public Spinner(Context context) : base(context) { }

        internal int SelectedItemPosition { get { return _selected; } }

        public override void SetSelection(int position)
        {
            _selected = position;
            Phone.RequestLayout(this, Layout);
        }

        internal override void OnDataChanged()
        {
            int count = Adapter == null ? 0 : Adapter.Count;
            if (count == 0)
            {
                _selected = -1;
            }
            else if (_selected < 0)
            {
                _selected = 0;
            }
            else if (_selected >= count)
            {
                _selected = count - 1;
            }
            base.OnDataChanged();
        }

        /// <summary>Shows the selected item and reports a changed selection.</summary>
        internal override void Layout()
        {
            RemoveAllViews();
            int count = Adapter == null ? 0 : Adapter.Count;
            View shown = null;
            if (_selected >= 0 && _selected < count)
            {
                shown = Adapter.GetView(_selected, null, this);
                AddView(shown);
            }
            if (_selected != _reported && _selected < count)
            {
                _reported = _selected;
                // Moving to no selection (-1, after the adapter empties) updates _reported but
                // raises nothing, because this stub has no NothingSelected event, which Android
                // fires.
                if (_selected >= 0)
                {
                    RaiseItemSelected(shown, _selected);
                }
            }
        }
    }
}

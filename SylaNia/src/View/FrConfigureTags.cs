/*
 * Lists the tags of the selected collection, showing each tag's code, its card's name and its
 * source. Editing goes through FBindTag: before it opens, BindingTag, BindingCard and
 * BindingTagSource on VMConfigure are either cleared for a new binding or copied from the chosen
 * tag, with SelectedTagIndex set to match. Unlike the card and category lists, no step here calls
 * CheckPremium. Edit and unbind are offered only when the whole collection is editable, and taps
 * on a read-only collection are ignored.
 */
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;

using Common;

using libWPC.Data;
using libWPC.ViewModel;

namespace SylaNia.View
{
	public class FrConfigureTags : FrBase
	{
		private VMConfigure _vmConfigure;
		private ListView _tags;

		public FrConfigureTags()
		{
			_menuId = Resource.Menu._FrConfigureTags;
			HasOptionsMenu = true;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			_vmConfigure = _vmMain.CollectionsVM.SelectedCollection.ConfigureVM;
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Android.Views.View view = inflater.Inflate(Resource.Layout.FrConfigureTags, container, false);

			_tags = view.FindViewById<ListView>(Resource.Id.FrConfigureTags_Tags);
			_tags.ItemClick += On_Tags_ItemClick;

			var adapter = new ClassAdapter<VMTag>(Activity, Resource.Layout.RowTag);
			adapter.AddBinding(nameof(VMTag.Code), Android.Resource.Id.Text1, nameof(TextView.Text));
			// A dotted path string reaches the nested card's name, which a single nameof cannot
			// express.
			adapter.AddBinding("Card.Name", Resource.Id.RowTag_CardName, nameof(TextView.Text));
			adapter.AddBinding(nameof(VMTag.SourceString), Resource.Id.RowTag_SourceType, nameof(TextView.Text));
			_tags.Adapter = adapter;
			RegisterForContextMenu(_tags);

			// Added to _bindings so FrBase.OnDestroy removes the subscription.
			_bindings.Add(new AndroidBinding(Activity, _vmConfigure, nameof(VMConfigure.Tags), string.Empty, _tags, nameof(ListView.Adapter), null));
			return view;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			// Bind Tag is visible only for an editable collection.
			menu.FindItem(Resource.Id.ConfigureTagsMenu_BindTag).SetVisible(_vmConfigure.ConfiguringCollection.IsEditable);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int itemId = item.ItemId;
			switch (itemId)
			{
				case Android.Resource.Id.Home:
					Activity.Finish();
					((FBase)Activity).ShowActivity(typeof(FCollection), null);
					break;
				case Resource.Id.ConfigureTagsMenu_BindTag:
					// -1 means no existing tag is selected, so FBindTag starts a new binding.
					_vmConfigure.SelectedTagIndex = -1;
					// Clears any leftover binding state so FBindTag starts blank with the phone's
					// own reader as the source.
					_vmConfigure.BindingTag = string.Empty;
					_vmConfigure.BindingCard = null;
					_vmConfigure.BindingTagSource = DbTag.SourceType.Internal;
					Bundle modifyArgs = new Bundle();
					modifyArgs.PutBoolean("IsEditing", true);
					((FBase)Activity).ShowActivity(typeof(FBindTag), modifyArgs);
					break;
			}
			return true;
		}

		public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
		{
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo; 
			menu.SetHeaderTitle(_vmConfigure.Tags.ElementAt(info.Position).Code);

			string[] menuItems = Resources.GetStringArray(Resource.Array.ConfigureTagsMenuTags);
			for (int i = 0; i < menuItems.Length; i++)
			{
				// Items go into group 1, while the card and category lists use group 0; the ids 0
				// and 1 are what the switch below tests.
				menu.Add(1, i, i, menuItems[i]);
			}

			// Visibility depends on the collection, not on the single tag as it does for cards and
			// categories.
			bool editing = _vmConfigure.ConfiguringCollection.IsEditable;
			menu.GetItem(0).SetVisible(editing);
			menu.GetItem(1).SetVisible(editing);
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Only the visible fragment acts on a context selection.
			if (!UserVisibleHint)
			{
				return false;
			}

			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			switch (item.ItemId)
			{
				case 0:
					// Selecting first makes SelectedTag return this row, so its code, card and
					// source seed the binding fields.
					_vmConfigure.SelectedTagIndex = info.Position;
					_vmConfigure.BindingTag = _vmConfigure.SelectedTag.Code;
					_vmConfigure.BindingCard = _vmConfigure.SelectedTag.Card;
					_vmConfigure.BindingTagSource = _vmConfigure.SelectedTag.Source;
					Bundle modifyArgs = new Bundle();
					modifyArgs.PutBoolean("IsEditing", true);
					((FBase)Activity).ShowActivity(typeof(FBindTag), modifyArgs);
					break;
				case 1:
					// Unbinds at once, with no confirmation.
					_vmMain.DatabaseVM.UnbindTag(_vmConfigure.Tags.ElementAt(info.Position));
					break;
			}
			return true;
		}

		private void On_Tags_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// In a read-only collection, taps on rows do nothing.
			if (!_vmConfigure.ConfiguringCollection.IsEditable)
			{
				return;
			}
			// Seeds the same binding fields as the context-menu edit, but opens FBindTag without
			// the IsEditing extra.
			_vmConfigure.SelectedTagIndex = e.Position;
			_vmConfigure.BindingTag = _vmConfigure.SelectedTag.Code;
			_vmConfigure.BindingCard = _vmConfigure.SelectedTag.Card;
			_vmConfigure.BindingTagSource = _vmConfigure.SelectedTag.Source;
			((FBase)Activity).ShowActivity(typeof(FBindTag), null);
		}
	}
}

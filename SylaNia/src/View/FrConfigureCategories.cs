/*
 * Lists the categories of the selected collection and routes the user to the category editor. Rows
 * show each category's name, and an AndroidBinding keeps the list's Adapter tied to
 * VMConfigure.Categories. Every route into FEditCategory first sets SelectedCategoryIndex, which
 * FEditCategory reads back through SelectedCategory. Add and the context-menu edit send IsEditing,
 * while a plain tap opens the category read-only.
 */
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;

using Common;

using libWPC.ViewModel;

using SylaNia.AppLayer;

namespace SylaNia.View
{
	public class FrConfigureCategories : FrBase
	{
		private VMConfigure _vmConfigure;
		private ListView _categories;

		public FrConfigureCategories()
		{
			_menuId = Resource.Menu._FrConfigureCategories;
			// Needed so Android calls this fragment's options-menu callback.
			HasOptionsMenu = true;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Taken once when the fragment is created; a later change of collection is not picked
			// up here.
			_vmConfigure = _vmMain.CollectionsVM.SelectedCollection.ConfigureVM;
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Android.Views.View view = inflater.Inflate(Resource.Layout.FrConfigureCategories, container, false);

			_categories = view.FindViewById<ListView>(Resource.Id.FrConfigureCategories_Categories);
			_categories.ItemClick += On_Categories_ItemClick;

			var adapter = new ClassAdapter<VMCategory>(Activity, Resource.Layout.RowCategory);
			adapter.AddBinding(nameof(VMCategory.Name), Android.Resource.Id.Text1, nameof(TextView.Text));
			_categories.Adapter = adapter;
			RegisterForContextMenu(_categories);

			// Registered for unsubscription in FrBase.OnDestroy.
			_bindings.Add(new AndroidBinding(Activity, _vmConfigure, nameof(VMConfigure.Categories), string.Empty, _categories, nameof(ListView.Adapter), null));
			return view;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			// Hides Add Category when the collection is not editable.
			menu.FindItem(Resource.Id.ConfigureCategoriesMenu_AddCategory).SetVisible(_vmConfigure.ConfiguringCollection.IsEditable);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Activity.Finish();
					((FBase)Activity).ShowActivity(typeof(FCollection), null);
					break;
				case Resource.Id.ConfigureCategoriesMenu_AddCategory:
					if (!((WPCApp)Activity.Application).CheckPremium())
					{
						break;
					}
					{ _vmConfigure.SelectedCategoryIndex = -1;
						Bundle modifyArgs = new Bundle();
						modifyArgs.PutBoolean("IsEditing", true);
						((FBase)Activity).ShowActivity(typeof(FEditCategory), modifyArgs); }
					break;
			}
			return true;
		}

		public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
		{
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			// The long-pressed position indexes Categories directly, matching the bound list
			// order.
			menu.SetHeaderTitle(_vmConfigure.Categories.ElementAt(info.Position).Name);

			string[] menuItems = Resources.GetStringArray(Resource.Array.ConfigureCategoriesMenuCategories);
			for (int i = 0; i < menuItems.Length; i++)
			{
				// Ids 0, 1 and 2 follow the string array's order and must stay edit, delete and
				// copy for the switch below.
				menu.Add(0, i, i, menuItems[i]);
			}

			bool editable = _vmConfigure.Categories.ElementAt(info.Position).IsEditable;
			// A category that is not editable keeps only the copy item.
			menu.GetItem(0).SetVisible(editable);
			menu.GetItem(1).SetVisible(editable);
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Only the fragment the user can see handles the selection; returning false passes it
			// on.
			if (!UserVisibleHint)
			{
				return false;
			}
			// Each context action needs CheckPremium; a failed check leaves the item unhandled.
			if (!((WPCApp)Activity.Application).CheckPremium())
			{
				return false;
			}

			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			switch (item.ItemId)
			{
				case 0:
					_vmConfigure.SelectedCategoryIndex = info.Position;
					Bundle modifyArgs = new Bundle();
					modifyArgs.PutBoolean("IsEditing", true);
					((FBase)Activity).ShowActivity(typeof(FEditCategory), modifyArgs);
					break;
				case 1:
					// Deletes straight away through the database view model.
					_vmMain.DatabaseVM.DelCategory(_vmConfigure.Categories.ElementAt(info.Position));
					break;
				case 2:
					((WPCApp)Activity.Application).CopyCategory(_vmConfigure.Categories.ElementAt(info.Position));
					break;
			}
			return true;
		}

		/// <summary>
		/// Selects the row and opens FEditCategory read-only, since no extras are passed.
		/// </summary>
		private void On_Categories_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			_vmConfigure.SelectedCategoryIndex = e.Position;
			((FBase)Activity).ShowActivity(typeof(FEditCategory), null);
		}
	}
}

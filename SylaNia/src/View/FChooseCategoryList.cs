/*
 * Lists the play categories bound to PlayVM.SelectableCategories; a tapped row becomes PlayVM's
 * chosen category before its card list opens. The menu swaps this screen for FMain or the paging
 * picker FChooseCategory.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Common;
using libWPC.ViewModel;

namespace SylaNia.View
{
	/// <summary>
	/// Lists the play categories; choosing one opens its card list (FChooseCardList, whose Home
	/// comes back here).
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FChooseCategoryList : FBase
	{
		private ListView _categories;

		public FChooseCategoryList()
		{
			_menuId = Resource.Menu.MChooseCardList;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VChooseCategoryList);
			Title = WPCStrings.General.AppTitle;

			_categories = FindViewById<ListView>(Resource.Id.Categories);

			_categories.ItemClick += On_Categories_ItemClick;
			var adapter = new ClassAdapter<VMCategory>(this, Resource.Layout.RowCategory);
			adapter.AddBinding("Name", Android.Resource.Id.Text1, "Text");
			_categories.Adapter = adapter;

			// The binding feeds SelectableCategories to the adapter, so each row position matches
			// the index ChooseCategory takes.
			_bindings.Add(new AndroidBinding(this, _vmMain.PlayVM, "SelectableCategories", string.Empty, _categories, "Adapter"));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FMain));
					break;

				// Back to the pager.
				case Resource.Id.Add:
					// Finishing first swaps the list for the pager instead of stacking them, as
					// the pager's own list item does in reverse.
					Finish();
					ShowActivity(typeof(FChooseCategory));
					break;
			}
			return true;
		}

		// Events
		private void On_Categories_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Position indexes SelectableCategories, the list bound to the adapter.
			_vmMain.PlayVM.ChooseCategory(e.Position);
			// No Finish here, so this list stays open beneath the card list.
			ShowActivity(typeof(FChooseCardList));
		}
	}
}

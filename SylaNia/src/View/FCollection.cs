using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using SylaNia.AppLayer;
using Common;
using libWPC.ViewModel;

namespace SylaNia.View
{
	/// <summary>
	/// Hub of the selected collection: its name and one button for each FConfigure page
	/// (categories, cards, tags). The collection stays in configuring state until this screen is
	/// left.
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FCollection : FBase
	{
		private TextView _name;
		private Button _categories;
		private Button _cards;
		private Button _tags;
		private VMCollection _selectedCollection;

		public FCollection()
		{
			_menuId = Resource.Menu.MCommon;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VCollection);

			// FConfigure calls StartConfiguring itself, so here the collection is only kept for
			// StopConfiguring.
			_selectedCollection = _vmMain.CollectionsVM.SelectedCollection;
			Title = string.Format(WPCStrings.General.TitleCollection, _selectedCollection.Name);

			_name = FindViewById<TextView>(Resource.Id.FCollection_Name);
			_categories = FindViewById<Button>(Resource.Id.FCollection_Categories);
			_cards = FindViewById<Button>(Resource.Id.FCollection_Cards);
			_tags = FindViewById<Button>(Resource.Id.FCollection_Tags);

			_categories.Click += On_Categories_Click;
			_cards.Click += On_Cards_Click;
			_tags.Click += On_Tags_Click;

			_bindings.Add(new AndroidBinding(this, _vmMain.CollectionsVM, "SelectedCollection", "Name", _name, "Text"));
		}

		protected override void OnDestroy()
		{
			// Home and back both finish this screen, so the configuring state ends here.
			_selectedCollection.StopConfiguring();
			base.OnDestroy();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FCollections));
					break;
			}
			return true;
		}

		// Events
		private void On_Categories_Click(object sender, EventArgs e)
		{
			ShowConfigure(ConfigureFragmentAdapter.CategoriesTab);
		}

		private void On_Cards_Click(object sender, EventArgs e)
		{
			ShowConfigure(ConfigureFragmentAdapter.CardsTab);
		}

		private void On_Tags_Click(object sender, EventArgs e)
		{
			ShowConfigure(ConfigureFragmentAdapter.TagsTab);
		}

		// Auxiliar methods
		private void ShowConfigure(int tabId)
		{
			var bundle = new Bundle();
			bundle.PutInt("TabId", tabId);
			ShowActivity(typeof(FConfigure), bundle);
		}
	}
}

/*
 * Shows the cards of the selected category as a list and lets the user pick one to play. The
 * screen title and the list items both come from bindings on `PlayVM`, so they follow
 * `SelectedCategory` and `SelectableCards` as they change. Each click or context-menu handler
 * turns a list position back into a card with `ElementAt` on that same `SelectableCards` sequence.
 * Choosing a card calls `PlayVM.ChooseCard`. Viewing one opens `FChooseCard`, with the position
 * passed as "CardId".
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Linq;
using SylaNia.AppLayer;
using Common;
using libWPC;
using libWPC.ViewModel;

namespace SylaNia.View
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FChooseCardList : FBase
	{
		private ListView _cards;

		public FChooseCardList()
		{
			_menuId = Resource.Menu.MChooseCardList;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VChooseCardList);
			// The title is bound to `SelectedCategory.Name`, so it updates whenever the category
			// changes.
			_bindings.Add(new AndroidBinding(this, _vmMain.PlayVM, "SelectedCategory", "Name", this, "Title"));

			_cards = FindViewById<ListView>(Resource.Id.Cards);

			_cards.ItemClick += On_Cards_ItemClick;
			// The adapter only knows the row layout and which card properties fill which views
			// here; its items arrive through the binding added at the end of the method.
			var adapter = new ClassAdapter<VMCard>(this, Resource.Layout.CardListItem);
			adapter.AddBinding("Name", Android.Resource.Id.Text1, "Text");
			adapter.AddBinding("Message", Resource.Id.Message, "Text");
			_cards.Adapter = adapter;

			RegisterForContextMenu(_cards);

			// The list's items are taken from `PlayVM.SelectableCards`, so the positions reported
			// by clicks line up with `ElementAt` on that sequence.
			_bindings.Add(new AndroidBinding(this, _vmMain.PlayVM, "SelectableCards", string.Empty, _cards, "Adapter"));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FChooseCategoryList));
					break;

				case Resource.Id.Add:
					Finish();
					ShowActivity(typeof(FChooseCard));
					break;
			}
			// True is returned for every item, including ids not handled above.
			return true;
		}

		public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
		{
			var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			var card = _vmMain.PlayVM.SelectableCards.ElementAt(info.Position);
			menu.SetHeaderTitle(card.Name);
			string[] menuItems = Resources.GetStringArray(Resource.Array.card_list_context_menu);
			for (int i = 0; i < menuItems.Length; i++)
			{
				// Each item id is its index in the string array, so the first entry is the one
				// handled as id 0 in `OnContextItemSelected`.
				menu.Add(0, i, i, menuItems[i]);
			}
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			if (item.ItemId == 0)
			{
				var bundle = new Bundle();
				// "CardId" holds the list position, not a stored identifier.
				bundle.PutInt("CardId", info.Position);
				ShowActivity(typeof(FChooseCard), bundle);
			}
			return true;
		}

		// Events
		private void On_Cards_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var card = _vmMain.PlayVM.SelectableCards.ElementAt(e.Position);
			// Basic cards skip the premium check because of short-circuit evaluation; for other
			// cards nothing happens unless `CheckPremium` returns true.
			if (card.IsBasic || ((WPCApp)Application).CheckPremium())
			{
				_vmMain.PlayVM.ChooseCard(card);
			}
		}
	}
}

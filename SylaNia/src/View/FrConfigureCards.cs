/*
 * Lists the cards of the selected collection and opens the card editor for them. An adapter maps
 * each card's Name and Message to row views, and an AndroidBinding ties VMConfigure.Cards to the
 * list's Adapter so the list follows the view model. A tap, the context menu and the Add item all
 * pass the chosen card through SelectedCardIndex before opening FEditCard, rather than through
 * intent data.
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
	public class FrConfigureCards : FrBase
	{
		private VMConfigure _vmConfigure;
		private ListView _cards;

		public FrConfigureCards()
		{
			_menuId = Resource.Menu._FrConfigureCards;
			// Without this flag, the fragment's OnCreateOptionsMenu would not be called.
			HasOptionsMenu = true;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Captured once at creation, so this fragment keeps working on the collection selected
			// at that moment.
			_vmConfigure = _vmMain.CollectionsVM.SelectedCollection.ConfigureVM;
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Android.Views.View view = inflater.Inflate(Resource.Layout.FrConfigureCards, container, false);

			_cards = view.FindViewById<ListView>(Resource.Id.FrConfigureCards_Cards);
			_cards.ItemClick += On_Cards_ItemClick;

			var adapter = new ClassAdapter<VMCard>(Activity, Resource.Layout.RowCard);
			// Each binding maps a view-model property to a row view id and the view property it
			// fills.
			adapter.AddBinding(nameof(VMCard.Name), Android.Resource.Id.Text1, nameof(TextView.Text));
			adapter.AddBinding(nameof(VMCard.Message), Resource.Id.RowCard_CardMessage, nameof(TextView.Text));
			_cards.Adapter = adapter;
			RegisterForContextMenu(_cards);

			// Kept in _bindings so FrBase.OnDestroy unsubscribes it.
			_bindings.Add(new AndroidBinding(Activity, _vmConfigure, nameof(VMConfigure.Cards), string.Empty, _cards, nameof(ListView.Adapter), null));
			return view;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			// Add Card is offered only for an editable collection.
			menu.FindItem(Resource.Id.ConfigureCardsMenu_AddCard).SetVisible(_vmConfigure.ConfiguringCollection.IsEditable);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Activity.Finish();
					((FBase)Activity).ShowActivity(typeof(FCollection), null);
					break;
				case Resource.Id.ConfigureCardsMenu_AddCard:
					if (!((WPCApp)Activity.Application).CheckPremium())
					{
						break;
					}
					{ _vmConfigure.SelectedCardIndex = -1;
						Bundle modifyArgs = new Bundle();
						modifyArgs.PutBoolean("IsEditing", true);
						((FBase)Activity).ShowActivity(typeof(FEditCard), modifyArgs); }
					break;
			}
			return true;
		}

		public override void OnCreateContextMenu(IContextMenu menu, Android.Views.View view, IContextMenuContextMenuInfo menuInfo)
		{
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			// The row position resolves to a card by ElementAt on the same Cards sequence the list
			// shows.
			menu.SetHeaderTitle(_vmConfigure.Cards.ElementAt(info.Position).Name);

			string[] menuItems = Resources.GetStringArray(Resource.Array.ConfigureCardsMenuCards);
			for (int i = 0; i < menuItems.Length; i++)
			{
				// Item ids equal the string-array index (0, 1, 2), which OnContextItemSelected
				// switches on as edit, delete and copy, so the array order must match.
				menu.Add(0, i, i, menuItems[i]);
			}

			bool editable = _vmConfigure.Cards.ElementAt(info.Position).IsEditable;
			// Edit and delete are hidden for a card that is not editable; copy stays.
			menu.GetItem(0).SetVisible(editable);
			menu.GetItem(1).SetVisible(editable);
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			// Context selections can reach every fragment, so only the visible one acts; false
			// lets another fragment handle the item.
			if (!UserVisibleHint)
			{
				return false;
			}
			if (!((WPCApp)Activity.Application).CheckPremium())
			{
				return false;
			}

			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			switch (item.ItemId)
			{
				case 0:
					_vmConfigure.SelectedCardIndex = info.Position;
					Bundle modifyArgs = new Bundle();
					modifyArgs.PutBoolean("IsEditing", true);
					((FBase)Activity).ShowActivity(typeof(FEditCard), modifyArgs);
					break;
				case 1:
					// Deletes at once, with no confirmation step.
					_vmMain.DatabaseVM.DelCard(_vmConfigure.Cards.ElementAt(info.Position));
					break;
				case 2:
					((WPCApp)Activity.Application).CopyCard(_vmConfigure.Cards.ElementAt(info.Position));
					break;
			}
			return true;
		}

		private void On_Cards_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// A tap passes no IsEditing extra, unlike the context-menu edit.
			_vmConfigure.SelectedCardIndex = e.Position;
			((FBase)Activity).ShowActivity(typeof(FEditCard), null);
		}
	}
}

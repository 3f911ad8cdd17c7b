/*
 * Screen listing all users from the database view model, bound through a ClassAdapter that shows
 * each Name in the LLine layout. Tapping a row, or choosing New or Edit, stores the index in the
 * users view model before opening FEditUser. A context menu on each row edits, deletes or makes
 * that user current.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using libWPC.ViewModel;
using AdapterView = Android.Widget.AdapterView;

namespace SylaNia.View
{
	[Activity]
	public class FUsers : FBase
	{
		private ListView _users;

		public FUsers()
		{
			_menuId = Resource.Menu.MEdit;
		}

		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );
			
			SupportActionBar.SetDisplayHomeAsUpEnabled( true );
			
			SetContentView( Resource.Layout.LUsers );

			Title = WPCStrings.General.TitleUsers;
			
			_users = FindViewById<ListView>( Resource.Id.list_Users );
			_users.ItemClick += On_Users_ItemClick;
			
			var adapter = new Common.ClassAdapter<VMUser>( this, Resource.Layout.LLine );
			adapter.AddBinding( "Name", global::Android.Resource.Id.Text1, "Text" );
			
			_users.Adapter = adapter;
			
			RegisterForContextMenu( _users );

			// The binding keeps the list adapter in step with DatabaseVM.Users, and row positions
			// are used as indexes into that collection throughout.
			_bindings.Add( new Common.AndroidBinding( this, _vmMain.DatabaseVM, "Users", string.Empty, _users, "Adapter" ) );
		}

		public override bool OnOptionsItemSelected( IMenuItem item )
		{
			switch ( item.ItemId )
			{
				case global::Android.Resource.Id.Home:
					Finish();
					ShowActivity( typeof( FMain ), null );
					break;
					
				case Resource.Id.menu_New:
					// Index -1 leaves no user selected before the edit form opens in editing mode.
					_vmMain.UsersVM.SelectedUserIndex = -1;
					Bundle bundle = new Bundle();
					bundle.PutBoolean( "IsEditing", true );
					ShowActivity( typeof( FEditUser ), bundle );
					break;
			}
			
			return true;
		}

		public override void OnCreateContextMenu( IContextMenu menu, global::Android.Views.View view, IContextMenuContextMenuInfo menuInfo )
		{
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo) menuInfo;
			menu.SetHeaderTitle( _vmMain.DatabaseVM.Users.ElementAt( info.Position ).Name );
			
			string[] menu_options = Resources.GetStringArray( Resource.Array.AEditUserMenu );
			for ( int i = 0; i < menu_options.Length; i++ )
			{
				// Each option's id and order equal its index in AEditUserMenu, which
				// OnContextItemSelected reads as 0 edit, 1 delete, 2 make current.
				menu.Add( 0, i, i, menu_options[ i ] );
			}
		}

		public override bool OnContextItemSelected( IMenuItem item )
		{
			var info = ( AdapterView.AdapterContextMenuInfo ) item.MenuInfo;

			switch ( item.ItemId )
			{
				case 0:
					_vmMain.UsersVM.SelectedUserIndex = info.Position;
					Bundle bundle2 = new Bundle();
					bundle2.PutBoolean( "IsEditing", true );
					ShowActivity( typeof( FEditUser ), bundle2 );
					break;

				case 1:
					// On failure, only a short message is shown.
					var ok = _vmMain.DatabaseVM.DelUserAt( info.Position );
					if ( !ok )
					{
						Toast.MakeText( this, WPCStrings.General.UnableToDelUser, ToastLength.Short ).Show();
					}
					break;

				case 2:
					_vmMain.DatabaseVM.CurrentUser = _vmMain.DatabaseVM.Users.ElementAt( info.Position );
					Finish();
					ShowActivity( typeof( FMain ), null );
					break;
			}
			
			return true;
		}
		
		private void On_Users_ItemClick( object sender, AdapterView.ItemClickEventArgs e )
		{
			_vmMain.UsersVM.SelectedUserIndex =  e.Position;
			
			// No extras are passed, so IsEditing is not set, unlike on the menu and context-menu
			// paths.
			ShowActivity( typeof( FEditUser ), null );
		}
	}
}

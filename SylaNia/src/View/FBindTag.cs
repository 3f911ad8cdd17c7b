/*
 * Screen that binds a tag to a card and a tag source on the configure view model of the selected
 * collection. Data bindings made in OnCreate push the model's card list, chosen card, source and
 * tag code into the views while the screen is resumed. In editing mode the spinner handlers write
 * choices back and the Bind button commits them. Otherwise the whole layout is read-only and the
 * menu offers Edit and Delete.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SylaNia.View
{
	[Activity]
	public class FBindTag : FBase
	{
		private libWPC.ViewModel.VMConfigure _vmConfigure;
		
		private LinearLayout _layoutMain;
		
		private Spinner _cardList;
		private Spinner _sourceList;
		private TextView _tagCode;
		
		private Button _bind;

		private bool _isEditing;
		private bool _isEditable;

		//--------------------------------------------------------------------------------------------------------------

		public libWPC.ViewModel.VMCard SelectedCard
		{
			// The BindingCard binding drives this setter. It selects the spinner row at the card's
			// index in Cards; a card not in the list gives index -1.
			set { _cardList.SetSelection( _vmConfigure.Cards.ToList().IndexOf( value ) ); }
		}

		public libWPC.Data.DbTag.SourceType SelectedSource
		{
			// The spinner row index equals the enum value, so SourceTypeString has to list the
			// sources in enum order. The source handler casts back the same way.
			set { _sourceList.SetSelection( ( int ) value ); }
		}

		//--------------------------------------------------------------------------------------------------------------

		public FBindTag()
		{
			_menuId = Resource.Menu.MEditCurrent;
		}
		
		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );
			
			SupportActionBar.SetDisplayHomeAsUpEnabled( true );
			
			_vmConfigure = _vmMain.CollectionsVM.SelectedCollection.ConfigureVM;

			_isEditing = Intent.GetBooleanExtra( "IsEditing", false );
			// A new tag (no SelectedTag) is always editable; an existing one follows the
			// collection's IsEditable.
			_isEditable = _vmConfigure.SelectedTag == null ? true : _vmConfigure.ConfiguringCollection.IsEditable;
			
			SetContentView( Resource.Layout.LBindTag );
			
			Title = _vmConfigure.SelectedTag == null ? WPCStrings.General.NewTag : string.Format( WPCStrings.General.TitleBindTag, _vmConfigure.SelectedTag.Code );
			
			_layoutMain = FindViewById<LinearLayout>( Resource.Id.layoutMain );
			
			_cardList = FindViewById<Spinner>( Resource.Id.list_Cards );
			_sourceList = FindViewById<Spinner>( Resource.Id.list_TagSources );
			_tagCode = FindViewById<TextView>( Resource.Id.text_TagCode );

			_bind = FindViewById<Button>( Resource.Id.button_Bind );
			
			_cardList.Adapter = new Common.ClassAdapter<libWPC.ViewModel.VMCard>( this, global::Android.Resource.Layout.SimpleSpinnerItem, "Name" );
			((Common.ClassAdapter<libWPC.ViewModel.VMCard>) _cardList.Adapter).SetDropDownViewResource( global::Android.Resource.Layout.SimpleSpinnerDropDownItem );
			
			_sourceList.Adapter = new ArrayAdapter<string>( this, global::Android.Resource.Layout.SimpleSpinnerItem, libWPC.ViewModel.VMTag.SourceTypeString );
			((ArrayAdapter<string>) _sourceList.Adapter).SetDropDownViewResource( global::Android.Resource.Layout.SimpleSpinnerDropDownItem );

			// Handlers are attached only in editing mode, so a read-only screen never writes to
			// the view model.
			if ( _isEditing )
			{
				_cardList.ItemSelected += On_CardList_ItemSelected;
				_sourceList.ItemSelected += On_SourceList_ItemSelected;

				_bind.Click += On_Bind_Click;
			}
			else
			{
				SetReadOnly( _layoutMain, true );
			}

			// Each binding links a view-model property to a view or to a setter on this class.
			// StartBinding and StopBinding in OnResume and OnPause switch them on and off.
			_bindings.Add( new Common.AndroidBinding( this, _vmConfigure, "Cards", string.Empty, _cardList, "Adapter" ) );
			_bindings.Add( new Common.AndroidBinding( this, _vmConfigure, "BindingCard", string.Empty, this, "SelectedCard" ) );
			_bindings.Add( new Common.AndroidBinding( this, _vmConfigure, "BindingTagSource", string.Empty, this, "SelectedSource" ) );
			_bindings.Add( new Common.AndroidBinding( this, _vmConfigure, "BindingTag", string.Empty, _tagCode, "Text" ) );
		}

		// Binding is on while this screen is in front: an instance that is finishing is paused
		// before the next one resumes.
		protected override void OnResume()
		{
			base.OnResume();

			_vmConfigure.StartBinding();
		}

		protected override void OnPause()
		{
			base.OnPause();

			_vmConfigure.StopBinding();
		}
		
		public override bool OnCreateOptionsMenu( IMenu menu )
		{
			var ok = base.OnCreateOptionsMenu( menu );
			
			// Edit and Delete appear only on a read-only screen whose tag may be changed.
			// SetAsCurrent is never shown here.
			menu.FindItem( Resource.Id.menu_Edit ).SetVisible( !_isEditing && _isEditable );
			menu.FindItem( Resource.Id.menu_Delete ).SetVisible( !_isEditing && _isEditable );
			menu.FindItem( Resource.Id.menu_SetAsCurrent ).SetVisible( false );
			
			return ok;
		}
		
		public override bool OnOptionsItemSelected( IMenuItem item )
		{
			switch ( item.ItemId )
			{
				case global::Android.Resource.Id.Home:
					Finish();
					break;
					
				case Resource.Id.menu_Edit:
					// Editing finishes the read-only instance and reopens this same activity with
					// IsEditing set.
					Finish();
					Bundle bundle = new Bundle();
					bundle.PutBoolean( "IsEditing", true );
					ShowActivity( typeof( FBindTag ), bundle );
					break;
				
				case Resource.Id.menu_Delete:
					// Delete unbinds the selected tag, then returns to the configure screen.
					_vmMain.DatabaseVM.UnbindTag( _vmConfigure.SelectedTag );
					Finish();
					ShowActivity( typeof( FConfigure ), null );
					break;
			}
			
			return true;
		}

		private void On_CardList_ItemSelected( object sender, AdapterView.ItemSelectedEventArgs e )
		{
			_vmConfigure.BindingCard = _vmConfigure.Cards.ElementAt( e.Position );
		}
		
		private void On_SourceList_ItemSelected( object sender, AdapterView.ItemSelectedEventArgs e )
		{
			_vmConfigure.BindingTagSource = ( libWPC.Data.DbTag.SourceType ) e.Position;
		}

		private void On_Bind_Click( object sender, System.EventArgs e )
		{
			// The argument is true when SelectedTagIndex is negative, that is when no existing tag
			// is selected. On failure the screen stays open and shows a short message.
			var ok = _vmConfigure.AssignBindingTag( _vmConfigure.SelectedTagIndex < 0 );
			
			if ( !ok )
			{
				Toast.MakeText( this, WPCStrings.General.UnableToBind, ToastLength.Short ).Show();
			}
			else
			{
				Finish();
			}
		}
	}
}

/*
 * Activity that shows, creates or edits a card: its name, category associations, message, image,
 * and media with a rate and optional start and end bounds. The IsUnknown extra picks the current
 * user's unknown card instead of the configure view model's selected card, and a null card means a
 * new one. Without IsEditing the layout is read-only and only the menu acts. Category choices are
 * kept in _associations and the picked image stays in the image button until On_Save_Click writes
 * them, with the other fields, through the database view model.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using libWPC.ViewModel;
using SylaNia.AppLayer;
using Path = System.IO.Path;

namespace SylaNia.View
{
	[Activity]
	public class FEditCard : FBase
	{
		/// <summary>
		/// Null when a new card is being created; set once in OnCreate.
		/// </summary>
		private VMCard _editingCard;
		
		private LinearLayout _layoutMain;

		private EditText _name;
		private TextView _associatedCategories;
		private Button _associateCategories;
		
		private EditText _message;
		
		private ImageButton _selectImage;
		
		private EditText _media;
		private Button _selectMedia;
		
		private EditText _mediaRate;
		private CheckBox _mediaFromCheck;
		private EditText _mediaFrom;
		private CheckBox _mediaToCheck;
		private EditText _mediaTo;
		
		private Button _save;

		private bool _isUnknown;
		private bool _isEditing;
		private bool _isEditable;

		/// <summary>
		/// Checked state for each own category, read by the dialog, the label and On_Save_Click.
		/// OnCreate fills it only when editing or creating, and every own category has to be a key
		/// before those run.
		/// </summary>
		private Dictionary<VMCategory, bool> _associations = new Dictionary<VMCategory, bool>();
		
		/// <summary>
		/// Set only after a picked image has loaded, so saving writes a new image file only in that
		/// case.
		/// </summary>
		private bool _imageChanged;
		/// <summary>
		/// Stored image reference: the card's existing value, or a file URI to the JPEG written on
		/// save.
		/// </summary>
		private string _imagePath = string.Empty;

		//--------------------------------------------------------------------------------------------------------------

		public FEditCard()
		{
			_menuId = Resource.Menu.MEditCurrent;
		}

		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );
			
			SupportActionBar.SetDisplayHomeAsUpEnabled( true );
			
			_isUnknown = Intent.GetBooleanExtra( "IsUnknown", false );
			_isEditing = Intent.GetBooleanExtra( "IsEditing", false );

			_editingCard = _isUnknown ? _vmMain.DatabaseVM.CurrentUser.UnknownCard : _vmMain.CollectionsVM.SelectedCollection.ConfigureVM.SelectedCard;
			
			// Because ?: binds looser than ||, a new card or the unknown card is always editable,
			// and any other card follows its own IsEditable.
			_isEditable = _editingCard == null || _isUnknown ? true : _editingCard.IsEditable;
			
			SetContentView( Resource.Layout.LEditCard );
			
			Title = _editingCard == null ? WPCStrings.General.NewCard : string.Format( WPCStrings.General.TitleEditCard, _editingCard.Name );
			
			_layoutMain = FindViewById<LinearLayout>( Resource.Id.layoutMain );
			
			_name = FindViewById<EditText>( Resource.Id.text_Name );
			_associatedCategories = FindViewById<TextView>( Resource.Id.text_AssociatedCategories );
			_associateCategories = FindViewById<Button>( Resource.Id.button_Associate );
			
			_message = FindViewById<EditText>( Resource.Id.text_Message );
			
			_selectImage = FindViewById<ImageButton>( Resource.Id.button_Image );
			
			_media = FindViewById<EditText>( Resource.Id.text_Media );
			_selectMedia = FindViewById<Button>( Resource.Id.button_SelectMedia );
			
			_mediaRate = FindViewById<EditText>( Resource.Id.text_MediaRate );
			_mediaFromCheck = FindViewById<CheckBox>( Resource.Id.check_MediaFrom );
			_mediaFrom = FindViewById<EditText>( Resource.Id.text_MediaFrom );
			_mediaToCheck = FindViewById<CheckBox>( Resource.Id.check_MediaTo );
			_mediaTo = FindViewById<EditText>( Resource.Id.text_MediaTo );
				
			_save = FindViewById<Button>( Resource.Id.button_Save );

			if ( _editingCard != null )
			{
				_name.Text = _editingCard.Name;
				
				if ( _isEditing )
				{
					// Associations between own categories and this card
					foreach ( VMCategory category in _vmMain.DatabaseVM.OwnCategories )
					{
						// Starts from the associations stored in the database, so saving later
						// only changes the categories the user toggled.
						_associations.Add( category, _vmMain.DatabaseVM.IsCategoryAssociatedWithCard( category, _editingCard ) );
					}
					
					UpdateAssociatedCategories();
				}
				else
				{
					// The read-only view lists the card's own categories, each followed by a
					// comma, so categories A and B show as "A, B, ".
					string cats = string.Empty;
					foreach ( VMCategory category in _editingCard.AssociatedCategories )
					{
						cats += category.Name + ", ";
					}
					_associatedCategories.Text = cats;
				}
				
				_message.Text = _editingCard.Message;

				_imagePath = _editingCard.Image;

				_media.Text = _editingCard.Media;
				_mediaRate.Text = _editingCard.MediaRate.ToString();
				// A negative bound means none. MediaFrom -1 gives an unchecked box and the text
				// "0", while 12 gives a checked box and "12". Saving maps an unchecked box back to
				// -1.
				_mediaFromCheck.Checked = _editingCard.MediaFrom >= 0;
				_mediaFrom.Text = _editingCard.MediaFrom >= 0 ? _editingCard.MediaFrom.ToString() : "0";
				_mediaToCheck.Checked = _editingCard.MediaTo >= 0;
				_mediaTo.Text = _editingCard.MediaTo >= 0 ? _editingCard.MediaTo.ToString() : "0";
			}
			else
			{
				_name.Text = string.Empty;
				
				// Associations with no card
				foreach ( VMCategory category in _vmMain.DatabaseVM.OwnCategories )
				{
					_associations.Add( category, false );
				}
				
				_associatedCategories.Text = string.Empty;
				
				_message.Text = string.Empty;
				
				_imagePath = string.Empty;
				
				_media.Text = string.Empty;
				_mediaRate.Text = "1";
				_mediaFromCheck.Checked = false;
				_mediaFrom.Text = "0";
				_mediaToCheck.Checked = false;
				_mediaTo.Text = "0";
			}

			( ( WPCApp ) Application ).ShowFileOrResource( _selectImage, _imagePath, Resource.Drawable.NoPicture );
			
			if ( _isEditing )
			{
				_associateCategories.Click += On_AssociateCategories_Click;
				// Category associations can't be changed for the unknown card.
				_associateCategories.Enabled = !_isUnknown;
				
				_selectImage.Click += On_SelectImage_Click;
				_selectMedia.Click += On_SelectMedia_Click;
				
				_save.Click += On_Save_Click;
			}
			else
			{
				SetReadOnly( _layoutMain, true );
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// Recycles the bitmap shown in the image button; the cast expects a BitmapDrawable.
			if ( _selectImage.Drawable != null )
			{
				( ( BitmapDrawable ) _selectImage.Drawable ).Bitmap.Recycle();
			}
		}

		public override bool OnCreateOptionsMenu( IMenu menu )
		{
			var ok = base.OnCreateOptionsMenu( menu );
			
			menu.FindItem( Resource.Id.menu_Edit ).SetVisible( !_isEditing && _isEditable );
			menu.FindItem( Resource.Id.menu_Delete ).SetVisible( !_isEditing && _isEditable );
			// SetAsCurrent is offered on any read-only screen, even for cards that can't be
			// edited.
			menu.FindItem( Resource.Id.menu_SetAsCurrent ).SetVisible( !_isEditing );
			
			return ok;
		}
		
		public override bool OnOptionsItemSelected( IMenuItem item )
		{
			// Every menu action except Home first needs CheckPremium to pass; otherwise nothing
			// happens and false is returned.
			if ( item.ItemId != global::Android.Resource.Id.Home && !( ( WPCApp ) Application ).CheckPremium() )
			{
				return false;
			}
			
			switch ( item.ItemId )
			{
				case global::Android.Resource.Id.Home:
					Finish();
					break;

				case Resource.Id.menu_Edit:
					Finish();
					Bundle bundle = new Bundle();
					bundle.PutBoolean( "IsEditing", true );
					// IsUnknown is passed on so the reopened screen loads the same card.
					bundle.PutBoolean( "IsUnknown", _isUnknown );
					ShowActivity( typeof( FEditCard ), bundle );
					break;
				
				case Resource.Id.menu_Delete:
					_vmMain.DatabaseVM.DelCard( _editingCard );
					Finish();
					ShowActivity( typeof( FConfigure ), null );
					break;

				case Resource.Id.menu_SetAsCurrent:
					( ( WPCApp ) Application ).CopyCard( _editingCard );
					break;
			}
			
			return true;
		}

		protected override void OnActivityResult( int requestCode, Result resultCode, Intent data )
		{
			base.OnActivityResult( requestCode, resultCode, data );

			switch ( requestCode )
			{
				case 0:
					if ( resultCode == Result.Ok )
					{
						// An image that fails to load leaves the previous picture and
						// _imageChanged untouched.
						Bitmap image = ( ( WPCApp ) Application ).LoadBitmap( data.Data );
						if ( image != null )
						{
							_selectImage.SetImageBitmap( image );
							_imageChanged = true;
						}
					}
					break;
				
				case 1:
					if ( resultCode == Result.Ok )
					{
						// Every media source reports with code 1. Content URIs are resolved to a
						// file path, and encoded spaces are turned back into spaces.
						_media.Text = ConvertContentToPath( data.DataString ).Replace( "%20", " " );
					}
					break;
			}
		}

		private void On_AssociateCategories_Click( object sender, System.EventArgs e )
		{
			var dialog = new AlertDialog.Builder( this );
			dialog.SetTitle( WPCStrings.General.AssociateCategories );
			// Names come from OwnCategories and checked states from the dictionary values, both in
			// the order OwnCategories was walked in OnCreate. e.Which is later mapped back through
			// OwnCategories.
			dialog.SetMultiChoiceItems( _vmMain.DatabaseVM.OwnCategories.Select( x => x.Name ).ToArray(), _associations.Values.ToArray(), On_ListAssociatedCategories_Click );

			RunOnUiThread( () => { dialog.Show(); } );
		}

		private void On_ListAssociatedCategories_Click( object sender, DialogMultiChoiceClickEventArgs e )
		{
			_associations[ _vmMain.DatabaseVM.OwnCategories.ElementAt( e.Which ) ] = e.IsChecked;
			
			UpdateAssociatedCategories();
		}
		
		private void On_SelectImage_Click( object sender, System.EventArgs e )
		{
			// Asks any app that can return an openable image; the result arrives with request code
			// 0.
			Intent intent = new Intent( Intent.ActionGetContent );
			intent.SetType( "image/*" );
			intent.AddCategory( Intent.CategoryOpenable );
			
			StartActivityForResult( intent, 0 );
		}
		
		private void On_SelectMedia_Click( object sender, System.EventArgs e )
		{
			var dialog = new AlertDialog.Builder( this );
			dialog.SetTitle( WPCStrings.General.SelectMediaType );
			dialog.SetItems( Resources.GetStringArray( Resource.Array.AMediaTypes ), On_ListMediaTypes_Click );

			RunOnUiThread( () => { dialog.Show(); } );
		}

		private void On_ListMediaTypes_Click( object sender, DialogClickEventArgs e )
		{
			// Items 0 to 2 pick from the device's image, video and audio stores. Items 3 and 4
			// open FFileList, with Main true only for item 3. All of them use request code 1.
			switch ( e.Which )
			{
				case 0:
					Intent images = new Intent( Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri );
					StartActivityForResult( images, 1 );
					break;
					
				case 1:
					Intent videos = new Intent( Intent.ActionPick, MediaStore.Video.Media.ExternalContentUri );
					StartActivityForResult( videos, 1 );
					break;

				case 2:
					Intent musics = new Intent( Intent.ActionPick, MediaStore.Audio.Media.ExternalContentUri );
					StartActivityForResult( musics, 1 );
					break;
					
				case 3:
				case 4:
					Intent media = new Intent( ApplicationContext, typeof( FFileList ) );
					Bundle bundle = new Bundle();
					bundle.PutBoolean( "Main", e.Which == 3 );
					media.PutExtras( bundle );
					// The bundle goes both into the intent extras and in as the options argument.
					StartActivityForResult( media, 1, bundle );
					break;
			}
		}

		private void On_Save_Click( object sender, System.EventArgs e )
		{
			// An empty or non-numeric rate or checked bound leaves the card as it was.
			int mediaRate, mediaFrom = -1, mediaTo = -1;
			// TryParse runs on a bound only when its box is checked, so an unchecked bound stays
			// -1. With From unchecked and To checked at "30", mediaFrom is -1 and mediaTo is 30.
			if ( !int.TryParse( _mediaRate.Text, out mediaRate ) || ( _mediaFromCheck.Checked && !int.TryParse( _mediaFrom.Text, out mediaFrom ) ) || ( _mediaToCheck.Checked && !int.TryParse( _mediaTo.Text, out mediaTo ) ) )
			{
				Toast.MakeText( this, WPCStrings.General.UnableToSaveCard, ToastLength.Short ).Show();
				return;
			}
			
			if ( _imageChanged )
			{
				// A timestamp down to the second keeps file names for the same card name apart;
				// the name goes into the file name with each character a file name cannot hold
				// (a path separator) turned into "_", so the file stays in the collection folder.
				string destFile = Path.Combine( WPCApp.MyCollectionDirPath, string.Format( "Card_{0}_{1}.jpg", string.Join( "_", _name.Text.Split( Path.GetInvalidFileNameChars() ) ), System.DateTime.Now.ToString( "yyyyMMddHHmmss" ) ) );
				// The bitmap in the image button is written at JPEG quality 80, and the stream is
				// closed before the path is stored as a file URI.
				Stream stream = new FileStream( destFile, FileMode.Create );
				( _selectImage.Drawable as BitmapDrawable ).Bitmap.Compress( Bitmap.CompressFormat.Jpeg, 80, stream );
				stream.Close();
				_imagePath = "file://" + destFile;
			}
			
			if ( _editingCard == null )
			{
				// If AddCard returns null, the screen stays open with a message and no
				// associations are made.
				var card = _vmMain.DatabaseVM.AddCard( _name.Text, _message.Text, _imagePath, _media.Text, mediaRate, mediaFrom, mediaTo, false );
				if ( card == null )
				{
					Toast.MakeText( this, WPCStrings.General.UnableToSaveCard, ToastLength.Short ).Show();
					return;
				}
				
				// Associations
				foreach ( VMCategory category in _vmMain.DatabaseVM.OwnCategories )
				{
					// A new card only needs associations for the checked categories.
					if ( _associations[ category ] )
					{
						_vmMain.DatabaseVM.AssociateCategoryWithCard( category, card );
					}
				}
			}
			else
			{
				_editingCard.Name = _name.Text;
				
				// Associations
				foreach ( VMCategory category in _vmMain.DatabaseVM.OwnCategories )
				{
					// Only categories whose checked state differs from the database are associated
					// or dissociated; the others are left alone.
					if ( _associations[ category ] && !_vmMain.DatabaseVM.IsCategoryAssociatedWithCard( category, _editingCard ) )
					{
						_vmMain.DatabaseVM.AssociateCategoryWithCard( category, _editingCard );
					}
					if ( !_associations[ category ] && _vmMain.DatabaseVM.IsCategoryAssociatedWithCard( category, _editingCard ) )
					{
						_vmMain.DatabaseVM.DissociateCategoryFromCard( category, _editingCard );
					}
				}
				
				// The remaining fields are assigned directly on the card view model. _imagePath
				// keeps the old value unless a new image was saved above.
				_editingCard.Message = _message.Text;
				_editingCard.Image = _imagePath;
				_editingCard.Media = _media.Text;
				_editingCard.MediaRate = mediaRate;
				_editingCard.MediaFrom = mediaFrom;
				_editingCard.MediaTo = mediaTo;
			}
			
			Finish();
		}
		
		//--------------------------------------------------------------------------------------------------------------
		
		private void UpdateAssociatedCategories()
		{
			// Builds the label from the checked categories in OwnCategories order, each followed
			// by ", ". With none checked the label is empty.
			string cats = string.Empty;
			foreach ( VMCategory category in _vmMain.DatabaseVM.OwnCategories )
			{
				if ( _associations[ category ] )
				{
					cats += category.Name + ", ";
				}
			}
			_associatedCategories.Text = cats;
		}
		
		/// <summary>
		/// Convert a content URI to a normal path URI.
		/// </summary>
		private string ConvertContentToPath( string content )
		{
			global::Android.Net.Uri uri = global::Android.Net.Uri.Parse( content );

			// Any scheme other than content, such as file, is returned unchanged.
			if ( !uri.Scheme.Equals( "content" ) )
			{
				return content;
			}

			string realPath = string.Empty;
			
			string[] proj = { MediaStore.MediaColumns.Data };
			global::Android.Database.ICursor cursor = ContentResolver.Query( uri, proj, null, null, null );
			if ( cursor != null && cursor.Count != 0 )
			{
				int column_index = cursor.GetColumnIndexOrThrow( MediaStore.MediaColumns.Data );
				cursor.MoveToFirst();
				realPath = cursor.GetString( column_index );
			}
			if ( cursor != null )
			{
				cursor.Close();
			}
			
			return "file://" + realPath;
		}
	}
}

/*
 * Dialog-themed activity that shows a card's name as the title, with its image and message, all
 * taken from the intent extras under NameKey, ImageKey and MessageKey. As a single-task activity,
 * a later launch hands its intent to OnNewIntent on the same instance, which redraws the card. NFC
 * dispatch is on only while the activity is resumed, and any touch closes it.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using SylaNia.AppLayer;

namespace SylaNia.View
{
	[Activity( Theme = "@android:style/Theme.Dialog", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask )]
	public class FPreviewCard : Activity
	{
		public const string NameKey = "NAME";
		public const string ImageKey = "IMAGE";
		public const string MessageKey = "MESSAGE";
		
		private ImageView _cardImage;
		private TextView _cardMessage;

		//--------------------------------------------------------------------------------------------------------------

		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );
			
			SetContentView( Resource.Layout.LPreviewCard );
			
			_cardImage = FindViewById<ImageView>( Resource.Id.image_Card );
			_cardMessage = FindViewById<TextView>( Resource.Id.text_Message );
			
			// Stretches the dialog-themed window across the whole screen.
			Window.SetLayout( ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent );
			
			DisplayCard( Intent );
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Frees the displayed bitmap on destroy; the cast expects a BitmapDrawable.
			if ( _cardImage.Drawable != null )
			{
				( ( BitmapDrawable ) _cardImage.Drawable ).Bitmap.Recycle();
			}
		}

		protected override void OnNewIntent( Intent intent )
		{
			base.OnNewIntent( intent );

			DisplayCard( intent );
		}

		protected override void OnResume()
		{
			base.OnResume();
			
			( ( WPCApp ) Application ).EnableNFCDispatch( this );
		}
		
		protected override void OnPause()
		{
			base.OnPause();

			( ( WPCApp ) Application ).DisableNFCDispatch( this );
		}

		public override bool OnTouchEvent( MotionEvent e )
		{
			Finish();
			return true;
		}

		//--------------------------------------------------------------------------------------------------------------

		private void DisplayCard( Intent intent )
		{
			// The intent has to carry extras. A key that is absent gives a null string.
			Bundle bundle = intent.Extras;
		
			var name = bundle.GetString( NameKey );
			Title = name;
			
			var image = bundle.GetString( ImageKey );
			( ( WPCApp ) Application ).ShowFileOrResource( _cardImage, image, Resource.Drawable.Stamp );

			var message = bundle.GetString( MessageKey );
			_cardMessage.Text = message;
		}
	}
}

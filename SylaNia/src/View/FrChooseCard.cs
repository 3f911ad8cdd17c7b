/*
 * Fragment that shows one card, chosen from `PlayVM.SelectableCards` by the position given in its
 * "CardId" argument. It displays the card's name, image and message, and a tap on the image
 * chooses the card unless the app is set to choose with a separate button. The image bitmap is
 * recycled when the view is destroyed.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using SylaNia.AppLayer;
using libInterfaces;
using libWPC.ViewModel;

namespace SylaNia.View
{
	public class FrChooseCard : FrBase
	{
		private TextView _cardName;
		private ImageView _cardImage;
		private TextView _cardMessage;
		private int _cardId;

		public FrChooseCard()
		{
		}

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// "CardId" is a position in `SelectableCards`, with -1 when the argument is missing.
			_cardId = Arguments.GetInt("CardId", -1);
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.CChooseCard, container, false);
			_cardName = view.FindViewById<TextView>(Resource.Id.CardName);
			_cardImage = view.FindViewById<ImageView>(Resource.Id.CardImage);
			_cardMessage = view.FindViewById<TextView>(Resource.Id.CardMessage);
			_cardImage.Click += On_CardImage_Click;

			DisplayCard();

			return view;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Once the view is gone the bitmap is recycled to free its memory; this assumes the
			// drawable is a `BitmapDrawable`.
			if (_cardImage.Drawable != null)
			{
				((Android.Graphics.Drawables.BitmapDrawable)_cardImage.Drawable).Bitmap.Recycle();
			}
		}

		// Events
		private void On_CardImage_Click(object sender, EventArgs e)
		{
			// When this setting is on, taps on the image are ignored.
			if (_vmMain.Settings_ChooseCardButton)
			{
				return;
			}
			var card = _vmMain.PlayVM.SelectableCards.ElementAt(_cardId);
			// Basic cards are chosen directly; other cards require `CheckPremium` to return true.
			if (card.IsBasic || ((WPCApp)Activity.Application).CheckPremium())
			{
				_vmMain.PlayVM.ChooseCard(card);
			}
		}

		private void DisplayCard()
		{
			var card = _vmMain.PlayVM.SelectableCards.ElementAt(_cardId);
			_cardName.Text = card.Name;
			((WPCApp)Activity.Application).ShowFileOrResource(_cardImage, card.Image, Resource.Drawable.No_image);
			_cardMessage.Text = card.Message;
		}
	}
}

/*
 * Pager adapter that makes one FrChooseCard fragment per page and passes each the card index it
 * shows. The page count comes from outside through SetCount, which also refreshes the pager.
 */
using Android.OS;
using Android.Support.V4.App;

namespace SylaNia.View
{
	public class ChooseCardFragmentAdapter : FragmentStatePagerAdapter
	{
		private int _count = 0;

		public override int Count
		{
			get { return _count; }
		}
		
		//--------------------------------------------------------------------------------------------------------------

		public ChooseCardFragmentAdapter( FragmentManager fm ) : base( fm )
		{
			
		}

		/// <summary>
		/// Page 0 shows the last card and the last page shows card 0, so the pages wrap around.
		/// With Count 5, pages 0 to 4 give cards 2, 0, 1, 2, 0.
		/// </summary>
		public int GetRealPosition( int position )
		{
			if ( position == 0 )
			{
				return Count - 3;
			}

			if ( position == Count - 1 )
			{
				return 0;
			}
			
			return position - 1;
		}
		
		public override Fragment GetItem( int position )
		{
			var card = new FrChooseCard();
			
			var args = new Bundle();
			args.PutInt( "CardId", GetRealPosition( position ) );
			card.Arguments = args;

			return card;
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted( int position )
		{
			return new Java.Lang.String( "Card" + ( GetRealPosition( position ) + 1 ) );
		}

		public void SetCount( int count )
		{
			_count = count;

			NotifyDataSetChanged();
		}
	}
}

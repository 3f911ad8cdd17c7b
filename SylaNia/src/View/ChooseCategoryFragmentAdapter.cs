using Android.OS;
using Android.Support.V4.App;

namespace SylaNia.View
{
	/// <summary>
	/// Category pager with one extra page at each end so paging wraps around, like
	/// ChooseCardFragmentAdapter.
	/// </summary>
	public class ChooseCategoryFragmentAdapter : FragmentStatePagerAdapter
	{
		private int _count = 0;

		public override int Count
		{
			get { return _count; }
		}

		//--------------------------------------------------------------------------------------------------------------

		public ChooseCategoryFragmentAdapter( FragmentManager fm ) : base( fm )
		{

		}

		/// <summary>
		/// Maps a pager position to a category index. With Count 5, position 0 gives 2, position
		/// 4 gives 0 and positions 1 to 3 give 0 to 2.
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
			var category = new FrChooseCategory();

			var args = new Bundle();
			args.PutInt( "CategoryId", GetRealPosition( position ) );
			category.Arguments = args;

			return category;
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted( int position )
		{
			// Titles count from 1, so category index 0 shows as "Category1".
			return new Java.Lang.String( "Category" + ( GetRealPosition( position ) + 1 ) );
		}

		public void SetCount( int count )
		{
			_count = count;

			NotifyDataSetChanged();
		}
	}
}

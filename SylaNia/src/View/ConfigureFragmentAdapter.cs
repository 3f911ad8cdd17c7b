/*
 * Feeds a view pager the three configuration pages: position 0 builds a categories page, 1 a cards
 * page and 2 a tags page, each with a fixed English tab title.
 */
using Android.Support.V4.App;

namespace SylaNia.View
{
	/// <summary>
	/// The three FConfigure pages; the tab constants are the "TabId" values FCollection sends.
	/// </summary>
	public class ConfigureFragmentAdapter : FragmentStatePagerAdapter
	{
		public const int CategoriesTab = 0;
		public const int CardsTab = 1;
		public const int TagsTab = 2;

		public override int Count
		{
			get { return 3; }
		}

		//--------------------------------------------------------------------------------------------------------------

		public ConfigureFragmentAdapter( FragmentManager fm ) : base( fm )
		{

		}

		public override Fragment GetItem( int position )
		{
			switch ( position )
			{
				case CategoriesTab:
					return new FrConfigureCategories();
				case CardsTab:
					return new FrConfigureCards();
				// Every other position, negative ones too, also lands here, so the Count of 3 is
				// what keeps pages one to one with positions.
				default:
					return new FrConfigureTags();
			}
		}

		public override Java.Lang.ICharSequence GetPageTitleFormatted( int position )
		{
			switch ( position )
			{
				case CategoriesTab:
					return new Java.Lang.String( "Categories" );
				case CardsTab:
					return new Java.Lang.String( "Cards" );
				default:
					return new Java.Lang.String( "Tags" );
			}
		}
	}
}

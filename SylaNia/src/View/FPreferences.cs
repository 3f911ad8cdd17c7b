/*
 * Activity that hosts the FrPreferences fragment in place of its content view and shows an up
 * button. Pressing it finishes this screen and opens FMain.
 */
using Android.App;
using Android.OS;
using Android.Views;

namespace SylaNia.View
{
	[Activity]
	public class FPreferences : FBase
	{
		//--------------------------------------------------------------------------------------------------------------

		public FPreferences()
		{
			_menuId = Resource.Menu.MPreferences;
		}
		
		protected override void OnCreate( Bundle bundle )
		{
			base.OnCreate( bundle );
			
			SupportActionBar.SetDisplayHomeAsUpEnabled( true );
			
			FragmentManager.BeginTransaction().Replace( global::Android.Resource.Id.Content, new FrPreferences() ).Commit();
		}
		
		public override bool OnOptionsItemSelected( IMenuItem item )
		{
			switch ( item.ItemId )
			{
				case global::Android.Resource.Id.Home:
					Finish();
					// Home returns to FMain rather than to whatever screen opened this one.
					ShowActivity( typeof( FMain ), null );
					break;
			}
			
			return true;
		}
	}
}

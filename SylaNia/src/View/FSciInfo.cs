using Android.App;
using Android.OS;
using Android.Views;

namespace SylaNia.View
{
	/// <summary>
	/// Static page with the scientific information, opened from FCredits.
	/// </summary>
	[Activity]
	public class FSciInfo : FBase
	{
		public FSciInfo()
		{
			_menuId = Resource.Menu.MCommon;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// The text is in the layout (FSciInfo_Text).
			SetContentView(Resource.Layout.VSciInfo);

			Title = WPCStrings.General.TitleCredits;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					// FCredits finished itself when it opened this page, so it is started again.
					Finish();
					ShowActivity(typeof(FCredits), null);
					break;
			}
			return true;
		}
	}
}

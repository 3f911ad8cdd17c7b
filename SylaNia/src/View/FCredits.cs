/*
 * Shows an about screen with the app title, the installed package's version name and a button that
 * opens the scientific-info screen. Both the Up item and the button finish this activity before
 * opening the next screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace SylaNia.View
{
	[Activity]
	public class FCredits : FBase
	{
		private TextView _appTitle;
		private TextView _appVersion;
		private Button _sciInfo;

		public FCredits()
		{
			_menuId = Resource.Menu._FCredits;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			SetContentView(Resource.Layout.FCredits);

			Title = WPCStrings.General.TitleCredits;
			_appTitle = FindViewById<TextView>(Resource.Id.FCredits_AppTitle);
			_appVersion = FindViewById<TextView>(Resource.Id.FCredits_AppVersion);
			_sciInfo = FindViewById<Button>(Resource.Id.FCredits_SciInfo);

			_appTitle.Text = WPCStrings.General.AppTitle;
			// Flags 0 asks the package manager for no extra details, since only VersionName is
			// read.
			_appVersion.Text = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
			_sciInfo.Click += On_SciInfo_Click;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FMain), null);
					break;
			}
			// Returns true for every item, Up included, so no item is passed on as unhandled.
			return true;
		}

		private void On_SciInfo_Click(object sender, System.EventArgs e)
		{
			Finish();
			ShowActivity(typeof(FSciInfo), null);
		}
	}
}

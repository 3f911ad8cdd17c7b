using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using SylaNia.AppLayer;

namespace SylaNia.View
{
	/// <summary>
	/// Premium purchase screen, opened from the "PremiumIsRequired" dialog. It is an FBase because
	/// PayPremium shows its result through FBase.ShowNotificationDialog on the current activity.
	/// </summary>
	[Activity]
	public class FPremium : FBase
	{
		private Button _premium99;
		private Button _premiumMonth;

		public FPremium()
		{
			_menuId = Resource.Menu.MCommon;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VPremium);
			Title = Resources.GetString(Resource.String.PayPremium);

			_premium99 = FindViewById<Button>(Resource.Id.premium99);
			_premiumMonth = FindViewById<Button>(Resource.Id.premium_month);

			_premium99.Click += On_Premium99_Click;
			_premiumMonth.Click += On_PremiumMonth_Click;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				// Back to the screen that asked for premium.
				case Android.Resource.Id.Home:
					Finish();
					break;
			}
			return true;
		}

		// Events
		private async void On_Premium99_Click(object sender, System.EventArgs e)
		{
			// One-off purchase.
			await ((WPCApp)Application).PayPremium(WPCApp.PremiumProduct.premium99);
		}

		private async void On_PremiumMonth_Click(object sender, System.EventArgs e)
		{
			// Subscription.
			await ((WPCApp)Application).PayPremium(WPCApp.PremiumProduct.premium_month);
		}
	}
}

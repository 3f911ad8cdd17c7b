/*
 * Receives a discovered NFC tag, hands it to `ControllerService` with the same action, and closes
 * immediately without showing anything.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using SylaNia.AppLayer;

namespace SylaNia.View
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	[IntentFilter(new string[] { NfcAdapter.ActionTagDiscovered }, Categories = new string[] { Intent.CategoryDefault })]
	public class FNFCFilter : FBase
	{
		public FNFCFilter()
		{
		}

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			var msg = new Intent(this, typeof(ControllerService));
			msg.SetAction("android.nfc.action.TAG_DISCOVERED");
			// Only the tag extra is copied from the incoming intent.
			msg.PutExtra(NfcAdapter.ExtraTag, (Tag)Intent.GetParcelableExtra(NfcAdapter.ExtraTag));
			StartService(msg);
			Finish();
		}
	}
}

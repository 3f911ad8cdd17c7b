/*
 * Starts ControllerService once the boot-completed broadcast arrives; the service's OnCreate then
 * switches input and output on according to the stored settings.
 */
using Android.App;
using Android.Content;
using Android.OS;


namespace SylaNia.AppLayer
{
    [BroadcastReceiver]
    [IntentFilter (new string[] {Intent.ActionBootCompleted}, Categories = new string[] {Intent.CategoryDefault})]
    public class BootUpReceiver: BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only boot-completed broadcasts start the service.
            if (intent.Action != null && intent.Action == Intent.ActionBootCompleted)
            {
                // Start service that monitors devices.
                Intent serviceIntent = new Intent (context, typeof (ControllerService));
                // Started rather than bound, so the service keeps running after OnReceive returns.
                context.StartService (serviceIntent);
            }
        }
    }
}

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using SylaNia.AppLayer;


namespace SylaNia.View
{
    /// <summary>
    /// First screen: prepares the app folder and the view model, then hands over to FMain. It is
    /// not an FBase, because FBase needs the view model that is created here.
    /// </summary>
    [Activity (MainLauncher = true)]
    public class FLauncher : Activity
    {
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            Title = WPCStrings.General.AppTitle;

            // The app folder, with the database, lives on the external storage.
            if (ContextCompat.CheckSelfPermission (this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                StartApp ();
            }
            else
            {
                ActivityCompat.RequestPermissions (this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
        }


        public override void OnRequestPermissionsResult (int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Without the storage the app cannot run.
            if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
            {
                StartApp ();
            }
            else
            {
                Finish ();
            }
        }


        private async void StartApp ()
        {
            WPCApp app = (WPCApp)Application;

            // Copies the seed database and the basic pictures, keeping the files already there.
            app.CreateWpcFolder ();

            // WPCApp.OnCreate has already initialized when the folder existed; Initialize is not
            // idempotent (it creates a new view model).
            if (!app.Initialized)
            {
                app.Initialize ();
            }

            await app.CheckPremiumPurchase ();

            StartActivity (new Intent (this, typeof (FMain)));
            Finish ();
        }
    }
}

/*
 * Home screen: it shows the current user's name, lets the user switch user through a dialog, and
 * opens the category chooser from an animated start button. An NFC image animates while the
 * application reports NFC as enabled and is reset to its first frame when it is not; this is
 * checked again on every resume. The options menu shows the devices and gateways shortcuts only
 * while input or output is running, and opens the other screens through ShowActivity.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using System;
using SylaNia.AppLayer;
using libWPC.ViewModel;
using Common;
using System.Collections.Generic;
using System.Linq;


namespace SylaNia.View
{
    /// <summary>
    /// SingleTop stops a launch aimed at an instance already on top from creating a second one.
    /// </summary>
    [Activity (LaunchMode = LaunchMode.SingleTop)]
    public class FMain : FBase
    {
        private TextView _userName;
        private ImageButton _chooseUser;
        private ImageView _nfcImage;
        private ImageButton _start;


        public FMain()
        {
            _menuId = Resource.Menu.menu_main;
        }


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.main);
            Title = WPCStrings.General.AppTitle;

            // Get controls.
            _userName = FindViewById <TextView> (Resource.Id.main_user);
            _chooseUser = FindViewById <ImageButton> (Resource.Id.main_user_choose);
            _nfcImage = (ImageView)FindViewById(Resource.Id.main_image_nfc);
            _start = FindViewById <ImageButton> (Resource.Id.main_start);

            // Define user button.
            _chooseUser.Click += On_ChooseUser_Clicked;

            // Animate NFC waves.
            if (((WPCApp)Application).NFCEnabled)
            {
                ((AnimationDrawable)_nfcImage.Drawable).Start();
            }
            else
            {
                // Enabled doubles as the flag that records whether the wave animation is running.
                // OnResume reads it so that it starts or stops the animation only when the NFC
                // state has changed.
                _nfcImage.Enabled = false;
            }

            // Start.
            AnimationDrawable animation = (AnimationDrawable) _start.Drawable;
            animation.Start();
            _start.Click += On_Start_Clicked;

            // Bindings.
            _bindings.Add (new AndroidBinding (this, _vmMain.DatabaseVM, "CurrentUser", "Name", _userName, "Text"));
        }


        /// <summary>
        /// Each resume rebuilds the menu, because input or output may have started or stopped
        /// elsewhere. It also brings the NFC animation in line with the current NFC state.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Update menu items.
            InvalidateOptionsMenu();
            
            // Update NFC waves.
            if (((WPCApp)Application).NFCEnabled)
            {
                if (!_nfcImage.Enabled)
                {
                    ((AnimationDrawable)_nfcImage.Drawable).Start();
                    _nfcImage.Enabled = true;
                }
            }
            else
            {
                // Stopping alone leaves the current frame showing, so SelectDrawable(0) puts the
                // image back on its first frame.
                if (_nfcImage.Enabled)
                {
                    ((AnimationDrawable)_nfcImage.Drawable).Stop();
                    ((AnimationDrawable)_nfcImage.Drawable).SelectDrawable(0);
                    _nfcImage.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The base call inflates _menuId; each of the two shortcuts is then hidden unless its
        /// side, input or output, is running.
        /// </summary>
        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            bool result = base.OnCreateOptionsMenu (menu);

            // Define connections menu.
            menu.FindItem (Resource.Id.menu_main_connections_devices).SetVisible (_vmMain.DevicesVM.IsInputRunning);
            menu.FindItem (Resource.Id.menu_main_connections_gateways).SetVisible (_vmMain.DevicesVM.IsOutputRunning);

            return result;
        }


        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            int id = item.ItemId;

            switch (id)
            {
                case Resource.Id.menu_main_connections_devices:
                    Bundle bundleD = new Bundle ();
                    // The devices shortcut passes TabId 0 and the gateways shortcut passes 1,
                    // while the plain connections item passes no bundle.
                    bundleD.PutInt ("TabId", 0);
                    ShowActivity (typeof (FConnections), bundleD);
                    break;

                case Resource.Id.menu_main_connections_gateways:
                    Bundle bundleG = new Bundle ();
                    bundleG.PutInt ("TabId", 1);
                    ShowActivity (typeof (FConnections), bundleG);
                    break;

                case Resource.Id.menu_main_collections:
                    ShowActivity (typeof (FCollections), null);
                    break;

                case Resource.Id.menu_main_connections:
                    ShowActivity (typeof (FConnections), null);
                    break;

                case Resource.Id.menu_main_history:
                    ShowActivity (typeof (FHistory), null);
                    break;

                case Resource.Id.menu_main_users:
                    ShowActivity (typeof (FUsers), null);
                    break;

                case Resource.Id.menu_main_preferences:
                    ShowActivity (typeof (FPreferences), null);
                    break;

                case Resource.Id.menu_main_credits:
                    ShowActivity (typeof (FCredits), null);
                    break;
            }

            return true;
        }


        private void On_ChooseUser_Clicked (object sender, EventArgs e)
        {
            // Create dialog.
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder (this);
            dialog.SetTitle (WPCStrings.General.TitleUsers);

            // Add users.
            dialog.SetItems (_vmMain.DatabaseVM.Users.Select (x => x.Name).ToArray (), On_DialogUsers_Click);
            
            // Show dialog.
            dialog.Show ();
        }


        /// <summary>
        /// e.Which is the tapped row's index into the names array built from Users, so Users must
        /// enumerate in the same order both times.
        /// </summary>
        private void On_DialogUsers_Click (object sender, Android.Content.DialogClickEventArgs e)
        {
            IEnumerable<VMUser> users = _vmMain.DatabaseVM.Users;
            _vmMain.DatabaseVM.CurrentUser = users.ElementAt (e.Which);
        }


        /// <summary>
        /// Opens category choice, the screen that FChooseCard's home button returns to.
        /// </summary>
        private void On_Start_Clicked (object sender, EventArgs e)
        {
            ShowActivity (typeof (FChooseCategory), null);
        }
    }
}

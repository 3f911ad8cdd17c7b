/*
 * Base for the app's activities. It shares one VMMain among all of them, inflates the menu
 * resource that a subclass picks in its constructor, and unsubscribes the activity's bindings when
 * it is destroyed. NFC dispatch is on only while the activity is resumed. Helpers start other
 * activities reordered to the front, show a modal dialog with an OK button, and make input
 * controls read-only.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using libWPC.Data;
using libWPC.ViewModel;
using System;
using System.Collections.Generic;
using SylaNia.AppLayer;
using Common;


namespace SylaNia.View
{
    public abstract class FBase : AppCompatActivity
    {
        /// <summary>
        /// Static, so the first activity created fetches it from WPCApp and every subclass then
        /// shares it for the life of the process.
        /// </summary>
        protected static VMMain _vmMain;
        /// <summary>
        /// Menu resource inflated by OnCreateOptionsMenu; subclasses set it in their constructors,
        /// before any menu is built.
        /// </summary>
        protected int _menuId;
        protected List <AndroidBinding> _bindings = new List <AndroidBinding> ();


        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // Main view model.
            if (_vmMain == null)
            {
                _vmMain = ((WPCApp)Application).MainVM;
            }
        }


        /// <summary>
        /// Enabling here and disabling in OnPause ties NFC dispatch to whichever activity is in the
        /// foreground.
        /// </summary>
        protected override void OnResume ()
        {
            base.OnResume ();

            // Enable NFC dispatch.
            ((WPCApp)Application).EnableNFCDispatch (this);
        }


        protected override void OnPause ()
        {
            base.OnPause ();

            // Disable NFC dispatch.
            ((WPCApp) Application).DisableNFCDispatch (this);
        }


        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            // Create menu.
            MenuInflater.Inflate (_menuId, menu);

            return true;
        }


        protected override void OnDestroy ()
        {
            // Remove bindings.
            foreach (AndroidBinding binding in _bindings)
            {
                binding.UnsubscribeEvents ();
            }

            base.OnDestroy ();
        }


        /// <summary>
        /// ReorderToFront brings an existing instance forward instead of creating a new one, and
        /// that instance then gets the bundle through OnNewIntent, as FConfigure handles it.
        /// </summary>
        public void ShowActivity (Type type, Bundle bundle = null)
        {
            Intent intent = new Intent (ApplicationContext, type);
            intent.SetFlags (ActivityFlags.ReorderToFront);

            if (bundle != null)
            {
                intent.PutExtras (bundle);
            }

            StartActivity (intent);
        }


        /// <summary>
        /// Modal: neither back nor a touch outside closes it, only the OK button, whose handler
        /// does nothing beyond the default dismissal.
        /// </summary>
        public void ShowNotificationDialog (string title, string message)
        {
            var builder = new Android.Support.V7.App.AlertDialog.Builder (this);
            builder.SetTitle (title);
            builder.SetMessage (message);
            builder.SetNeutralButton (WPCStrings.General.OK, (s, e) => { });

            Android.Support.V7.App.AlertDialog alert = builder.Create ();
            alert.SetCancelable (false);
            alert.SetCanceledOnTouchOutside (false);
            alert.Show ();
        }


        /// <summary>
        /// Walks the view tree recursively. Spinner is tested before ViewGroup, so a spinner is
        /// disabled instead of being descended into.
        /// </summary>
        protected void SetReadOnly (ViewGroup viewGroup, bool readOnly)
        {
            for (int i = 0; i < viewGroup.ChildCount; i++)
            {
                Android.Views.View view = viewGroup.GetChildAt (i);

                if (view is EditText)
                {
                    view.Focusable = !readOnly;
                }
                else if (view is Button)
                {
                    view.Enabled = !readOnly;
                }
                else if (view is CheckBox)
                {
                    view.Clickable = !readOnly;
                }
                else if (view is Spinner)
                {
                    view.Enabled = !readOnly;
                }
                else if (view is ViewGroup)
                {
                    SetReadOnly (view as ViewGroup, readOnly);
                }
            }
        }
    }
}

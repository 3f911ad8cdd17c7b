/*
 * Hosts the file list fragment and chooses its starting directory from the boolean "Main" extra.
 * True, or absent, starts at the external storage root. False starts at the ANDROID_STORAGE
 * environment value and falls back to the external storage root when that is null or empty. The
 * Back key first walks back through the fragment's directory history and only leaves the activity
 * when there is none.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace SylaNia.View
{
    [Activity(ParentActivity = typeof(FMain))]
    public class FFileList : FBase
    {
        private FrFileList _list;

        public FFileList()
            : base()
        {
            _menuId = Resource.Menu.MCommon;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.FileListLayout);
            Title = WPCStrings.General.TitleFileList;
            _list = SupportFragmentManager.FindFragmentById(Resource.Id.FileListFragment) as FrFileList;

            bool pickerType = Intent.GetBooleanExtra("Main", true);
            string dir;
            if (pickerType)
            {
                dir = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            }
            else
            {
                dir = global::Java.Lang.JavaSystem.Getenv("ANDROID_STORAGE");
                if ((dir == null) || (dir.Equals(string.Empty)))
                {
                    dir = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                }
            }
            _list.CurrentDir = dir;
        }

        #region Activity Methods
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    // Up finishes this activity and then opens FEditCard rather than the declared
                    // parent.
                    ShowActivity(typeof(FEditCard));
                    break;
            }
            return true;
        }

        public override void OnBackPressed()
        {
            if (!_list.GoBack())
            {
                base.OnBackPressed();
            }
        }
        #endregion
    }
}

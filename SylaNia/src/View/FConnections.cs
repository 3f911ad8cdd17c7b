/*
 * Hosts the connection pages in a swipeable pager whose fragments come from
 * ConnectionsFragmentAdapter over the support fragment manager. A "TabId" intent extra picks the
 * page to show, both when the activity is created and when an existing instance receives a new
 * intent. When the extra is absent it reads as -1, and the pager stays on its first page.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using SylaNia.AppLayer;

namespace SylaNia.View
{
    [Activity(ParentActivity = typeof(FMain))]
    public class FConnections : FBase
    {
        #region Attributes
        private ViewPager _pager;
        private ConnectionsFragmentAdapter _pagerAdapter;
        #endregion

        #region Constructor
        public FConnections()
            : base()
        {
            _menuId = Resource.Menu.MCommon;
        }
        #endregion

        #region Activity Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.ConnectionsPager);
            Title = WPCStrings.General.TitleConnections;
            _pager = FindViewById<ViewPager>(Resource.Id.pager);
            _pagerAdapter = new ConnectionsFragmentAdapter(SupportFragmentManager);
            _pager.Adapter = _pagerAdapter;
            int index = Intent.GetIntExtra("TabId", -1);
            if(index >= 0)
            {
                _pager.SetCurrentItem(index, true);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each resume asks the devices view model to announce its input and output device
            // lists again, so pages bound to them redraw with current data.
            _vmMain.DevicesVM.NotifyInputDevicesChanges();
            _vmMain.DevicesVM.NotifyOutputDevicesChanges();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            int index = intent.GetIntExtra("TabId", -1);
            if (index >= 0)
            {
                _pager.SetCurrentItem(index, true);
            }
        }
        #endregion
    }
}

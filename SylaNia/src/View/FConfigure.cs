/*
 * Opens the configuration pager for the collection selected in the collections view model, calls
 * StartConfiguring on it first, and titles the screen with its name. A TabId extra selects the
 * starting page, both on creation and when an existing instance is brought to the front with a new
 * intent. A value of -1, the default when the extra is missing, leaves the pager where it is.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using libWPC.Data;
using libWPC.ViewModel;
using SylaNia.AppLayer;


namespace SylaNia.View
{
    [Activity]
    public class FConfigure : FBase
    {
        private ViewPager _pager;
        private ConfigureFragmentAdapter _pagerAdapter;
        private VMCollection _selectedCollection;


        public FConfigure()
        {
            _menuId = Resource.Menu.menu_configure;
        }


        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);

            _selectedCollection = _vmMain.CollectionsVM.SelectedCollection;
            _selectedCollection.StartConfiguring();

            SetContentView (Resource.Layout.configure);
            Title = string.Format (WPCStrings.General.TitleCollection, _selectedCollection.Name);

            // Get controls.
            _pager = FindViewById <ViewPager> (Resource.Id.configure_pager);

            // Set pager adapter.
            _pagerAdapter = new ConfigureFragmentAdapter (SupportFragmentManager);
            _pager.Adapter = _pagerAdapter;

            int tabId = Intent.GetIntExtra ("TabId", -1);

            if (tabId >= 0)
            {
                _pager.SetCurrentItem (tabId, true);
            }
        }


        /// <summary>
        /// ShowActivity reorders an existing instance to the front, so its new TabId arrives here
        /// instead of in OnCreate.
        /// </summary>
        protected override void OnNewIntent (Intent intent)
        {
            base.OnNewIntent (intent);

            int tabId = intent.GetIntExtra ("TabId", -1);

            if (tabId >= 0)
            {
                _pager.SetCurrentItem (tabId, true);
            }
        }
    }
}

using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using System;


namespace SylaNia.View
{
    /// <summary>
    /// Play-time category picker: a pager of FrChooseCategory pages with one extra page at each
    /// end, so swiping can wrap around, like FChooseCard.
    /// </summary>
    [Activity]
    public class FChooseCategory : FBase, ViewPager.IOnPageChangeListener
    {
        private ViewPager _pager;
        private Button _choose;
        private ChooseCategoryFragmentAdapter _pagerAdapter;


        public FChooseCategory()
        {
            _menuId = Resource.Menu.menu_choosecard;
        }


        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SetContentView (Resource.Layout.chooseCategory);
            Title = WPCStrings.General.AppTitle;

            // Get controls.
            _pager = FindViewById <ViewPager> (Resource.Id.chooseCategory_pager);
            _choose = FindViewById <Button> (Resource.Id.chooseCategory_choose);

            // Set pager adapter.
            _pagerAdapter = new ChooseCategoryFragmentAdapter (SupportFragmentManager);
            // Two fake edge pages, as in FChooseCard. The list always holds at least
            // Uncategorized, but the count stays 0 rather than 2 if it were empty.
            int categories = _vmMain.PlayVM.SelectableCategories.Count;
            _pagerAdapter.SetCount (categories > 0 ? categories + 2 : 0);
            _pager.Adapter = _pagerAdapter;
            // Page 1 is the first real category.
            _pager.SetCurrentItem (1, false);
            _pager.AddOnPageChangeListener (this);

            // Define button: without it the category is chosen by tapping its image (FrChooseCategory).
            _choose.Visibility = _vmMain.Settings_ChooseCardButton ? ViewStates.Visible : ViewStates.Gone;
            _choose.Click += On_Choose_Click;
        }


        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Go back.
                case Android.Resource.Id.Home:
                    Finish ();
                    ShowActivity (typeof (FMain), null);
                    break;

                // List of categories.
                case Resource.Id.menu_choosecard_list:
                    Finish ();
                    ShowActivity (typeof (FChooseCategoryList), null);
                    break;
            }

            return true;
        }


        public void OnPageSelected (int position) { }
        public void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels) { }


        public void OnPageScrollStateChanged (int state)
        {
            // Jump only once scrolling has settled, as in FChooseCard.
            if (state != ViewPager.ScrollStateIdle) return;

            // Fake pager should jump to first page...
            if (_pager.CurrentItem == _pager.Adapter.Count - 1)
            {
                _pager.SetCurrentItem (1, false);
            }

            // ...and last page.
            else if (_pager.CurrentItem == 0)
            {
                _pager.SetCurrentItem (_pager.Adapter.Count - 2, false);
            }
        }


        private void On_Choose_Click (object sender, EventArgs e)
        {
            // Nothing to choose without pages.
            if (_pagerAdapter.Count <= 0) return;

            // The same as tapping the image of the page when the button is off.
            _vmMain.PlayVM.ChooseCategory (_pagerAdapter.GetRealPosition (_pager.CurrentItem));
            ShowActivity (typeof (FChooseCard), null);
        }
    }
}

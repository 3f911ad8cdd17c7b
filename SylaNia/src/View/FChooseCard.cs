/*
 * Pages through the selectable cards of the chosen category in a looping ViewPager, optionally
 * advanced by a slideshow timer, and passes the shown card to the play view model when the choose
 * button is pressed. The adapter has a fake page at each end. Once scrolling settles on one of
 * them, the scroll-state callback jumps to the matching real page, so swiping seems endless. The
 * timer runs only between OnResume and OnPause and changes the page on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using SylaNia.AppLayer;
using libWPC.ViewModel;


namespace SylaNia.View
{
    [Activity]
    public class FChooseCard : FBase, ViewPager.IOnPageChangeListener
    {
        private ViewPager _pager;
        private Button _choose;
        private ChooseCardFragmentAdapter _pagerAdapter;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so its handler hands the page
        /// change to RunOnUiThread.
        /// </summary>
        private Timer _timer;


        public FChooseCard()
        {
            _menuId = Resource.Menu.menu_choosecard;

            _timer = new Timer ();
            _timer.Elapsed += On_Timer_Elapsed;
        }


        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
            SetContentView (Resource.Layout.chooseCard);
            Title = _vmMain.PlayVM.SelectedCategory.Name;

            // Get controls.
            _pager = FindViewById <ViewPager> (Resource.Id.chooseCard_pager);
            _choose = FindViewById <Button> (Resource.Id.chooseCard_choose);

            // Set pager adapter.
            _pagerAdapter = new ChooseCardFragmentAdapter (SupportFragmentManager);
            // With N selectable cards the adapter gets N + 2 pages, with real cards at pages 1 to
            // N: three cards give pages 0 to 4. No cards give 0 pages.
            _pagerAdapter.SetCount (_vmMain.PlayVM.SelectableCards.Count () > 0 ? _vmMain.PlayVM.SelectableCards.Count () + 2 : 0);
            _pager.Adapter = _pagerAdapter;
            _pager.SetCurrentItem (1, false);
            _pager.AddOnPageChangeListener (this);

            // Select card.
            int cardId = Intent.GetIntExtra ("CardId", -1);

            // CardId is zero-based, so card k sits on page k + 1. The default of -1 means no card
            // was given, and page 1 stays selected.
            if (cardId >= 0)
            {
                _pager.SetCurrentItem (cardId + 1, true);
            }

            // Define button.
            _choose.Visibility = _vmMain.Settings_ChooseCardButton ? ViewStates.Visible : ViewStates.Gone;
            _choose.Click += On_Choose_Click;

            // Configure timer.
            if (_vmMain.Settings_SlideshowTime > 0)
            {
                // Used directly as the interval in milliseconds. With 0 or less the timer is
                // neither configured nor started.
                _timer.Interval = _vmMain.Settings_SlideshowTime;
            }
        }


        protected override void OnResume ()
        {
            base.OnResume();

            // Start timer.
            if (_vmMain.Settings_SlideshowTime > 0)
            {
                _timer.Start ();
            }
        }


        protected override void OnPause ()
        {
            base.OnPause();

            // Stop timer.
            if (_timer.Enabled)
            {
                _timer.Stop ();
            }
        }


        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Go back.
                case Android.Resource.Id.Home:
                    // Both menu items finish this screen before showing the other one, so it does
                    // not remain on the back stack.
                    Finish();
                    ShowActivity(typeof(FChooseCategory), null);
                    break;

                // List of cards.
                case Resource.Id.menu_choosecard_list:
                    Finish();
                    ShowActivity (typeof (FChooseCardList), null);
                    break;
            }

            return true;
        }


        public void OnPageSelected (int position) { }
        public void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels) { }


        public void OnPageScrollStateChanged (int state)
        {
            // Jumps only once scrolling is idle and without animation, so the swap goes unnoticed.
            // With three cards (Count 5), settling on page 4 jumps to page 1 and settling on page
            // 0 jumps to page 3.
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


        public void On_Timer_Elapsed (Object sender, ElapsedEventArgs e)
        {
            // Advances one page and wraps before the trailing fake page. With Count 5, page 3
            // gives 4, which is >= 4, so the slideshow goes back to page 1.
            int newItem = _pager.CurrentItem + 1;

            if (newItem >= _pager.Adapter.Count - 1)
            {
                newItem = 1;
            }

            RunOnUiThread (() => _pager.SetCurrentItem (newItem, true));
        }


        private void On_Choose_Click (object sender, EventArgs e)
        {
            // Start animation only with existing page.
            if (_pager.CurrentItem <= 0) return;

            // Choose card: the trailing fake page shows the first card until the wrap jump runs.
            VMCard currentCard = _vmMain.PlayVM.SelectableCards.ElementAt (_pagerAdapter.GetRealPosition (_pager.CurrentItem));

            // Basic cards are chosen directly. Other cards need CheckPremium to return true, and
            // || skips that call for basic cards.
            if (currentCard.IsBasic || ((WPCApp)Application).CheckPremium ())
            {
                _vmMain.PlayVM.ChooseCard (currentCard);
            }
        }
    }
}

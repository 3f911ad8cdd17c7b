/*
 * Edits one bookmark of the current user, or creates a new one when the "BookmarkIndex" extra is
 * absent or negative. The date and time live only as text in the date label. That text is written
 * with DateTime.ToString and parsed back with DateTime.Parse when the pickers open and on save. It
 * is replaced after a date dialog followed by a time dialog. Saving either adds a bookmark through
 * the database view model or writes the edited values straight onto the existing bookmark object,
 * then closes the screen.
 */
using System;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.App;
using libWPC.ViewModel;
using System.Linq;


namespace SylaNia.View
{
    [Activity(ParentActivity = typeof(FMain))]
    public class FEditBookmark : FBase
    {
        #region Attributes
        private TextView _date;
        private Button _selectDate;
        private EditText _description;
        private Button _save;
        /// <summary>
        /// Holds the picked day between the date dialog closing and the time dialog setting hour
        /// and minute.
        /// </summary>
        private DateTime _tempDate;
        /// <summary>
        /// -1 marks a new bookmark; otherwise it is a position in CurrentUserBookmarks, looked up
        /// with ElementAt both on load and on save.
        /// </summary>
        private int _bookmarkIndex = -1;
        #endregion

        #region Constructor
        public FEditBookmark()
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
            _bookmarkIndex = Intent.GetIntExtra("BookmarkIndex", -1);
            SetContentView(Resource.Layout.EditBookmarkLayout);
            Title = WPCStrings.General.TitleConfigure;

            _date = FindViewById<TextView>(Resource.Id.cbDate);
            _selectDate = FindViewById<Button>(Resource.Id.cbSelectDate);
            _description = FindViewById<EditText>(Resource.Id.cbDescription);
            _save = FindViewById<Button>(Resource.Id.cbSave);
            
            if(_bookmarkIndex < 0)
            {
                _date.Text = DateTime.Now.ToString();
                _description.Text = string.Empty;
            }
            else
            {
                VMBookmark bookmark = _vmMain.DatabaseVM.CurrentUserBookmarks.ElementAt(_bookmarkIndex);
                _date.Text = bookmark.Date.ToString();
                _description.Text = bookmark.Description;
            }

            _selectDate.Click += On_SelectDate_Click;
            _save.Click += On_Save_Click;
        }



        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
            }
            // Every menu item is reported as handled, not only Home.
            return true;
        }
        #endregion

        #region Events
        private void On_SelectDate_Click(object sender, EventArgs e)
        {
            DateTime time = DateTime.Parse(_date.Text);
            // The dialog takes a zero-based month, so January (Month 1) is passed as 0.
            DatePickerDialog dpd = new DatePickerDialog(this, On_Date_Set, time.Year, time.Month - 1, time.Day);
            dpd.Show();
        }

        private void On_Date_Set(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _tempDate = e.Date;
            DateTime time = DateTime.Parse(_date.Text);
            // The time dialog starts at the displayed hour and minute and uses the 24-hour format.
            TimePickerDialog tpd = new TimePickerDialog(this, On_Time_Set, time.Hour, time.Minute, true);
            tpd.Show();
        }

        private void On_Time_Set(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // The label text is rebuilt from the stored day plus the chosen hour and minute; the
            // label only changes once both dialogs are confirmed.
            _date.Text = _tempDate.AddHours(e.HourOfDay).AddMinutes(e.Minute).ToString();
        }

        private void On_Save_Click(object sender, EventArgs e)
        {
            if(_bookmarkIndex < 0)
            { //New Bookmark
                bool result = _vmMain.DatabaseVM.AddBookmark(DateTime.Parse(_date.Text), _description.Text);
                // On failure a short toast is shown and the screen stays open, keeping what was
                // typed.
                if (!result)
                {
                    Toast.MakeText(this, WPCStrings.General.UnableToSaveBookmark, ToastLength.Short).Show();
                    return;
                }
            }
            else
            { //Modifying Bookmark
                // Edits are applied directly to the view model bookmark; there is no result to
                // check here.
                VMBookmark actualBookmark = _vmMain.DatabaseVM.CurrentUserBookmarks.ElementAt(_bookmarkIndex);
                actualBookmark.Date = DateTime.Parse(_date.Text);
                actualBookmark.Description = _description.Text;
            }
            Finish();
        }
        #endregion

    }
}

/*
 * Filters the current user's event history by event type and by a from/to date-time range, and
 * shows the result in a bound list. Both bounds live as text on their buttons. They are set by a
 * date dialog followed by a time dialog, or by picking a bookmark, and `DateTime.Parse` reads them
 * back when filtering. The Filter button runs `PlayVM.Filter`, and its `FilteredHistory` feeds the
 * list. Starting or re-entering with an "EventFilter" extra clears the matching unread counters
 * and notifications and filters again. Leaving the screen records the time in `HistoryLastView`.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using System.Linq;
using SylaNia.AppLayer;
using Common;
using libWPC;
using libWPC.ViewModel;

namespace SylaNia.View
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FHistory : FBase
	{
		private Button _eventType;
		private Button _selectFromDate;
		private Button _selectFromBookmark;
		private Button _selectToDate;
		private Button _selectToBookmark;
		private Button _filter;
		private ListView _history;
		/// <summary>
		/// An index into the `history_events_filters` array that is also cast to `EventFilterType`,
		/// so the array order must match the enum values.
		/// </summary>
		private int _selectedEventType;
		/// <summary>
		/// Holds the day chosen in the date dialog until the time dialog completes the value.
		/// </summary>
		private DateTime _tempFromDate;
		private DateTime _tempToDate;

		public FHistory()
		{
			_menuId = Resource.Menu.MHistory;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			// Without an extra, all event types are shown.
			_selectedEventType = Intent.GetIntExtra("EventFilter", (int)VMRecord.EventFilterType.All);
			ResetNotifications();

			SetContentView(Resource.Layout.VHistory);
			Title = WPCStrings.General.TitleHistory;

			_eventType = FindViewById<Button>(Resource.Id.EventType);
			_selectFromDate = FindViewById<Button>(Resource.Id.SelectFromDate);
			_selectFromBookmark = FindViewById<Button>(Resource.Id.SelectFromBookmark);
			_selectToDate = FindViewById<Button>(Resource.Id.SelectToDate);
			_selectToBookmark = FindViewById<Button>(Resource.Id.SelectToBookmark);
			_filter = FindViewById<Button>(Resource.Id.FilterButton);
			_history = FindViewById<ListView>(Resource.Id.History);

			_eventType.Text = Resources.GetStringArray(Resource.Array.history_events_filters)[_selectedEventType];
			_eventType.Click += On_EventType_Click;
			// The range starts at the user's history start date and ends now.
			_selectFromDate.Text = _vmMain.DatabaseVM.CurrentUserHistoryStartDate.ToString();
			_selectFromDate.Click += On_SelectFromDate_Click;
			_selectFromBookmark.Text = WPCStrings.General.NoBookmark;
			_selectFromBookmark.Click += On_SelectFromBookmark_Click;
			_selectToDate.Text = DateTime.Now.ToString();
			_selectToDate.Click += On_SelectToDate_Click;
			_selectToBookmark.Text = WPCStrings.General.NoBookmark;
			_selectToBookmark.Click += On_SelectToBookmark_Click;
			_filter.Click += On_Filter_Click;
			// Runs the filter once with these defaults so the list is filled on entry.
			_filter.CallOnClick();

			_history.ItemClick += On_History_ItemClick;
			var adapter = new ClassAdapter<VMRecord>(this, Resource.Layout.HistoryListItem);
			adapter.AddBinding("Title", Android.Resource.Id.Text1, "Text");
			adapter.AddBinding("Device.Name", Resource.Id.DeviceName, "Text");
			adapter.AddBinding("Date", Resource.Id.Date, "Text");
			adapter.AddBinding("NewString", Resource.Id.NewString, "Text");
			_history.Adapter = adapter;
			_bindings.Add(new AndroidBinding(this, _vmMain.PlayVM, "FilteredHistory", string.Empty, _history, "Adapter"));
		}

		protected override void OnPause()
		{
			base.OnPause();
			_vmMain.HistoryLastView = DateTime.Now;
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			// A tapped notification shows its own filter up to now, as when the screen starts.
			_selectedEventType = intent.GetIntExtra("EventFilter", _selectedEventType);
			ResetNotifications();
			_eventType.Text = Resources.GetStringArray(Resource.Array.history_events_filters)[_selectedEventType];
			// Only the "to" bound moves to now; the "from" date and its bookmark label keep their
			// values.
			_selectToDate.Text = DateTime.Now.ToString();
			_selectToBookmark.Text = WPCStrings.General.NoBookmark;
			_filter.CallOnClick();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					ShowActivity(typeof(FMain));
					break;

				case Resource.Id.Config:
					ShowActivity(typeof(FBookmarks));
					break;
			}
			return true;
		}

		// Events
		private void On_EventType_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resources.GetString(Resource.String.pick_an_event));
			alert.SetItems(Resources.GetStringArray(Resource.Array.history_events_filters), On_ListEventTypes_Click);
			alert.Show();
		}

		private void On_SelectFromDate_Click(object sender, EventArgs e)
		{
			var date = DateTime.Parse(_selectFromDate.Text);
			// Months are zero-based in DatePickerDialog, hence `date.Month - 1`.
			var datePickerDialog = new DatePickerDialog(this, On_FromDate_Set, date.Year, date.Month - 1, date.Day);
			datePickerDialog.Show();
		}

		private void On_FromDate_Set(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			// `e.Date` is taken at midnight of the chosen day, so the time is added onto it later.
			_tempFromDate = e.Date;

			var time = DateTime.Parse(_selectFromDate.Text);
			// The time dialog starts at the previous "from" time, in 24-hour mode.
			var timePickerDialog = new TimePickerDialog(this, On_FromTime_Set, time.Hour, time.Minute, true);
			timePickerDialog.Show();
		}

		private void On_FromTime_Set(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			// Picking 14:30 adds 14 hours and 30 minutes to the chosen day's midnight. A manual
			// pick clears the bookmark label.
			_selectFromDate.Text = _tempFromDate.AddHours(e.HourOfDay).AddMinutes(e.Minute).ToString();
			_selectFromBookmark.Text = WPCStrings.General.NoBookmark;
		}

		private void On_SelectFromBookmark_Click(object sender, EventArgs e)
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resources.GetString(Resource.String.pick_a_bookmark));
			// Dialog rows follow the order of `CurrentUserBookmarks`, so `e.Which` maps back to
			// the bookmark with `ElementAt`.
			alert.SetItems(_vmMain.DatabaseVM.CurrentUserBookmarks.Select(x => x.Description).ToArray(), On_ListFromBookmarks_Click);
			alert.Show();
		}

		private void On_ListEventTypes_Click(object sender, DialogClickEventArgs e)
		{
			// `e.Which` is the row index in `history_events_filters`.
			_selectedEventType = e.Which;
			_eventType.Text = Resources.GetStringArray(Resource.Array.history_events_filters)[_selectedEventType];
		}

		private void On_ListFromBookmarks_Click(object sender, DialogClickEventArgs e)
		{
			var selectedBookmark = _vmMain.DatabaseVM.CurrentUserBookmarks.ElementAt(e.Which);
			// A bookmark sets the bound to its date and shows its description as the label.
			_selectFromDate.Text = selectedBookmark.Date.ToString();
			_selectFromBookmark.Text = selectedBookmark.Description;
		}

		private void On_SelectToDate_Click(object sender, EventArgs e)
		{
			var date = DateTime.Parse(_selectToDate.Text);
			var datePickerDialog = new DatePickerDialog(this, On_ToDate_Set, date.Year, date.Month - 1, date.Day);
			datePickerDialog.Show();
		}

		private void On_ToDate_Set(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			_tempToDate = e.Date;

			var time = DateTime.Parse(_selectToDate.Text);
			var timePickerDialog = new TimePickerDialog(this, On_ToTime_Set, time.Hour, time.Minute, true);
			timePickerDialog.Show();
		}

		private void On_ToTime_Set(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			// Same composition as the "from" bound: the day's midnight plus the picked hour and
			// minute, with the bookmark label cleared.
			_selectToDate.Text = _tempToDate.AddHours(e.HourOfDay).AddMinutes(e.Minute).ToString();
			_selectToBookmark.Text = WPCStrings.General.NoBookmark;
		}

		private void On_SelectToBookmark_Click(object sender, EventArgs e)
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resources.GetString(Resource.String.pick_a_bookmark));
			alert.SetItems(_vmMain.DatabaseVM.CurrentUserBookmarks.Select(x => x.Description).ToArray(), On_ListToBookmarks_Click);
			alert.Show();
		}

		private void On_ListToBookmarks_Click(object sender, DialogClickEventArgs e)
		{
			var selectedBookmark = _vmMain.DatabaseVM.CurrentUserBookmarks.ElementAt(e.Which);
			_selectToDate.Text = selectedBookmark.Date.ToString();
			_selectToBookmark.Text = selectedBookmark.Description;
		}

		private void On_Filter_Click(object sender, EventArgs e)
		{
			// Both bounds are re-read from button text, relying on `ToString` and `Parse` using
			// the same culture.
			_vmMain.PlayVM.Filter((VMRecord.EventFilterType)_selectedEventType, DateTime.Parse(_selectFromDate.Text), DateTime.Parse(_selectToDate.Text));
		}

		private void On_History_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
		}

		// Auxiliar methods
		private void ResetNotifications()
		{
			// Notification id 1 covers card events and id 2 device events; All clears both.
			if (_selectedEventType == (int)VMRecord.EventFilterType.Cards || _selectedEventType == (int)VMRecord.EventFilterType.All)
			{
				_vmMain.ResetUnreadCardEvents();
				((NotificationManager)GetSystemService(NotificationService)).Cancel(1);
			}
			// This relies on enum order: every value at or after `Devices` clears the device
			// counter and notification.
			if (_selectedEventType >= (int)VMRecord.EventFilterType.Devices)
			{
				_vmMain.ResetUnreadDeviceEvents();
				((NotificationManager)GetSystemService(NotificationService)).Cancel(2);
			}
		}
	}
}

/*
 * Shows one user's details and, when opened with "IsEditing" true, lets them be changed and saved.
 * A null `UsersVM.SelectedUser` means a new user, with blank fields and today's date. In view mode
 * the menu offers Edit, Delete and Use, and Edit reopens this screen in edit mode. The date of
 * birth is held as short-date text in a `TextView`, filled from the picker and parsed back when
 * the picker opens and when saving.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace SylaNia.View
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FEditUser : FBase
	{
		private LinearLayout _mainLayout;
		private EditText _name;
		private TextView _dateOfBirth;
		private Button _selectDate;
		private EditText _dsmv;
		private EditText _icd;
		private EditText _icf;
		private Button _save;
		/// <summary>
		/// Decides whether the date and save buttons get handlers and which menu items are visible.
		/// </summary>
		private bool _isEditing;

		public FEditUser()
		{
			_menuId = Resource.Menu.MEditUser;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			// Without the extra the screen opens read-only.
			_isEditing = Intent.GetBooleanExtra("IsEditing", false);
			SetContentView(Resource.Layout.VEditUser);
			Title = WPCStrings.General.TitleConfigure;

			_mainLayout = FindViewById<LinearLayout>(Resource.Id.MainLayout);
			_name = FindViewById<EditText>(Resource.Id.Name);
			_dateOfBirth = FindViewById<TextView>(Resource.Id.DateOfBirth);
			_selectDate = FindViewById<Button>(Resource.Id.SelectDate);
			_dsmv = FindViewById<EditText>(Resource.Id.DSMV);
			_icd = FindViewById<EditText>(Resource.Id.ICD);
			_icf = FindViewById<EditText>(Resource.Id.ICF);
			_save = FindViewById<Button>(Resource.Id.Save);

			// When no user is selected the form starts empty with today's date, and saving creates
			// a new user.
			var user = _vmMain.UsersVM.SelectedUser;
			if (user != null)
			{
				_name.Text = user.Name;
				_dateOfBirth.Text = user.DateOfBirth.ToShortDateString();
				_dsmv.Text = user.DSMV;
				_icd.Text = user.ICD;
				_icf.Text = user.ICF;
			}
			else
			{
				_name.Text = string.Empty;
				_dateOfBirth.Text = DateTime.Now.ToShortDateString();
				_dsmv.Text = string.Empty;
				_icd.Text = string.Empty;
				_icf.Text = string.Empty;
			}

			// The date and save buttons only receive click handlers in edit mode.
			if (_isEditing)
			{
				_selectDate.Click += On_SelectDate_Click;
				_save.Click += On_Save_Click;
			}
			else
			{
				SetReadOnly(_mainLayout, true);
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var result = base.OnCreateOptionsMenu(menu);
			// Edit, Delete and Use appear only in view mode.
			menu.FindItem(Resource.Id.Edit).SetVisible(!_isEditing);
			menu.FindItem(Resource.Id.Delete).SetVisible(!_isEditing);
			menu.FindItem(Resource.Id.Use).SetVisible(!_isEditing);
			return result;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;

				case Resource.Id.Edit:
					// The screen restarts itself in edit mode. `SelectedUser` is unchanged, so the
					// same user is loaded.
					Finish();
					var bundle1 = new Bundle();
					bundle1.PutBoolean("IsEditing", true);
					ShowActivity(typeof(FEditUser), bundle1);
					break;

				case Resource.Id.Delete:
					// When deletion fails, the screen stays open and a toast is shown.
					var deleted = _vmMain.UsersVM.DelSelectedUser();
					if (deleted)
					{
						Finish();
						ShowActivity(typeof(FUsers));
					}
					else
					{
						Toast.MakeText(this, WPCStrings.General.UnableToDelUser, ToastLength.Short).Show();
					}
					break;

				case Resource.Id.Use:
					_vmMain.UsersVM.SetSelectedUserAsCurrent();
					Finish();
					ShowActivity(typeof(FMain));
					break;
			}
			return true;
		}

		// Events
		private void On_SelectDate_Click(object sender, EventArgs e)
		{
			// This parses back the short-date text written earlier, so the round trip depends on
			// both using the same culture. DatePickerDialog months are zero-based, so March (3) is
			// passed as 2.
			var date = DateTime.Parse(_dateOfBirth.Text);
			var datePickerDialog = new DatePickerDialog(this, On_Date_Set, date.Year, date.Month - 1, date.Day);
			datePickerDialog.Show();
		}

		private void On_Date_Set(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			// Only the date part is displayed; the time of day from the picker is dropped.
			_dateOfBirth.Text = e.Date.ToShortDateString();
		}

		private void On_Save_Click(object sender, EventArgs e)
		{
			var user = _vmMain.UsersVM.SelectedUser;
			if (user == null)
			{
				// Create a new user
				user = _vmMain.DatabaseVM.AddUser(_name.Text, DateTime.Parse(_dateOfBirth.Text), _dsmv.Text, _icd.Text, _icf.Text);
				if (user == null)
				{
					Toast.MakeText(this, WPCStrings.General.UnableToSaveUser, ToastLength.Short).Show();
					return;
				}
				// The new user becomes the selected one, so later screens see it.
				_vmMain.UsersVM.SelectedUser = user;
			}
			else
			{
				// Edit the database
				user.Name = _name.Text;
				// An existing user is changed in place through its properties; no separate save
				// call is made here.
				user.DateOfBirth = DateTime.Parse(_dateOfBirth.Text);
				user.DSMV = _dsmv.Text;
				user.ICD = _icd.Text;
				user.ICF = _icf.Text;
			}
			// Reached only after a successful create or update.
			Finish();
		}
	}
}

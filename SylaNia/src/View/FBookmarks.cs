using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Common;
using libWPC.ViewModel;

namespace SylaNia.View
{
	/// <summary>
	/// The current user's bookmarks (reached from FHistory); a row opens FEditBookmark on that
	/// bookmark, the New item opens it on a new one.
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class FBookmarks : FBase
	{
		private ListView _bookmarks;

		public FBookmarks()
		{
			_menuId = Resource.Menu.MEdit;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.VBookmarks);
			Title = WPCStrings.General.TitleConfigure;

			_bookmarks = FindViewById<ListView>(Resource.Id.Bookmarks);

			_bookmarks.ItemClick += On_Bookmarks_ItemClick;
			var adapter = new ClassAdapter<VMBookmark>(this, Resource.Layout.CardListItem);
			adapter.AddBinding("Date", Android.Resource.Id.Text1, "Text");
			adapter.AddBinding("Description", Resource.Id.Message, "Text");
			_bookmarks.Adapter = adapter;

			// Adding or editing a bookmark raises CurrentUserBookmarks, so the list follows.
			_bindings.Add(new AndroidBinding(this, _vmMain.DatabaseVM, "CurrentUserBookmarks", string.Empty, _bookmarks, "Adapter"));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				// Back to FHistory, which is still open below.
				case Android.Resource.Id.Home:
					Finish();
					break;

				case Resource.Id.menu_New:
					ShowEditBookmark(-1);
					break;
			}
			return true;
		}

		// Events
		private void On_Bookmarks_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Position indexes CurrentUserBookmarks, as FEditBookmark reads it.
			ShowEditBookmark(e.Position);
		}

		// Auxiliar methods
		private void ShowEditBookmark(int bookmarkIndex)
		{
			var bundle = new Bundle();
			// -1 means a new bookmark.
			bundle.PutInt("BookmarkIndex", bookmarkIndex);
			ShowActivity(typeof(FEditBookmark), bundle);
		}
	}
}

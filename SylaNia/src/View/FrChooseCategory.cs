/*
 * Shows one selectable category, chosen by the index in the fragment's arguments, as a name and an
 * image. Tapping the image selects that category in the play view model and opens the card
 * chooser, unless the Settings_ChooseCardButton setting is on.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

using libWPC.ViewModel;

using SylaNia.AppLayer;

namespace SylaNia.View
{
	public class FrChooseCategory : FrBase
	{
		private TextView _categoryName;
		private ImageView _categoryImage;
		private int _categoryId;

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Defaults to -1 when the argument is missing; the value is used directly as an index
			// into SelectableCategories.
			_categoryId = Arguments.GetInt("CategoryId", -1);
		}

		public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Android.Views.View view = inflater.Inflate(Resource.Layout.FrChooseCategory, container, false);

			_categoryName = view.FindViewById<TextView>(Resource.Id.FrChooseCategory_CategoryName);
			_categoryImage = view.FindViewById<ImageView>(Resource.Id.FrChooseCategory_CategoryImage);

			_categoryImage.Click += On_CategoryImage_Click;

			// Runs after the views are found, because it writes into both of them.
			DisplayCategory();

			return view;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// Avoiding "Fail reflecting field"
			if (_categoryImage.Drawable != null)
			{
				(_categoryImage.Drawable as Android.Graphics.Drawables.BitmapDrawable).Bitmap.Recycle();
			}
		}

		private void On_CategoryImage_Click(object sender, System.EventArgs e)
		{
			// When the setting is on, a tap on the image does nothing here.
			if (!_vmMain.Settings_ChooseCardButton)
			{
				_vmMain.PlayVM.ChooseCategory(_categoryId);
				((FBase)Activity).ShowActivity(typeof(View.FChooseCard), null);
			}
		}

		private void DisplayCategory()
		{
			VMCategory category = _vmMain.PlayVM.SelectableCategories[_categoryId];
			_categoryName.Text = category.Name;
			((WPCApp)Activity.Application).ShowFileOrResource(_categoryImage, category.Image, Resource.Drawable.NoImageCategory);
		}
	}
}

/*
 * Shows one category either read-only or as an edit form, and creates a new category when no
 * category is selected. The IsEditing and IsUncategorized intent extras choose the mode and the
 * source: the user's Uncategorized entry or the configure view model's selected category, where
 * null means a new category. In edit mode, _associations holds a checked flag per own card; the
 * multi-choice dialog changes it and saving applies only the differences to the database. An image
 * picked through the system picker (request code 0) is written to disk as a JPEG only when Save is
 * pressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using libWPC.ViewModel;

using SylaNia.AppLayer;

namespace SylaNia.View
{
	[Activity]
	public class FEditCategory : FBase
	{
		private VMCategory _editingCategory;
		/// <summary>
		/// One entry per own card, added in OwnCards order; the dialog and its click handler rely
		/// on that order to match rows to cards. It stays empty when an existing category is opened
		/// read-only.
		/// </summary>
		private Dictionary<VMCard, bool> _associations = new Dictionary<VMCard, bool>();

		private LinearLayout _layoutMain;
		private EditText _name;
		private TextView _associatedCards;
		private Button _associateCards;
		private ImageButton _selectImage;
		private string _imagePath = string.Empty;
		private Button _save;

		private bool _isUncategorized;
		private bool _isEditing;
		/// <summary>
		/// True for a new category, for Uncategorized, or when the category itself is editable;
		/// only the menu uses it.
		/// </summary>
		private bool _isEditable;
		/// <summary>
		/// Set only when the picker returns a decodable bitmap, so Save writes an image file only
		/// after a real change.
		/// </summary>
		private bool _imageChanged;

		public FEditCategory()
		{
			_menuId = Resource.Menu._FEditCategory;
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// Both extras default to false; a plain tap in the categories list passes no extras,
			// so that path opens the category read-only.
			_isUncategorized = Intent.GetBooleanExtra("IsUncategorized", false);
			_isEditing = Intent.GetBooleanExtra("IsEditing", false);
			_editingCategory = _isUncategorized ? _vmMain.DatabaseVM.CurrentUser.Uncategorized : _vmMain.CollectionsVM.SelectedCollection.ConfigureVM.SelectedCategory;
			// A null category counts as editable, because it is a new one.
			_isEditable = _editingCategory == null || _isUncategorized || _editingCategory.IsEditable;

			SetContentView(Resource.Layout.FEditCategory);

			Title = _editingCategory == null ? WPCStrings.General.NewCategory : string.Format(WPCStrings.General.TitleEditCategory, _editingCategory.Name);
			_layoutMain = FindViewById<LinearLayout>(Resource.Id.FEditCategory_LayoutMain);
			_name = FindViewById<EditText>(Resource.Id.FEditCategory_Name);
			_associatedCards = FindViewById<TextView>(Resource.Id.FEditCategory_AssociatedCards);
			_associateCards = FindViewById<Button>(Resource.Id.FEditCategory_AssociateCards);
			_selectImage = FindViewById<ImageButton>(Resource.Id.FEditCategory_SelectImage);
			_save = FindViewById<Button>(Resource.Id.FEditCategory_Save);

			if (_editingCategory != null)
			{
				_name.Text = _editingCategory.Name;
				if (_isEditing)
				{
					// Seeds each card's checked state from the database, so the dialog opens with
					// the current links ticked.
					foreach (var card in _vmMain.DatabaseVM.OwnCards)
					{
						_associations.Add(card, _vmMain.DatabaseVM.IsCategoryAssociatedWithCard(_editingCategory, card));
					}
					UpdateAssociatedCards();
				}
				else
				{
					// The read-only list ends with a trailing separator, e.g. cards A and B give
					// "A, B, ".
					string associatedCardsStr = string.Empty;
					foreach (var card in _editingCategory.AssociatedCards)
					{
						associatedCardsStr += card.Name + ", ";
					}
					_associatedCards.Text = associatedCardsStr;
				}
				_imagePath = _editingCategory.Image;
			}
			else
			{
				// New category: every card starts unchecked, so Save links only the cards the user
				// ticks.
				_name.Text = string.Empty;
				foreach (var card in _vmMain.DatabaseVM.OwnCards)
				{
					_associations.Add(card, false);
				}
				_associatedCards.Text = string.Empty;
				_imagePath = string.Empty;
			}

			((WPCApp)Application).ShowFileOrResource(_selectImage, _imagePath, Resource.Drawable.NoImageItem);

			// Handlers are attached only in edit mode; otherwise the whole layout is made
			// read-only. Associating cards is disabled for Uncategorized.
			if (_isEditing)
			{
				_associateCards.Click += On_AssociateCards_Click;
				_associateCards.Enabled = !_isUncategorized;
				_selectImage.Click += On_SelectImage_Click;
				_save.Click += On_Save_Click;
			}
			else
			{
				SetReadOnly(_layoutMain, true);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Avoiding "Fail reflecting field"
			if (_selectImage.Drawable != null)
			{
				(_selectImage.Drawable as BitmapDrawable).Bitmap.Recycle();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			bool result = base.OnCreateOptionsMenu(menu);
			// Modify and Delete show only while viewing an editable category; Copy shows whenever
			// viewing.
			menu.FindItem(Resource.Id.EditCategoryMenu_Modify).SetVisible(!_isEditing && _isEditable);
			menu.FindItem(Resource.Id.EditCategoryMenu_Delete).SetVisible(!_isEditing && _isEditable);
			menu.FindItem(Resource.Id.EditCategoryMenu_Copy).SetVisible(!_isEditing);
			return result;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Every action except Up first needs CheckPremium; returning false leaves the item
			// unhandled.
			if (item.ItemId != Android.Resource.Id.Home && !((WPCApp)Application).CheckPremium())
			{
				return false;
			}
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;
				case Resource.Id.EditCategoryMenu_Modify:
					// Reopens this same activity in edit mode and carries IsUncategorized, so the
					// same category is loaded again.
					Finish();
					Bundle modifyArgs = new Bundle();
					modifyArgs.PutBoolean("IsEditing", true);
					modifyArgs.PutBoolean("IsUncategorized", _isUncategorized);
					ShowActivity(typeof(FEditCategory), modifyArgs);
					break;
				case Resource.Id.EditCategoryMenu_Delete:
					_vmMain.DatabaseVM.DelCategory(_editingCategory);
					Finish();
					ShowActivity(typeof(FConfigure), null);
					break;
				case Resource.Id.EditCategoryMenu_Copy:
					((WPCApp)Application).CopyCategory(_editingCategory);
					break;
			}
			return true;
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			// Request code 0 matches the picker started in On_SelectImage_Click; a cancelled pick
			// or a null bitmap leaves the image and the flag unchanged.
			if (requestCode == 0 && resultCode == Result.Ok)
			{
				Bitmap bitmap = ((WPCApp)Application).LoadBitmap(data.Data);
				if (bitmap != null)
				{
					_selectImage.SetImageBitmap(bitmap);
					_imageChanged = true;
				}
			}
		}

		private void On_AssociateCards_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder dialog = new AlertDialog.Builder(this);
			dialog.SetTitle(WPCStrings.General.AssociateCards);
			// Row i pairs the i-th own card's name with the i-th stored flag, because both
			// sequences come from OwnCards order.
			dialog.SetMultiChoiceItems(_vmMain.DatabaseVM.OwnCards.Select(x => x.Name).ToArray(), _associations.Values.ToArray(), On_ListAssociatedCards_Click);
			RunOnUiThread(() =>
			{
				dialog.Show();
			});
		}

		private void On_ListAssociatedCards_Click(object sender, DialogMultiChoiceClickEventArgs e)
		{
			// e.Which is the row index, mapped back to a card by its position in OwnCards; the
			// label refreshes on each tick.
			_associations[_vmMain.DatabaseVM.OwnCards.ElementAt(e.Which)] = e.IsChecked;
			UpdateAssociatedCards();
		}

		private void On_SelectImage_Click(object sender, EventArgs e)
		{
			// Asks for any openable image; the result arrives in OnActivityResult with request
			// code 0.
			Intent intent = new Intent(Intent.ActionGetContent);
			intent.SetType("image/*");
			intent.AddCategory(Intent.CategoryOpenable);
			StartActivityForResult(intent, 0);
		}

		private void On_Save_Click(object sender, EventArgs e)
		{
			if (_imageChanged)
			{
				// A timestamp in the file name keeps each save unique, e.g.
				// "Category_Toys_20240101120000.jpg" for name "Toys"; each character a file name
				// cannot hold (a path separator) becomes "_", so the file stays in the collection folder.
				string dstFile = System.IO.Path.Combine(WPCApp.MyCollectionDirPath, "Category_" + string.Join("_", _name.Text.Split(System.IO.Path.GetInvalidFileNameChars())) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
				Stream stream = new FileStream(dstFile, FileMode.Create);
				(_selectImage.Drawable as BitmapDrawable).Bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
				stream.Close();
				_imagePath = "file://" + dstFile;
			}

			if (_editingCategory == null)
			{
				// A null result means the add failed: a toast is shown and the activity stays
				// open, so the user can retry.
				var newCategory = _vmMain.DatabaseVM.AddCategory(_name.Text, _imagePath, false);
				if (newCategory == null)
				{
					Toast.MakeText(this, WPCStrings.General.UnableToSaveCategory, ToastLength.Short).Show();
					return;
				}
				// Only checked cards are linked, because a new category has no existing links to
				// remove.
				foreach (VMCard card in _vmMain.DatabaseVM.OwnCards)
				{
					if (_associations[card])
					{
						_vmMain.DatabaseVM.AssociateCategoryWithCard(newCategory, card);
					}
				}
			}
			else
			{
				_editingCategory.Name = _name.Text;
				foreach (VMCard card in _vmMain.DatabaseVM.OwnCards)
				{
					// Only changes are written: a card is linked when checked but not yet linked,
					// and unlinked when unchecked but linked; unchanged cards are not touched.
					if (_associations[card] && !_vmMain.DatabaseVM.IsCategoryAssociatedWithCard(_editingCategory, card))
					{
						_vmMain.DatabaseVM.AssociateCategoryWithCard(_editingCategory, card);
					}
					if (!_associations[card] && _vmMain.DatabaseVM.IsCategoryAssociatedWithCard(_editingCategory, card))
					{
						_vmMain.DatabaseVM.DissociateCategoryFromCard(_editingCategory, card);
					}
				}
				// Written even without a new image, in which case the loaded path is stored back
				// unchanged.
				_editingCategory.Image = _imagePath;
			}
			// Reached only after a successful save; the early return above keeps the form open.
			Finish();
		}

		private void UpdateAssociatedCards()
		{
			// Rebuilds the label from the checked flags in OwnCards order, with the same trailing
			// separator as the read-only view.
			string associatedCardsStr = string.Empty;
			foreach (var card in _vmMain.DatabaseVM.OwnCards)
			{
				if (_associations[card])
				{
					associatedCardsStr += card.Name + ", ";
				}
			}
			_associatedCards.Text = associatedCardsStr;
		}
	}
}

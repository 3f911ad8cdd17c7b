/*
 * Tracks which of the current user's collections is selected, by index; -1 means none is selected.
 */
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMCollections : Common.VMBase
	{
		private int _selectedCollectionIndex = -1;
		
		public int SelectedCollectionIndex
		{
			get { return _selectedCollectionIndex; }
			set { _selectedCollectionIndex = value; RaisePropertyChanged(nameof(SelectedCollectionIndex)); RaisePropertyChanged(nameof(SelectedCollection)); }
		}
		
		public VMCollection SelectedCollection
		{
			// ElementAt enumerates the collection list again on each read. The setter turns a
			// collection that is not in the list into -1 through IndexOf, which clears the
			// selection.
			get { return _selectedCollectionIndex >= 0 ? VMMain.Instance.DatabaseVM.CurrentUserCollections.ElementAt(_selectedCollectionIndex) : null; }
			set { SelectedCollectionIndex = VMMain.Instance.DatabaseVM.CurrentUserCollections.ToList().IndexOf(value); }
		}
		
		public VMCollections()
		{ }
	}
}

/*
 * Wraps a category data record. Setters write through to the record and notify bindings, and the
 * owning collection and the linked cards are resolved from the database view model whenever they
 * are read.
 */
using System.Collections.Generic;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMCategory : Common.VMBase
	{
		private readonly Data.DbCategory _category;
		
		public string Name
		{
			get { return _category.Name; }
			set { _category.Name = value; RaisePropertyChanged(nameof(Name)); }
		}
		
		public VMCollection Collection
		{
			get { return VMMain.Instance.DatabaseVM.Collections.FirstOrDefault(x => x.Data.Equals(_category.Collection)); }
			set { _category.Collection = value.Data; RaisePropertyChanged(nameof(Collection)); }
		}
		
		public IEnumerable<VMCard> AssociatedCards
		{ get { return VMMain.Instance.DatabaseVM.Cards.Where(x => VMMain.Instance.DatabaseVM.IsCategoryAssociatedWithCard(this, x)); } }
		
		public string Image
		{
			get { return _category.Image; }
			set { _category.Image = value; RaisePropertyChanged(nameof(Image)); }
		}
		
		public bool IsBasic
		{
			get { return _category.IsBasic; }
			set { _category.IsBasic = value; RaisePropertyChanged(nameof(IsBasic)); }
		}
		
		/// <summary>
		/// A category is editable only when its collection's Owner is empty and the category is not
		/// basic.
		/// </summary>
		public bool IsEditable
		{ get { return Collection.IsEditable && !IsBasic; } }
		
		public Data.DbCategory Data
		{ get { return _category; } }
		
		public VMCategory(Data.DbCategory category)
		{ _category = category; }
		
		public override int GetHashCode()
		{ return _category.GetHashCode(); }
		
		public override bool Equals(object other)
		{ return (other is VMCategory) && _category.Equals((other as VMCategory)._category); }
		
		public void RefreshAssociatedCards()
		{ RaisePropertyChanged(nameof(AssociatedCards)); }
	}
}

/*
 * Wraps a card data record so the UI can bind to it. Most setters write straight into the record
 * and raise a change notification. The collection and the associated categories are looked up
 * again in the database view model on every read. TimesUsed is the only value held in this wrapper
 * rather than in the record.
 */
using System.Collections.Generic;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMCard : Common.VMBase
	{
		private readonly Data.DbCard _card;
		private int _timesUsed;
		
		public string Name
		{
			get { return _card.Name; }
			set { _card.Name = value; RaisePropertyChanged(nameof(Name)); }
		}
		
		public VMCollection Collection
		{
			// Matching is done on the data records, so the result is null if the card's collection
			// is not among the loaded collections; the setter stores only the wrapped record.
			get { return VMMain.Instance.DatabaseVM.Collections.FirstOrDefault(x => x.Data.Equals(_card.Collection)); }
			set { _card.Collection = value.Data; RaisePropertyChanged(nameof(Collection)); }
		}
		
		public IEnumerable<VMCategory> AssociatedCategories
		{ get { return VMMain.Instance.DatabaseVM.Categories.Where(x => VMMain.Instance.DatabaseVM.IsCategoryAssociatedWithCard(x, this)); } }
		
		public string Message
		{
			get { return _card.Message; }
			set { _card.Message = value; RaisePropertyChanged(nameof(Message)); }
		}
		
		public string Image
		{
			get { return _card.Image; }
			set { _card.Image = value; RaisePropertyChanged(nameof(Image)); }
		}
		
		public string Media
		{
			get { return _card.Media; }
			set { _card.Media = value; RaisePropertyChanged(nameof(Media)); }
		}
		
		public int MediaRate
		{
			get { return _card.MediaRate; }
			set { _card.MediaRate = value; RaisePropertyChanged(nameof(MediaRate)); }
		}
		
		public int MediaFrom
		{
			get { return _card.MediaFrom; }
			set { _card.MediaFrom = value; RaisePropertyChanged(nameof(MediaFrom)); }
		}
		
		public int MediaTo
		{
			get { return _card.MediaTo; }
			set { _card.MediaTo = value; RaisePropertyChanged(nameof(MediaTo)); }
		}
		
		public int Repetition
		{
			get { return _card.Repetition; }
			set { _card.Repetition = value; RaisePropertyChanged(nameof(Repetition)); }
		}
		
		public bool IsBasic
		{
			get { return _card.IsBasic; }
			set { _card.IsBasic = value; RaisePropertyChanged(nameof(IsBasic)); }
		}
		
		public bool IsEditable
		{ get { return Collection.IsEditable && !IsBasic; } }
		
		public int TimesUsed
		{
			get { return _timesUsed; }
			set { _timesUsed = value; RaisePropertyChanged(nameof(TimesUsed)); }
		}
		
		public Data.DbCard Data
		{ get { return _card; } }
		
		public VMCard(Data.DbCard card)
		{ _card = card; }
		
		public override int GetHashCode()
		{ return _card.GetHashCode(); }
		
		public override bool Equals(object other)
		{ return (other is VMCard) && _card.Equals((other as VMCard)._card); }
		
		/// <summary>
		/// Example: MediaRate 3, MediaFrom 2, MediaTo -1 gives true at Repetition 6, since 6 % 3 is
		/// 0, 6 &gt;= 2 and a negative MediaTo sets no upper limit. It gives false at Repetition 7.
		/// </summary>
		public bool HasMediaToBePlayed()
		{ return Media != string.Empty && Repetition % MediaRate == 0 && Repetition >= MediaFrom && (Repetition <= MediaTo || MediaTo < 0); }
		
		public void RefreshAssociatedCategories()
		{ RaisePropertyChanged(nameof(AssociatedCategories)); }
	}
}

/*
 * Wraps a collection record and finds its categories, cards and tags by filtering the database
 * view model's lists for items whose collection equals this one. That filtering relies on the
 * Equals override, which compares the wrapped records. It also holds an optional configuration
 * view model: StartConfiguring creates it, StopConfiguring drops it, and IsConfiguring reports
 * whether it exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMCollection : Common.VMBase
	{
		private readonly Data.DbCollection _collection;
		private VMConfigure _vmConfigure;
		
		public VMUser User
		{ get { return VMMain.Instance.DatabaseVM.Users.FirstOrDefault(x => x.Data.Equals(_collection.User)); } }
		
		public string Owner
		{ get { return _collection.Owner; } }
		
		public string Name
		{ get { return Owner.Equals(string.Empty) ? User.Name : Owner; } }
		
		public IEnumerable<VMCategory> Categories
		{ get { return VMMain.Instance.DatabaseVM.Categories.Where(x => x.Collection != null && x.Collection.Equals(this)); } }
		
		public IEnumerable<VMCategory> CategoriesExceptBasic
		{ get { return Categories.Where(x => !x.IsBasic); } }
		
		public IEnumerable<VMCard> Cards
		{ get { return VMMain.Instance.DatabaseVM.Cards.Where(x => x.Collection != null && x.Collection.Equals(this)); } }
		
		public IEnumerable<VMCard> CardsExceptBasic
		{ get { return Cards.Where(x => !x.IsBasic); } }
		
		public IEnumerable<VMTag> Tags
		{ get { return VMMain.Instance.DatabaseVM.Tags.Where(x => x.Collection != null && x.Collection.Equals(this)); } }
		
		public Data.DbCollection Data
		{ get { return _collection; } }
		
		public VMConfigure ConfigureVM
		{ get { return _vmConfigure; } }
		
		public bool IsConfiguring
		{ get { return _vmConfigure != null; } }
		
		public bool IsEditable
		{ get { return Owner.Equals(string.Empty); } }
		
		public VMCollection(Data.DbCollection collection)
		{ _collection = collection; }
		
		public override int GetHashCode()
		{ return _collection.GetHashCode(); }
		
		public override bool Equals(object other)
		{ return (other is VMCollection) && _collection.Equals((other as VMCollection)._collection); }
		
		public List<string> GetUsedFiles()
		{
			List<string> usedFiles = new List<string>();
			
			// Get all categories image
			foreach(VMCategory category in CategoriesExceptBasic)
			{ if(category.Image != string.Empty) usedFiles.Add(category.Image); }
			
			// Get all cards image and media
			foreach(VMCard card in CardsExceptBasic)
			{
				if(card.Image != string.Empty) usedFiles.Add(card.Image);
				if(card.Media != string.Empty) usedFiles.Add(card.Media);
			}
			
			return usedFiles;
		}
		
		public void StartConfiguring()
		{ _vmConfigure = new VMConfigure(this); }
		
		public void StopConfiguring()
		{ _vmConfigure = null; }
	}
}

/*
 * Wraps a bookmark data record for binding. The date and description setters write through to the
 * record and raise change notifications, while the user is looked up again on every read.
 */
using System;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMBookmark : Common.VMBase
	{
		private readonly Data.DbBookmark _bookmark;
		
		public DateTime Date
		{
			get { return _bookmark.Date; }
			set { _bookmark.Date = value; RaisePropertyChanged(nameof(Date)); }
		}
		
		public string Description
		{
			get { return _bookmark.Description; }
			set { _bookmark.Description = value; RaisePropertyChanged(nameof(Description)); }
		}
		
		public VMUser User
		{
			// Matches users by their data record, so this is null when the bookmark's user is not
			// among the loaded users.
			get { return VMMain.Instance.DatabaseVM.Users.FirstOrDefault(x => x.Data.Equals(_bookmark.User)); }
		}
		
		public Data.DbBookmark Data
		{ get { return _bookmark; } }
		
		public VMBookmark(Data.DbBookmark bookmark)
		{ _bookmark = bookmark; }
		
		public override int GetHashCode()
		{ return _bookmark.GetHashCode(); }
		
		public override bool Equals(object other)
		{ return (other is VMBookmark) && _bookmark.Equals((other as VMBookmark)._bookmark); }
	}
}

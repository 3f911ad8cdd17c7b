using Common;
using libWPC.Data;
using System;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMUsers : VMBase
	{
		private int _selectedUserIndex = -1;
		public int SelectedUserIndex
		{
			get => _selectedUserIndex;
			set
			{
				_selectedUserIndex = value;
				RaisePropertyChanged(nameof(SelectedUserIndex));
				RaisePropertyChanged(nameof(SelectedUser));
			}
		}
		public VMUser SelectedUser
		{
			get
			{
				if (_selectedUserIndex >= 0)
				{
					// The index refers to the order of DatabaseVM.Users, so it becomes stale when
					// users are added or removed.
					return VMMain.Instance.DatabaseVM.Users.ElementAt(_selectedUserIndex);
				}
				else
				{
					return null;
				}
			}
			set => SelectedUserIndex = VMMain.Instance.DatabaseVM.Users.ToList().IndexOf(value);
		}


		public VMUsers() : base()
		{
		}

		public void SetSelectedUserAsCurrent()
		{
			VMMain.Instance.DatabaseVM.CurrentUser = SelectedUser;
		}
		
		/// <summary>
		/// Selection moves to another user, chosen before the deletion and selected again after it
		/// so that it never points at the deleted one. This assumes a user is selected.
		/// </summary>
		public bool DelSelectedUser()
		{
			// Cannot delete last user.
			if (VMMain.Instance.DatabaseVM.Users.Count() <= 1)
				return false;

			VMUser user = SelectedUser;
			VMUser next;
			if (user.Equals(VMMain.Instance.DatabaseVM.Users.First()))
			{
				next = VMMain.Instance.DatabaseVM.Users.ElementAt(1);
			}
			else
			{
				next = VMMain.Instance.DatabaseVM.Users.First();
			}
			bool deleted = VMMain.Instance.DatabaseVM.DelUser(user);
			SelectedUser = next;
			return deleted;
		}
	}
}

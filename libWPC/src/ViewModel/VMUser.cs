/*
 * Wraps a DbUser for editing: setters change the entity and raise a notification without saving
 * it. Uncategorized and UnknownCard are found on each read by matching the user's entities against
 * the categories and cards in DatabaseVM. Equality and hashing follow the wrapped entity.
 */
using Common;
using libWPC.Data;
using System;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMUser : VMBase
	{
		private readonly DbUser _user;

		public string Name
		{
            get => _user.Name;
			set
			{
				_user.Name = value;
                RaisePropertyChanged(nameof(Name));
			}
		}
		public DateTime DateOfBirth
		{
			get => _user.DateOfBirth;
			set
			{
				_user.DateOfBirth = value;
				RaisePropertyChanged(nameof(DateOfBirth));
			}
		}
		public string DSMV
		{
			get => _user.DSMV;
			set
			{
				_user.DSMV = value;
                RaisePropertyChanged(nameof(DSMV));
			}
		}
		public string ICD
		{
			get => _user.ICD;
			set
			{
				_user.ICD = value;
                RaisePropertyChanged(nameof(ICD));
			}
		}
		public string ICF
		{
			get => _user.ICF;
			set
			{
				_user.ICF = value;
                RaisePropertyChanged(nameof(ICF));
			}
		}
		/// <summary>
		/// Null when DatabaseVM holds no view model for that entity, and the same holds for
		/// UnknownCard.
		/// </summary>
		public VMCategory Uncategorized => VMMain.Instance.DatabaseVM.Categories.FirstOrDefault(x => x.Data.Equals(_user.Uncategorized));
		public VMCard UnknownCard => VMMain.Instance.DatabaseVM.Cards.FirstOrDefault(x => x.Data.Equals(_user.UnknownCard));
		public DbUser Data => _user;

		public VMUser(DbUser user) : base()
		{
			_user = user;
		}

		public override int GetHashCode()
		{
			return _user.GetHashCode();
		}
		public override bool Equals(object other)
		{
			// Two wrappers of the same entity are equal, which lets lookups such as IndexOf in
			// VMUsers find a user through any wrapper.
			return other is VMUser && _user.Equals((other as VMUser)._user);
		}
	}
}

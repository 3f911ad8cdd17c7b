/*
 * Wraps a DbTag for editing. Setters write straight to the entity and notify without saving.
 * Collection and Card are stored as entities and read back by searching the matching view model
 * lists in DatabaseVM.
 */
using Common;
using libWPC.Data;
using libWPC.Model;
using libWPCStrings;
using System.Linq;

using WPCEnv = libWPC.Model.WPCEnv;

namespace libWPC.ViewModel
{
	public class VMTag : VMBase
	{
		/// <summary>
		/// Indexed by the numeric value of Source, so the entry order has to follow
		/// DbTag.SourceType.
		/// </summary>
		public static readonly string[] SourceTypeString = new string[]
		{
			General.TagSourceTypeAll,
			General.TagSourceTypeInternal,
			General.TagSourceTypeExternal
		};

		private readonly DbTag _tag;
		public string Code
		{
			get => _tag.Code;
			set
			{
				_tag.Code = value;
				RaisePropertyChanged(nameof(Code));
			}
		}
		public VMCollection Collection
		{
			// Each read searches DatabaseVM.Collections and returns null when the tag's collection
			// has no view model.
			get => VMMain.Instance.DatabaseVM.Collections.FirstOrDefault(x => x.Data.Equals(_tag.Collection));
			set
			{
				_tag.Collection = value.Data;
				RaisePropertyChanged(nameof(Collection));
			}
		}
		public DbTag.SourceType Source
		{
			get => _tag.Source;
			set
			{
				_tag.Source = value;
				RaisePropertyChanged(nameof(Source));
			}
		}
		public string SourceString => SourceTypeString[(int)Source];
		public VMCard Card
		{
			get => VMMain.Instance.DatabaseVM.Cards.FirstOrDefault(x => x.Data.Equals(_tag.Card));
			set
			{
				_tag.Card = value.Data;
				RaisePropertyChanged(nameof(Card));
			}
		}
		public DbTag Data => _tag;

		public VMTag(DbTag tag) : base()
		{
			_tag = tag;
		}

		public override int GetHashCode()
		{
			return _tag.GetHashCode();
		}
		public override bool Equals(object other)
		{
			return other is VMTag && _tag.Equals((other as VMTag)._tag);
		}
		
		public void Refresh()
		{
			// An empty property name, under the INotifyPropertyChanged convention, tells listeners
			// to read every property again.
			RaisePropertyChanged(string.Empty);
		}
	}
}

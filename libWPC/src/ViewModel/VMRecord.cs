/*
 * Wraps a history DbRecord for display. Device, card and user are looked up on each read in the
 * view model collections held by VMMain by comparing the underlying entities, so each is null when
 * no match exists. Equality and hashing follow the wrapped record, and IsEventFiltered backs
 * VMPlay.Filter.
 */
using Common;
using libInterfaces.ViewModel;
using libWPC.Data;
using libWPC.Model;
using libWPCStrings;
using System;
using System.Linq;

namespace libWPC.ViewModel
{
	public class VMRecord : VMBase
	{
		private readonly DbRecord _record;

		public DateTime Date => _record.Date;
		public DbRecord.EventType Event => _record.Event;

		/// <summary>
		/// EventString indexes this array with the numeric value of Event, so the entry order has
		/// to follow the values of DbRecord.EventType.
		/// </summary>
		private static string[] _eventTypeString = new string[]
		{
			General.EventGetCard,
			General.EventFoundDevice,
			General.EventLostDevice
		};
		public string EventString => _eventTypeString[(int)Event];
	
		public VMDevice Device => VMMain.Instance.DevicesVM.AllDevices.FirstOrDefault(x => x.Model.Equals(_record.Device));
		public VMCard Card => VMMain.Instance.DatabaseVM.Cards.FirstOrDefault(x => x.Data.Equals(_record.Card));
		/// <summary>
		/// Card records show the card's name, and other records fall back to the event text.
		/// </summary>
		public string Title => (Card != null) ? Card.Name : EventString;
		public VMUser User => VMMain.Instance.DatabaseVM.Users.FirstOrDefault(x => x.Data.Equals(_record.User));
		/// <summary>
		/// Compared with VMMain.HistoryLastView, so a record turns old when that time moves past
		/// it, though this property raises no notification itself.
		/// </summary>
		public string NewString => (Date > VMMain.Instance.HistoryLastView) ? General.New : string.Empty;

		public VMRecord(DbRecord record) : base()
		{
			_record = record;
		}

		public override int GetHashCode()
		{
			return _record.GetHashCode();
		}
		public override bool Equals(object other)
		{
			return other is VMRecord && _record.Equals((other as VMRecord)._record);
		}

		// Filters.
		public enum EventFilterType
		{
			Cards,
			Devices,
			All
		}
		public bool IsEventFiltered(EventFilterType filterType)
		{
			// Cards keeps only GetCard, Devices keeps found and lost, All keeps everything, and
			// values outside the enum keep nothing.
			switch (filterType)
			{
				default:
					return false;
				case EventFilterType.All:
					return true;
				case EventFilterType.Cards:
					return _record.Event == DbRecord.EventType.GetCard;
				case EventFilterType.Devices:
					return _record.Event == DbRecord.EventType.LostDevice || _record.Event == DbRecord.EventType.FoundDevice;
			}
		}
	}
}

/*
 * Maps a History row that logs one event at a date for a device and a user, optionally naming the
 * card involved; equality compares ids only.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using libInterfaces.Data;

namespace libWPC.Data
{
	[Table("History")]
	public class DbRecord
	{
		/// <summary>
		/// The values are pinned explicitly because enums are stored as integers, and renumbering
		/// them would change the meaning of rows already saved.
		/// </summary>
		public enum EventType
		{
			GetCard      = 0,
			FoundDevice  = 1,
			LostDevice   = 2
		}

		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		public DateTime Date { get; set; }
		public EventType Event { get; set; }

		[ForeignKey("Device_id")]
		public DbDevice Device { get; set; }
		private long Device_id { get; set; }

		[ForeignKey("Card_id")]
		public DbCard Card { get; set; }
		/// <summary>
		/// Unlike Device_id and User_id, this key is nullable, so a record can be saved with Card
		/// left null.
		/// </summary>
		private long? Card_id { get; set; }

		[ForeignKey("User_id")]
		public DbUser User { get; set; }
		private long User_id { get; set; }

		public DbRecord() {}
		public DbRecord(DateTime date, EventType evento, DbDevice device, DbCard card, DbUser user)
		{
			this.Date = date;
			this.Event = evento;
			this.Device = device;
			this.Card = card;
			this.User = user;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbRecord && id == (other as DbRecord).id; }
	}
}

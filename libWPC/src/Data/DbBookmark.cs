/*
 * Maps a dated, described bookmark row in the Bookmarks table to the user it belongs to; its
 * identity is the database-generated id alone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Bookmarks")]
	public class DbBookmark
	{
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		public DateTime Date { get; set; }

		public string Description { get; set; }

		[ForeignKey("User_id")]
		public DbUser User { get; set; }
		private long User_id { get; set; }

		public DbBookmark() {}
		public DbBookmark(DateTime date, string description, DbUser user)
		{
			this.Description = description;
			this.Date = date;
			this.User = user;
		}

		/// <summary>
		/// Equality and hash use only id, so two bookmarks that are not yet saved both have id 0
		/// and compare equal.
		/// </summary>
		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbBookmark && id == (other as DbBookmark).id; }
	}
}

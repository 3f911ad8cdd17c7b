/*
 * Maps a Tags row that binds a Code string within a collection to one card and marks it with a
 * SourceType; tags compare by id only.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Tags")]
	public class DbTag
	{
		/// <summary>
		/// Because All is 0, a DbTag built with the parameterless constructor starts with Source
		/// set to All.
		/// </summary>
		public enum SourceType
		{
			All         = 0,
			Internal    = 1,
			External    = 2
		}

		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		public string Code { get; set; }

		[ForeignKey("Collection_id")]
		public DbCollection Collection { get; set; }
		private long Collection_id { get; set; }

		public SourceType Source { get; set; }

		[ForeignKey("Card_id")]
		public DbCard Card { get; set; }
		private long Card_id { get; set; }

		public DbTag() {}
		public DbTag(string code, DbCollection collection, SourceType source, DbCard card)
		{
			this.Code = code;
			this.Collection = collection;
			this.Source = source;
			this.Card = card;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbTag && id == (other as DbTag).id; }
	}
}

/*
 * Maps a card row in the Cards table: a named entry of one collection that carries message, image
 * and media fields plus a repetition counter, and is compared by its generated id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Cards")]
	public class DbCard
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// The attribute names Collection_id as the foreign key behind Collection; that property is
		/// private, so outside code can only link a collection through the Collection navigation.
		/// </summary>
		[ForeignKey("Collection_id")]
		public DbCollection Collection { get; set; }
		private long Collection_id { get; set; }

		public string Message { get; set; }
		public string Image   { get; set; }
		public string Media   { get; set; }
		public int MediaRate  { get; set; }
		public int MediaFrom  { get; set; }
		public int MediaTo    { get; set; }

		public int Repetition { get; set; }
		public bool IsBasic   { get; set; }

		public DbCard() {}
		public DbCard(string name, DbCollection collection, string message,
				string image, string media, int mediaRate,
				int mediaFrom, int mediaTo, bool isBasic)
		{
			this.Name       = name;
			this.Collection = collection;
			this.Message    = message;
			this.Image      = image;
			this.Media      = media;
			this.MediaRate  = mediaRate;
			this.MediaFrom  = mediaFrom;
			this.MediaTo    = mediaTo;
			// New cards start with Repetition at 0, and the parameterless constructor leaves it at
			// the int default, also 0.
			this.Repetition = 0;
			this.IsBasic    = isBasic;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbCard && id == (other as DbCard).id; }
	}
}

/*
 * Maps a category row in the Categories table that belongs to one collection and holds a name, an
 * image and an IsBasic flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Categories")]
	public class DbCategory
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }
		public string Name { get; set; }

		[ForeignKey("Collection_id")]
		public DbCollection Collection { get; set; }
		private long Collection_id { get; set; }

		public string Image { get; set; }
		public bool IsBasic { get; set; }

		public DbCategory() {}
		public DbCategory(string name, DbCollection collection, string image, bool isBasic)
		{
			this.Name = name;
			this.Collection = collection;
			this.Image = image;
			this.IsBasic = isBasic;
		}

		/// <summary>
		/// Equality rests on id alone: Equals with null or a non-category argument gives false, and
		/// unsaved categories, whose id is 0, equal each other.
		/// </summary>
		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbCategory && id == (other as DbCategory).id; }
	}
}

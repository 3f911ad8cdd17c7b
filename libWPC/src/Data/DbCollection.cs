/*
 * Maps a collection row in Collections, tied to one DbUser through the User_id foreign key and
 * carrying a free-text Owner string; cards, categories and tags point back to it through their
 * Collection references.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Collections")]
	public class DbCollection
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		[ForeignKey("User_id")]
		public DbUser User { get; set; }
		private long User_id { get; set; }

		public string Owner { get; set; }

		public DbCollection() {}
		public DbCollection(DbUser user, string owner)
		{
			this.User = user;
			this.Owner = owner;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbCollection && id == (other as DbCollection).id; }
	}
}

/*
 * Joins categories to cards: each CategoriesCards row pairs one DbCategory with one DbCard, so a
 * card can sit in several categories and a category can hold several cards.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("CategoriesCards")]
	public class DbCategoryCard
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		[ForeignKey("Category_id")]
		public DbCategory Category { get; set; }
		private long Category_id { get; set; }

		[ForeignKey("Card_id")]
		public DbCard Card { get; set; }
		private long Card_id { get; set; }

		public DbCategoryCard() {}
		/// <summary>
		/// Only the navigations are set here, because the private Category_id and Card_id keys
		/// cannot be assigned from outside.
		/// </summary>
		public DbCategoryCard(DbCategory category, DbCard card)
		{
			this.Category = category;
			this.Card = card;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbCategoryCard && id == (other as DbCategoryCard).id; }
	}
}

/*
 * Maps a Users row with a name, a birth date, the DSMV, ICD and ICF strings, one DbCategory in
 * Uncategorized and one DbCard in UnknownCard.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Users")]
	public class DbUser
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }

		public string Name            { get; set; }
		public DateTime DateOfBirth   { get; set; }
		public string DSMV            { get; set; }
		public string ICD             { get; set; }
		public string ICF             { get; set; }

		[ForeignKey("Uncategorized_id")]
		public DbCategory Uncategorized { get; set; }
		private long Uncategorized_id { get; set; }

		[ForeignKey("UnknownCard_id")]
		public DbCard UnknownCard { get; set; }
		private long UnknownCard_id { get; set; }

		public DbUser() {}
		/// <summary>
		/// The references form a cycle: DbCollection takes a user, DbCategory and DbCard take a
		/// collection, and this constructor takes a category and a card. One link must therefore be
		/// set after construction, for example by passing null here and assigning Uncategorized and
		/// UnknownCard later.
		/// </summary>
		public DbUser(string name, DateTime dateOfBirth, string dsmv, string icd,
			      string icf, DbCategory uncategorized, DbCard unknownCard)
		{
			this.Name = name;
			this.DateOfBirth = dateOfBirth;
			this.DSMV = dsmv;
			this.ICD = icd;
			this.ICF = icf;
			this.Uncategorized = uncategorized;
			this.UnknownCard = unknownCard;
		}

		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbUser && id == (other as DbUser).id; }
	}
}

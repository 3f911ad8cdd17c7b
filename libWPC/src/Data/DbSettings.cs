/*
 * Maps a Settings row that holds a DBVersion number, a language string, boolean switches and a
 * slideshow time; it references no other table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace libWPC.Data
{
	[Table("Settings")]
	public class DbSettings
	{
		[DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
		public long id { get; set; }
		public int DBVersion { get; set; }

		public string Language { get; set; }
		public bool StartInputOnBoot { get; set; }
		public bool StartOutputOnBoot { get; set; }
		public bool PlayRingtone { get; set; }
		public bool Vibrate { get; set; }
		public bool PreviewCard { get; set; }
		public bool ReadMessage { get; set; }
		public bool PlayMedia { get; set; }
		public bool ChooseCardButton { get; set; }
		public int SlideshowTime { get; set; }
		
		/// <summary>
		/// Only the parameterless constructor exists, so a new instance has every flag false, both
		/// int properties 0 and Language null until they are set.
		/// </summary>
		public DbSettings() {}
		public override int GetHashCode() { return id.GetHashCode(); }
		public override bool Equals(object other) {
			return other is DbSettings && id == (other as DbSettings).id; }
	}
}

/*
 * Maps an outgoing appeal's addressee to ADDRESSEE, linked through OutAppeal; Cleaner deletes
 * these rows under CleanKind.All.
 */
namespace IPO_SO_Persistent
{
	using System.ComponentModel.DataAnnotations.Schema;
	using IPO_SO_Shared;

	/// <summary>
	/// Адресаты
	/// </summary>
	[Table("ADDRESSEE")]
	public class DB_Adresat: TrackedPersistent
	{
		public virtual DB_OutAppeal OutAppeal { get; set; }

		public int		ISN_REF_SEND { get; set; }
		public string	AdrCaption	{ get; set; }
		public string	AdrUnp { get; set; }
		public bool	IsOrg { get; set; }

	}
}

namespace IPO_SO_Persistent

{
	using System.ComponentModel.DataAnnotations.Schema;
	using IPO_SO_Shared;

	/// <summary>
	/// Ссылку на текст для отправки ответа
	/// </summary>
	[Table("OUT_APPEALS_TEXTS_LINKS")]
	public class DB_OutAppealTextLink : BasePersistent
	{
		public int RcIsn { get; set; }
		/// <summary>
		/// Keeps both the enum and a separate int column; nothing here keeps them in step.
		/// </summary>
		public TextKind TextKind { get; set; }
		public int TextKind_Id { get; set; }
	}
}

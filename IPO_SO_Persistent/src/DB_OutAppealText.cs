namespace IPO_SO_Persistent


{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using IPO_SO_Shared;

	/// <summary>
	/// Часто использумые тексты для отправки ответа
	/// </summary>
	[Table("OUT_APPEALS_TEXTS")]
	public class DB_OutAppealText : BasePersistent
	{
		public TextKind TextKind { get; set; }
		public string Value { get; set; }
		public bool IsDefault { get; set; }
		public bool IsDeleted { get; set; }

		/// <summary>
		/// если null, то относится ко всем
		/// </summary>
		public int? OrgId { get; set; }

	}
}

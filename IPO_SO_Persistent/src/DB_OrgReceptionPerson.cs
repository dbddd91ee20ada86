namespace IPO_SO_Persistent


{
	using System;
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Кэш представителей в разрезе СО
	/// </summary>
	[Table("ORG_RECEPTION_PERSONS")]
	public class DB_OrgReceptionPerson : BasePersistent
	{
		/// <summary>
		/// A 64-bit value, wider than the int ids used elsewhere.
		/// </summary>
		public Int64 SoId { get; set; }
		public int SedIsn { get; set; }
		public int OrgId { get; set; }
	}
}

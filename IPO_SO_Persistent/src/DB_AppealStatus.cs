/*
 * Maps APPEALS_STATUSES rows keyed by IdentificationNumber. Each enum setter also stores the
 * enum's caption in the matching _Name property. StatusIPO starts as SEND_FOR_ANALYSES.
 */
namespace IPO_SO_Persistent

{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using IPO_SO_Shared;

	/// <summary>
	/// Статусы по обращениям в разрезе СГО
	/// </summary>
	[Table("APPEALS_STATUSES")]
	public class DB_AppealStatus :TrackedPersistent
	{
		public string IdentificationNumber { get; set; }
		
		private SoStatusCode _StatusSO ;
		public SoStatusCode StatusSO
		{
			get { return _StatusSO; }
			set
			{
				_StatusSO = value;
				StatusSO_Name = value.GetCaption();
			}
		}
		/// <summary>
		/// Setting this directly leaves StatusSO unchanged, so the two can differ.
		/// </summary>
		public string StatusSO_Name { get; set; }

		private SoStatusInIpo _StatusIPO=SoStatusInIpo.SEND_FOR_ANALYSES;
		public SoStatusInIpo  StatusIPO  
		{
			get { return _StatusIPO; }
			set
			{
				_StatusIPO = value;
				StatusIPO_Name = value.GetCaption();
			}
		}
		public string StatusIPO_Name { get; set; }
	}
}

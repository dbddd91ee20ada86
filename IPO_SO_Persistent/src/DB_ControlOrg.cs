/*
 * Maps CONTROL_ORGS rows tied to an incoming appeal by the plain integer InAppealId; Cleaner
 * deletes them by that id.
 */
namespace IPO_SO_Persistent

{
	using System.ComponentModel.DataAnnotations.Schema;
	using IPO_SO_Shared;
	using System.ComponentModel.DataAnnotations;

	/// <summary>
	/// Контрольные СГО
	/// </summary>
	[Table("CONTROL_ORGS")]
	public class DB_ControlOrg : TrackedPersistent
	{
		public string ControlOrgFullName { get; set; }
		public string ControlOrgId { get; set; }
		public int CompleteControlStatus { get; set; }
		public int InAppealId { get; set; }
	}
}

/*
 * Entity owned by an organisation through OwnerOrg, carrying one Stopped flag.
 */
namespace IPO_SO_Persistent
{
	using System.ComponentModel.DataAnnotations.Schema;

	public class DB_Semafor : BasePersistent, IOrgOwner
	{
		public virtual DB_Organization OwnerOrg { get; set; }
		public bool Stopped { get; set; }
	}
}

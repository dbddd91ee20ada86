/*
 * Holds an id, full and short names, and a completion flag.
 */
namespace VeldeLin
{
	public sealed class SO_ControlReOrgsData
	{
		public int Id { get; set; }
		public string FullName { get; set; }
		public string ShortName { get; set; }
		public bool ReOrgControlCompleteStatus { get; set; }
	}
}

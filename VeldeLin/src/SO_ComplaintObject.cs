/*
 * Complaint target; GetStr renders person X and UNP Y as "X (УНП: 'Y')".
 */
namespace VeldeLin
{
  public sealed class SO_ComplaintObject
  {
    public string ComplaintPerson { get; set; }
    public string ComplaintOrgUNP { get; set; }

    public string GetStr()
    {
      return ComplaintPerson + " (УНП: '" + ComplaintOrgUNP + "')";
    }
  }
}

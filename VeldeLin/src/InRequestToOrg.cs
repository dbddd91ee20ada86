/*
 * Identifies an organisation by its unp and two full-name variants.
 */
namespace VeldeLin
{
  public sealed class InRequestToOrg
  {
    public string unp { get; set; }
    public string fullNameRus { get; set; }
    public string fullNameBy { get; set; }
  }
}

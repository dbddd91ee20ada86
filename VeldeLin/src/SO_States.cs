/*
 * Two empty classes with no members.
 */
namespace VeldeLin
{
  public sealed class OutRedirectHistory
  {
  }



  public sealed class RedirectToSubOrgHistory
  {
  }

}

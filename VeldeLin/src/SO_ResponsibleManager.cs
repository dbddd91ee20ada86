/*
 * Name parts and position of a resolution's responsible manager, all as strings.
 */
namespace VeldeLin
{
  public sealed class SO_ResponsibleManager
  {
    public string ResponsibleManagerLastName { get; set; }
    public string ResponsibleManagerFirstName { get; set; }
    public string ResponsibleManagerMiddleName { get; set; }
    public string ResponsibleManagerPosition { get; set; }
  }
}

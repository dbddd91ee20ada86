/*
 * Name parts and position of a resolution's responsible executor, all as strings.
 */
namespace VeldeLin
{
  public sealed class SO_ResponsibleExecutor
  {
    public string ResponsibleExecutorLastName { get; set; }
    public string ResponsibleExecutorFirstName { get; set; }
    public string ResponsibleExecutorMiddleName { get; set; }
    public string ResponsibleExecutorPosition { get; set; }
  }
}

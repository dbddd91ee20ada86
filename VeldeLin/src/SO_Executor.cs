/*
 * One executor of a resolution: name parts, position, due date and result, all as strings.
 */
using Newtonsoft.Json;

namespace VeldeLin
{
  public sealed class SO_Executor
  {
    public string ExecutorLastName { get; set; }
    public string ExecutorFirstName { get; set; }
    public string ExecutorMiddleName { get; set; }
    public string ExecutorPosition { get; set; }
    /// <summary>
    /// These two use camelCase JSON keys, unlike the others.
    /// </summary>
    [JsonProperty("executorEndDueDate")]
    public string ExecutorEndDueDate { get; set; }
    [JsonProperty("executionResult")]
    public string ExecutionResult { get; set; }
  }
}

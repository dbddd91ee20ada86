/*
 * One resolution: manager, responsible executor, executor list, content, dates, result,
 * signatures, deletion flag and files.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
  public sealed class SO_Resolution
  {
    public SO_ResponsibleManager ResponsibleManager { get; set; }
    public SO_ResponsibleExecutor ResponsibleExecutor { get; set; }
    /// <summary>
    /// Singular JSON key mapped to a list that starts empty, like ResolutionFiles.
    /// </summary>
    [JsonProperty("Executor")]
    public List<SO_Executor> Executors { get; set; } = new List<SO_Executor>();
    public string Сontent { get; set; }
    public string ResolutionDirectionDate { get; set; }
    public string ResolutionExecutionDate { get; set; }
    public string ResolutionResult { get; set; }
    public string StartSignature { get; set; }
    public string EndSignature { get; set; }

    /// <summary>
    /// A plain flag carried with the resolution.
    /// </summary>
    public bool IsDeleted { get; set; }

    public List<SO_In_File> ResolutionFiles { get; set; } = new List<SO_In_File>();
  }
}

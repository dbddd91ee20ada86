/*
 * Holds the responsible executor's name parts and position as plain strings.
 */
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class ResponsibleExecutor
    {
        public string responsibleExecutorLastName { get; set; }
        public string responsibleExecutorFirstName { get; set; }
        public string responsibleExecutorMiddleName { get; set; }
        public string responsibleExecutorPosition { get; set; }
        /// <summary>
        /// Newtonsoft.Json skips this value when writing and when reading JSON.
        /// </summary>
        [JsonIgnore]
        public object ReportDate { get; set; }
    }
}

/*
 * Plain data holder for one executor of a resolution: name parts, position, two end dates and a
 * result, all kept as unchecked strings.
 */
namespace VeldeLin
{
    public sealed class Executor
    {
        public string executorLastName { get; set; }
        public string executorFirstName { get; set; }
        public string executorMiddleName { get; set; }
        public string executorPosition { get; set; }
        public string executorEndDueDate { get; set; }
        public string executorEndDate { get; set; }
        public string executionResult { get; set; }
    }
}

/*
 * Holds the responsible manager's last, first and middle names and position as plain strings, with
 * no checks.
 */
namespace VeldeLin
{
    public sealed class ResponsibleManager
    {
        public string responsibleManagerLastName { get; set; }
        public string responsibleManagerFirstName { get; set; }
        public string responsibleManagerMiddleName { get; set; }
        public string responsibleManagerPosition { get; set; }
    }
}

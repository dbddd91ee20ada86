/*
 * Holds one answer as plain settable properties: a numeric code plus optional errors, message,
 * data object and inner exception, all null until set.
 */
namespace VeldeLin
{
    public sealed class SoAnswer
    {
        /// <summary>
        /// Unlike the other properties, code has no initializer, so it stays 0 until set.
        /// </summary>
        public int code { get; set; }
        public string errors { get; set; } = null;
        public string message { get; set; } = null;
        public object dataObject { get; set; } = null;
        public object innerException { get; set; } = null;
    }
}

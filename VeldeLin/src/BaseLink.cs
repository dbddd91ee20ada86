/*
 * Abstract base for link objects that carry only an integer code.
 */
namespace VeldeLin
{
    /// <summary>Ссылка</summary>
    public abstract class BaseLink
    {
        /// <summary>
        /// код
        /// </summary>
        public int code
        {
            get;
            set;
        }
    }
}

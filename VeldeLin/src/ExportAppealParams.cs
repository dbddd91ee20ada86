/*
 * A sealed parameter type that passes key and regNumber unchanged to its base.
 */
namespace VeldeLin
{
    public sealed class ExportAppealParams : ShortUnloadJsonParams
    {
        public ExportAppealParams(string key, string regNumber) : base(key, regNumber)
        {
        }
    }
}

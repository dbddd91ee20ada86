using System.Threading.Tasks;
using EdDelo;
using IPO_SO_Shared;

namespace IPO_SO
{
    internal sealed class RcViewer
    {
        /// <summary>
        /// Открыть переписку указанного исходящего РК
        /// </summary>
        /// <param name="isn"></param>
        /// <returns></returns>
        public static async Task ViewAsync(int isn)
        {
            // When showing documents is denied, the call returns without opening anything.
            if (AppVariables.DenyShowRc)
                return;

            await Hatiko.CurrentProvider.ViewRcAsync(isn);
        }
    }
}

/*
 * An empty view model: the constructor and OnShow add nothing to BaseModeVm.
 */
using EdWpfPack;
using System.Windows;

namespace IPO_SO
{
    internal sealed class Vm_16_All_Appeals : BaseModeVm, IOnShow
    {
        public void OnShow()
        {

        }

        public Vm_16_All_Appeals() : base()
        {
        }
    }
}

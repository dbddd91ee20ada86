/*
 * Model for the about view; both lifecycle hooks do nothing.
 */
using EdExtensions;

namespace IPO_SO
{
    sealed class Vm_80_About: BaseModeVm, IOnShow
    {
        public void Clear_Mode(){}
        public void OnShow(){}
    }
}

/*
 * Empty view model class for the appeals selection window; any behaviour it has comes from
 * BaseSoViewModel.
 */
using IPO_SO_Shared;

namespace IPO_SO
{
    internal sealed class CompleteAppealsSelectionWindowVM : BaseSoViewModel
    {
    }
}

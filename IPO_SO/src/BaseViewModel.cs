/*
 * Abstract view-model base that extends BaseSoViewModel and fixes an integer Id at construction.
 * The Id has only a getter, so a subclass cannot change it after passing it in.
 */
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    abstract class BaseViewModel : BaseSoViewModel
    {
        //---------------------------------------------------------------------------------------------------------
        protected BaseViewModel(int id)
        {
            Id = id;
        }
        //---------------------------------------------------------------------------------------------------------
        public int Id { get; }
        //---------------------------------------------------------------------------------------------------------
    }
}

using System.Windows;
using IPO_SO_Persistent;
using IPO_SO_Picks;
using EdExtensions;

namespace IPO_SO
{
    sealed partial class InAppealsRepo
    {
    }
}

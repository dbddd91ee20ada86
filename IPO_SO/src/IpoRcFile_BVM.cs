/*
 * Outgoing-card file entry that also keeps a fixed Id.
 */
namespace IPO_SO {
  internal sealed class IpoRcFile_BVM : SedRcFile_BVM {
    public IpoRcFile_BVM(int id, OutRcViewModel owner)
        : base(owner) {
      Id = id;
    }

    public int Id { get; }
  }
}

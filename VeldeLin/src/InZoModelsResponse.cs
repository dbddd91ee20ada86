/*
 * One page of InZoModel items plus count, page, page size and page count.
 */
namespace VeldeLin
{
  public sealed class InZoModelsResponse
  {
    public int count { get; set; }
    public int page { get; set; }
    public int pageSize { get; set; }
    public int pageCount { get; set; }
    public InZoModel[] items { get; set; }
  }
}

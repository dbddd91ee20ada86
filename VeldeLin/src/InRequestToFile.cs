/*
 * Carries one incoming file: content, name, extension and signature as strings.
 */
namespace VeldeLin
{
  public sealed class InRequestToFile
  {
    public string fileContent { get; set; }
    public string fileName { get; set; }
    public string fileExtension { get; set; }
    public string fileSignature { get; set; }
  }
}

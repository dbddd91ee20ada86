/*
 * Incoming file record: name, extension, content and signature, all as strings.
 */
namespace VeldeLin
{
  public sealed class SO_In_File
  {
    public string FileName { get; set; }
    public string FileExtension { get; set; }
    public string Content { get; set; }
    public string FileSignature { get; set; }
  }
}

/*
 * Received transmittal letter: sender, date, id, text, organisation codes and full names,
 * signature and attached files.
 */
using System.Collections.Generic;

namespace VeldeLin
{
  public sealed class SO_TransmittalLetterData
  {
    public string TransmittalLetterPerson { get; set; }
    public string TransmittalLetterDate { get; set; }
    public string TransmittalLetterId { get; set; }
    public string TransmittalLetterText { get; set; }
    public string OrgFrom { get; set; }
    public string OrgTo { get; set; }
    public string OrgFromFullName { get; set; }
    public string OrgToFullName { get; set; }
    public string Signature { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<SO_In_File> TransmittalFiles { get; set; } = new List<SO_In_File>();

  }
}

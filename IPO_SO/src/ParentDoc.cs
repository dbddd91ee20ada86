/*
 * Holds a parent document's card details for a selectable list row. Identity and text fields are
 * fixed at construction, and IsChecked is the only mutable state.
 */
using EdDelo;
using EdExtensions;
using EdModels;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
  public class ParentDoc : BaseSoViewModel
  {
    bool _IsChecked;

    public ParentDoc(int isn, string num, DateTime dat, string corr, string contents)
    {
      ISN = isn;
      Num = num;
      Dat = dat;
      Corresp = corr;
      Contents = contents;
    }

    /// <summary>
    /// The setter goes through SetPropertyCustom instead of assigning the field directly.
    /// </summary>
    public bool IsChecked { get => _IsChecked; set => this.SetPropertyCustom(ref _IsChecked, value); }

    public int ISN { get; }
    public string Num { get; }
    public DateTime Dat { get; }
    public string Corresp { get; }
    public string Contents { get; }

  }
}

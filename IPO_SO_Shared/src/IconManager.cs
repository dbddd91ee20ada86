/*
 * Turns a file name into a small WPF icon for its extension. GetIcon works out the extension and
 * returns the cached ImageSource if there is one. Otherwise it asks the Windows shell for the icon
 * through SHGetFileInfo, copies the result into a managed Icon, frees the native handle, converts
 * the copy to an ImageSource and caches it. The shell is called with the use-file-attributes flag,
 * so the file does not have to exist and the name alone selects the icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IPO_SO_Shared {
  public static class IconManager {

    /// <summary>
    /// Keyed by the extension including its leading dot, so all file names with the same last
    /// segment share one ImageSource; the shown code only ever adds entries.
    /// </summary>
    private static readonly Dictionary<string, ImageSource> _cache = new Dictionary<string, ImageSource>();

    [DllImport( "User32.dll", EntryPoint = "DestroyIcon" )]
    private static extern int DestroyIcon(IntPtr hIcon);

    public static ImageSource GetIcon(string fileName) {
      var split = fileName.Split('.');
      if (split.Length == 0)
        return null;
      // The last dot-separated segment is taken as the extension: "report.final.pdf" gives ".pdf",
      // and a name with no dot gives the whole name with a dot in front, so "README" becomes
      // ".README".
      var ext = "." + split.Last();
      if (_cache.TryGetValue(ext, out ImageSource icon))
        return icon;
      else {
        var gdicon = GetFileIcon(fileName);
        var ic = ToImageSource(gdicon);
        _cache.Add(ext, ic);
        return ic;
      }
    }

    private static ImageSource ToImageSource(this Icon icon) {
      if (icon == null)
        return null;
      ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(
          icon.Handle,
          Int32Rect.Empty,
          BitmapSizeOptions.FromEmptyOptions());
      return imageSource;
    }

    private static Icon GetFileIcon(string name) {
      var shinfo = new Shell32.Shfileinfo();
      const uint flags = Shell32.ShgfiIcon | Shell32.ShgfiSmallicon | Shell32.ShgfiUsefileattributes;

      Shell32.SHGetFileInfo(
          name,
          Shell32.FileAttributeNormal,
          ref shinfo,
          (uint)Marshal.SizeOf(shinfo),
          flags
      );
      // Icon.FromHandle does not take ownership of the shell's handle, so the clone is made first
      // and the handle is then released with DestroyIcon; swapping these two lines would clone an
      // icon that has already been destroyed.
      var icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
      DestroyIcon(shinfo.hIcon);
      return icon;
    }

    private class Shell32 {
      private const int MaxPath = 260;
      public const uint ShgfiIcon = 0x000000100;     // get icon
      public const uint ShgfiLinkoverlay = 0x000008000;     // put a link overlay on icon
      public const uint ShgfiLargeicon = 0x000000000;     // get large icon
      public const uint ShgfiSmallicon = 0x000000001;     // get small icon
      public const uint ShgfiUsefileattributes = 0x000000010;     // use passed dwFileAttribute
      public const uint FileAttributeNormal = 0x00000080;

      [DllImport( "Shell32.dll", EntryPoint = "SHGetFileInfo" )]
      public static extern IntPtr SHGetFileInfo(
          string pszPath,
          uint dwFileAttributes,
          ref Shfileinfo psfi,
          uint cbFileInfo,
          uint uFlags
      );

      /// <summary>
      /// The field order and the fixed string sizes follow the native SHFILEINFO layout that
      /// SHGetFileInfo fills in; only hIcon is read afterwards.
      /// </summary>
      [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
      public struct Shfileinfo {
        private const int Namesize = 80;
        public readonly IntPtr hIcon;
        private readonly int iIcon;
        private readonly uint dwAttributes;
        [MarshalAs( UnmanagedType.ByValTStr, SizeConst = MaxPath )]
        private readonly string szDisplayName;
        [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Namesize )]
        private readonly string szTypeName;
      }

    }
  }
}

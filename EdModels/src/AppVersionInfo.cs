using System;
using System.Reflection;

namespace EdModels {
  /// <summary>
  /// Версия приложения "major.minor[.build.revision]".
  /// </summary>
  public sealed class AppVersionInfo : IComparable<AppVersionInfo> {
    public int Major { get; }
    public int Minor { get; }
    public int Build { get; }
    public int Revision { get; }

    public AppVersionInfo(string version) {
      var parts = (version ?? string.Empty).Trim().Split('.');
      // Null, empty text or a single number gives one part and fails here. A non-numeric or empty
      // part, as in "1..2", fails later in int.Parse with FormatException.
      if (parts.Length < 2 || parts.Length > 4)
        throw new FormatException($"Неверный формат версии: '{version}'");
      Major = int.Parse(parts[0]);
      Minor = int.Parse(parts[1]);
      Build = parts.Length > 2 ? int.Parse(parts[2]) : 0;
      Revision = parts.Length > 3 ? int.Parse(parts[3]) : 0;
    }

    public int CompareTo(AppVersionInfo other) {
      // Any version sorts after null.
      if (other == null) return 1;
      int c = Major.CompareTo(other.Major);
      if (c == 0) c = Minor.CompareTo(other.Minor);
      if (c == 0) c = Build.CompareTo(other.Build);
      if (c == 0) c = Revision.CompareTo(other.Revision);
      return c;
    }

    public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";
  }

  public static class AssemblyExtensions {
    /// <summary>
    /// Версия сборки.
    /// </summary>
    public static AppVersionInfo GetVersion(this Assembly assembly) {
      // System.Version prints two to four components, which fit the range the constructor accepts.
      return new AppVersionInfo(assembly.GetName().Version.ToString());
    }
  }
}

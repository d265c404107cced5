namespace Syromex.AppFramework.Modules
{
  /// <summary>
  /// A module version: Name for display, Code for ordering. A value type, so fields of a
  /// ModuleVersionInfo field can be assigned in place.
  /// </summary>
  internal struct ModuleVersionInfo
  {
    public string Name;
    public int Code;
  }
}

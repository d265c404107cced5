/*
 * Holds Windows registry access-right masks used when a key is opened.
 */
namespace Syromex.AppFramework.Common
{
  /// <remarks>
  /// 通过组合下面的码可以设置对不同用户的访问权，例如只读、只写等等
  /// </remarks>
  public enum RegistrySecurity
  {
    KEY_ALL_ACCESS = 0xf003f,
    KEY_CREATE_LINK = 0x20,
    KEY_CREATE_SUB_KEY = 4,
    KEY_ENUMERATE_SUB_KEYS = 8,
    /// <summary>
    /// KEY_EXECUTE and KEY_READ share 0x20019, so converting that number back to a name cannot tell
    /// them apart.
    /// </summary>
    KEY_EXECUTE = 0x20019,
    KEY_NOTIFY = 0x10,
    KEY_QUERY_VALUE = 1,
    KEY_READ = 0x20019,
    KEY_SET_VALUE = 2,
    /// <summary>
    /// The WOW64 bits pick the 32-bit or 64-bit registry view and are ORed onto another access
    /// right.
    /// </summary>
    KEY_WOW64_32KEY = 0x200,
    KEY_WOW64_64KEY = 0x100,
    KEY_WRITE = 0x20006
  }
}

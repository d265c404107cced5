/*
 * Classifies the kind of artifact a module provides, with Unknown as the zero value.
 */
namespace Syromex.AppFramework.Modules
{
  enum ModuleType
  {
    Unknown,
    Executable,
    Library,
    Resource,
    Link,
    Product
  }
}

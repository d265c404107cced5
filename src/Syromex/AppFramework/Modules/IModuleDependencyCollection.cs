using System.Collections.Generic;

namespace Syromex.AppFramework.Modules
{
  /// <summary>
  /// The dependencies of a tool module.
  /// </summary>
  interface IModuleDependencyCollection : ICollection<IModuleDependency>
  {
  }
}

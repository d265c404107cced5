/*
 * Describes an installable tool module: its identity and version, the executable and files it
 * consists of, where and when it was installed, whether it is preset, and the modules it depends
 * on.
 */
using System;
using System.Collections.Generic;


namespace Syromex.AppFramework.Modules
{
  interface IToolModule
  {
    string Id { get; }

    string Name { get; }
    string Description { get; }

    ModuleType ModuleType { get; }

    string VersionName { get; }
    int VersionCode { get; }

    string SearchPath { get; }
    string ExecutableName { get; }
    
    ICollection<string> Files { get; }

    string InstallPath { get; }
    DateTime InstallDate { get; }

    bool IsInstalled { get; }
    bool IsPreset { get; }

    IModuleDependencyCollection Dependencies { get; }
  }
}

/*
 * Describes a node in a hierarchical key-value store, much like a registry key. Each node has
 * named values with typed getters that take a default value, plus child nodes that can be opened,
 * created or enumerated. A node is closed or disposed when the caller is done with it.
 */
using System;
using System.Collections;

namespace Syromex.AppFramework.Common
{
  public interface IProductionStoreNode : IDisposable
  {
    string Name { get; }
    object Value { get; }
    object GetValue(string valueName, object defaultValue);

    string GetValue(string valueName, string defaultValue);
    int GetValue(string valueName, int defaultValue);

    void SetValue(string valueName, object value);
    void SetValue(string valueName, int value);
    void SetValue(string valueName, string value);

    void DeleteValue(string valueName);
    void DeleteChildren(string keyName);
    bool ValueExists(string keyName);
    IProductionStoreNode OpenChild(string name);
    IProductionStoreNode CreateChild(string name);

    void Close();
    string[] GetChildren();
    IEnumerable Childrens { get; }
  }
}

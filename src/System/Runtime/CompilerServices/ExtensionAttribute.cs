/*
 * Defines System.Runtime.CompilerServices.ExtensionAttribute, the marker C# attaches to extension
 * methods and their classes and assemblies.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtensionAttribute : Attribute
    {
      // Methods
      public ExtensionAttribute()
      {
      }
    }
}

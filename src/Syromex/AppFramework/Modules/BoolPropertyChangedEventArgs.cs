using System;

namespace Syromex.AppFramework.Modules
{
  /// <summary>
  /// Carries the new value of a boolean property.
  /// </summary>
  public class BoolPropertyChangedEventArgs : EventArgs
  {
    private bool value;

    public BoolPropertyChangedEventArgs(bool value)
    {
      this.value = value;
    }

    public bool Value
    {
      get { return value; }
    }
  }
}

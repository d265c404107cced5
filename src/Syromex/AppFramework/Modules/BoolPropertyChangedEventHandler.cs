/*
 * Signature for handlers told that a boolean property changed, with the details in
 * BoolPropertyChangedEventArgs.
 */
namespace Syromex.AppFramework.Modules
{
  public delegate void BoolPropertyChangedEventHandler(
    object sender, BoolPropertyChangedEventArgs e);
}

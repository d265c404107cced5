namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// How a modal form shown through IWAFServices was closed.
    /// </summary>
    public enum ModalResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }
}

/*
 * Data for a pop-up: URL, id, title, width and height.
 */
namespace Syromex.AppFramework
{
    public interface IPopUp
    {
        string URL { get; }
        int ID { get; }
        string TITLE { get; }
        int Width { get; }
        int Height { get; }
    }
}

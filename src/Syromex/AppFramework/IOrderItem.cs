/*
 * One line of an order: a string id plus item name, license id and license name.
 */
namespace Syromex.AppFramework
{
    public interface IOrderItem : INamespaceId
    {
        string Name { get; }
        string LicenseId { get; }
        string LicenseName { get; }
    }
}

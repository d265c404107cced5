/*
 * Collection of currency amounts, looked up by index, by unit, or by unit together with a number.
 */
using System.Collections;

namespace Syromex.AppFramework.Services
{
    public interface ICurrencyInfoCollection : ICollection
    {
        ICurrencyInfo Get(string unit, int number);
        ICurrencyInfo Find(string unit);
        ICurrencyInfo this[int index] { get; }
    }
}

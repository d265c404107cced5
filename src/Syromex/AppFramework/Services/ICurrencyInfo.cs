/*
 * An amount of money in a unit that formats with its symbol before or after the number, and that
 * can be added to or subtracted from another amount.
 */
namespace Syromex.AppFramework.Services
{
  public interface ICurrencyInfo
  {
    decimal Amount { get; }
    string Unit { get; }

    string Symbol { get; }
    bool SymbolFirst { get; }

    string ToString();
    string ToString(int number);


    ICurrencyInfo Subtract(ICurrencyInfo rightCurrency);
    ICurrencyInfo Add(ICurrencyInfo rightCurrency);
  }
}

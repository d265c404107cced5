/*
 * Advertising for one location, holding the pictures shown there.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IProductionAdvertising
	{
		AdvertisingLocation Location { get; }

		IAdvertisingPictureCollection Pictures { get; }
	}
}

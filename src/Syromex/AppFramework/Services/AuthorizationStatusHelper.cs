/*
 * Converts authorization status between the lowercase strings used on the wire and the
 * AuthorizationStatus enum. Expired maps to "expire", not "expired". Null, empty and unrecognized
 * strings all become Unknown, and statuses without a string, Unknown among them, become the empty
 * string, so a round trip through both methods returns the same value.
 */
namespace Syromex.AppFramework.Services
{
	internal static class AuthorizationStatusHelper
	{
		public static AuthorizationStatus AuthFromStr(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return AuthorizationStatus.Unknown;
			}
			switch (value)
			{
			case "ok":
				return AuthorizationStatus.OK;
			case "refund":
				return AuthorizationStatus.Refund;
			case "expire":
				return AuthorizationStatus.Expired;
			case "exceed_devices":
				return AuthorizationStatus.ExceedDevices;
			case "exceed_times":
				return AuthorizationStatus.ExceedTimes;
			case "trial":
				return AuthorizationStatus.Trial;
			case "warning":
				return AuthorizationStatus.Warning;
			case "black_list":
				return AuthorizationStatus.Blacklist;
			default:
				return AuthorizationStatus.Unknown;
			}
		}

		public static string ToWasString(this AuthorizationStatus This)
		{
			switch (This)
			{
			case AuthorizationStatus.OK:
				return "ok";
			case AuthorizationStatus.Refund:
				return "refund";
			case AuthorizationStatus.Expired:
				return "expire";
			case AuthorizationStatus.ExceedDevices:
				return "exceed_devices";
			case AuthorizationStatus.ExceedTimes:
				return "exceed_times";
			case AuthorizationStatus.Blacklist:
				return "black_list";
			case AuthorizationStatus.Trial:
				return "trial";
			case AuthorizationStatus.Warning:
				return "warning";
			default:
				return string.Empty;
			}
		}
	}
}

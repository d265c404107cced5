/*
 * Casts an object to ThreadExceptionEventHandler; other non-null types throw InvalidCastException.
 */
using System.Threading;
namespace A
{
	internal sealed class ThreadExceptionEventHandlerCast
	{
		internal static ThreadExceptionEventHandler Cast(object value)
		{
			return (ThreadExceptionEventHandler)value;
		}
	}
}

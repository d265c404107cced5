/*
 * Casts an object to EventHandler; other non-null types throw InvalidCastException.
 */
using System;
namespace A
{
	internal sealed class EventHandlerCast
	{
		internal static EventHandler Cast(object value)
		{
			return (EventHandler)value;
		}
	}
}

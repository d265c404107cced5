/*
 * Returns the RuntimeTypeHandle of IAsyncTaskHandlers, taken from typeof.
 */
using System;
namespace A
{
	internal sealed class AsyncTaskHandlersTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(global::A.IAsyncTaskHandlers).TypeHandle;
		}
	}
}

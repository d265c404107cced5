/*
 * Base for remoted objects whose lease never expires, since InitializeLifetimeService returns
 * null. A static RefCount rises on each construction and falls on each Dispose(true).
 */
namespace Syromex.AppFramework.Services
{
	using System;

	public abstract class MarshalByRefLifetimeObject : MarshalByRefObject, IDisposable
	{
		public static int RefCount = 0;

		public MarshalByRefLifetimeObject()
		{
			RefCount++;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public int IsAlive()
		{
			return 0;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				RefCount--;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

/*
 * Disposes an object if it is not null, swallowing any exception the disposal throws.
 */
using System;

namespace RadiologyMeasurements.Droid.Helpers
{
	public static class FreeMemory
	{
		public static void TryToDispose(IDisposable disposable)
		{
			if (disposable != null)
			{
				try
				{
					disposable.Dispose();
				}
				catch { }
			}
		}
	}
}

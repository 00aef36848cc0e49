using System;
using System.Threading;

namespace BelviLix.Telemetry.Entrypoint.Impl
{
	/// <summary>
	/// Clears the current SynchronizationContext for its lifetime and puts the previous one back on
	/// Dispose.
	/// </summary>
	internal class ResetSyncContext
		: IDisposable
	{
		public ResetSyncContext()
		{
			// Saved so Dispose restores it exactly, even when it was null.
			this.syncCtx = SynchronizationContext.Current;

			// Clear sync context: Allow async/await in non thread pool threads (without ConfigureAwait(false))
			SynchronizationContext.SetSynchronizationContext(null);
		}

		public void Dispose()
		{
			// Restore sync context
			SynchronizationContext.SetSynchronizationContext(this.syncCtx);
		}

		private SynchronizationContext syncCtx;
	}
}

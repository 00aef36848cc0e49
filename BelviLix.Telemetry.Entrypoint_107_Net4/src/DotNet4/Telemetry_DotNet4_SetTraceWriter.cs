using System;
using BelviLix.Telemetry.Entrypoint.Impl;
using BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Entrypoint.DotNet4
{
	// Access this class across app domain boundaries for custom trace support
	public class Telemetry_DotNet4_SetTraceWriter
		: MarshalByRefObject
		, ITraceUser
	{
		/// <summary>
		/// Replaces the writer for all tracing in this domain; null turns tracing off.
		/// </summary>
		public void SetTraceWriter(ITraceWriter writer)
		{
			FTrace.SetTraceWriter(writer);
		}
	}
}

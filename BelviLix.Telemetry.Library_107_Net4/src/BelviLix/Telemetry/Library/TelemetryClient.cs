namespace BelviLix.Telemetry.Library
{
	using System;
	using System.Reflection;
	using Welvidor.BelviLix.Diagnostics;
	using BelviLix.Telemetry.Library.Impl_DotNet4;
	using BelviLix.Telemetry.Interfaces;

	/// <summary>
	/// A telemetry client - use the factory methods to create a client
	/// </summary>
	public class TelemetryClient : ITelemetryClient, IDisposable
	{
		private IInternalTelemetryClient client;

		internal TelemetryClient(IInternalTelemetryClient client)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				if (client == null)
				{
					MTrace.On?.WriteLine("client is null");
					// Every method below calls through client without a null check, so it must be
					// set here.
					throw new ArgumentException("client is null");
				}

				this.client = client;
				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Dispose the telemetry client. This also dispose the underlying reporting mechanisms
		/// </summary>
		public void Dispose()
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				MTrace.On?.WriteLine("Location: (" + Assembly.GetExecutingAssembly().Location + ")");
				// Both Close and Dispose reach this call.
				client.Dispose();
				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Close the telemetry client. Same as Dispose
		/// </summary>
		/// <remarks>
		/// This is just for interface compatibility
		/// </remarks>
		public void Close()
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				MTrace.On?.WriteLine("Location: (" + Assembly.GetExecutingAssembly().Location + ")");
				Dispose();
				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Add a telemetry event to the event queue of the telemetry client
		/// </summary>
		/// <param name="eventId">The identifier of the event, only used in the context of the client</param>  
		/// <param name="data">The telemetry data of the event. Only serializable .NET objects are allowed</param>
		public void AddEvent(string eventId, object data)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				MTrace.On?.WriteLine("Location: (" + Assembly.GetExecutingAssembly().Location + ")");
				// Only the event id is traced. The data is passed on as given.
				MTrace.On?.WriteLine("Event: (" + eventId + ")");
				client.AddEvent(eventId, data);
				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Create a new telemetry client
		/// </summary>
		public static TelemetryClient Create(
			string clientId,
			string clientSecret,
			EnvironmentId environmentId,
			int eventBufferSize,
			int eventBufferTimeoutSeconds
		)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				MTrace.On?.WriteLine("Location: (" + Assembly.GetExecutingAssembly().Location + ")");
				// clientSecret is left out of the trace line.
				MTrace.On?.WriteLine(string.Format("ClientId: ({0}), EnvId: {1}, BufSize: {2}, Timeout: {3}", clientId, environmentId, eventBufferSize, eventBufferTimeoutSeconds));

				MTrace.On?.WriteLine("Creating client (.NET 4)");
				// ConvertEnvironment runs before the client is made, so an unknown environment
				// throws ArgumentException and nothing is created.
				IInternalTelemetryClient internalClient = TelemetryClient_DotNet4.CreateClient(
					clientId,
					clientSecret,
					ConvertEnvironment(environmentId),
					eventBufferSize,
					eventBufferTimeoutSeconds);

				if (internalClient == null)
				{
					MTrace.On?.WriteLine("Cannot create client");
					// A null internal client gives a null result rather than an exception, so
					// callers must check it.
					return null;
				}

				TelemetryClient ret = new TelemetryClient(internalClient);

				MTrace.On?.WriteLine("Complete");
				return ret;
			}
		}

		private static InternalEnvironmentId ConvertEnvironment(EnvironmentId envId)
		{
			switch (envId)
			{
				case EnvironmentId.Development:
					return InternalEnvironmentId.Development;

				case EnvironmentId.QA:
					return InternalEnvironmentId.QA;

				case EnvironmentId.Production:
					return InternalEnvironmentId.Production;

				case EnvironmentId.DoNotSend:
					return InternalEnvironmentId.DoNotSend;

				// An integer cast to EnvironmentId that matches no named value lands here.
				default:
					MTrace.On?.WriteLine($"{nameof(envId)} is invalid ({envId})");
					throw new ArgumentException($"{nameof(envId)} is invalid ({envId})");
			}
		}
	}
}

/*
 * Exposes a telemetry client registry to callers in another app domain. Telemetry_DotNet4 derives
 * from MarshalByRefObject, so callers across the domain boundary reach it through a proxy. Each of
 * its methods refuses to run in the default app domain and then forwards to the static
 * Telemetry_DotNet4_Manager. The manager keeps a dictionary, guarded by one lock, that maps
 * generated long handles to inner clients built by TelemetryWrapper. Callers first get a handle
 * from CreateClient, pass it to AddEvent, and finish with CloseClient, which disposes the inner
 * client.
 */
using System;
using System.Reflection;
using BelviLix.Telemetry.Entrypoint.Impl;
using BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Entrypoint.DotNet4
{
	public class Telemetry_DotNet4
		: MarshalByRefObject
		, ITelemetryManager
	{
		public Telemetry_DotNet4()
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			// Throws InvalidOperationException when the object is constructed in the default app
			// domain, so instances only come into being inside a separate domain.
			SystemTools.CheckNonDefaultAppDomain();

			FTrace.On?.WriteLine("Complete");
		}

		/// <summary>
		/// Returns the manager's handle unchanged, so 0 tells the caller the inner client could not
		/// be built; exceptions thrown while creating the client reach the caller.
		/// </summary>
		public long CreateClient(string clientId, string clientSecret, InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: ({clientId}), EnvId: {environmentId}, BufSize: {eventBufferSize}, Timeout: {eventBufferTimeoutSeconds}");
			SystemTools.CheckNonDefaultAppDomain();

			long clientObjId = Telemetry_DotNet4_Manager.CreateClient(clientId, clientSecret, environmentId, eventBufferSize, eventBufferTimeoutSeconds);

			FTrace.On?.WriteLine($"ClientId: {clientObjId}");
			FTrace.On?.WriteLine("Complete");

			return clientObjId;
		}

		public void CloseClient(long clientId)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: {clientId}");
			SystemTools.CheckNonDefaultAppDomain();

			Telemetry_DotNet4_Manager.CloseClient(clientId);

			FTrace.On?.WriteLine("Complete");
		}

		public void AddEvent(long clientId, string eventId, object data)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: {clientId}");
			SystemTools.CheckNonDefaultAppDomain();

			Telemetry_DotNet4_Manager.AddEvent(clientId, eventId, data);

			FTrace.On?.WriteLine("Complete");
		}
	}

	internal static class Telemetry_DotNet4_Manager
	{
		public static long CreateClient(string clientId, string clientSecret, InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: ({clientId}), EnvId: {environmentId}, BufSize: {eventBufferSize}, Timeout: {eventBufferTimeoutSeconds}");

			// The id is drawn before the client is built, so a failed creation uses up an id that
			// is never stored.
			long id = GenerateClientId();
			FTrace.On?.WriteLine($"ClientObjId: {id}");

			FTrace.On?.WriteLine("Creating client...");
			IInternalTelemetryClient client = TelemetryWrapper.CreateClient(clientId, clientSecret, environmentId, eventBufferSize, eventBufferTimeoutSeconds);
			// GenerateClientId starts at 1, so 0 can never be a real handle and is free to report
			// this failure.
			if (client == null)
			{
				FTrace.On?.WriteLine("Cannot create inner client");

				// No exceptions test here, we've already made a test earlier, these things shouldn't happen normally
				return 0;
			}

			FTrace.On?.WriteLine("Saving client...");
			lock (clientsLock)
			{
				// Ids are never reused, so this assignment adds an entry and never replaces
				// another client.
				clients[id] = client;
			}

			FTrace.On?.WriteLine("Complete");

			return id;
		}

		public static void CloseClient(long clientId)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: {clientId}");
			// 0 is the failure value of CreateClient, so it is rejected instead of being looked
			// up.
			if (clientId == 0)
			{
				FTrace.On?.WriteLine("clientId is null");
				throw new ArgumentException("clientId is null");
			}

			FTrace.On?.WriteLine("Searching client...");
			IInternalTelemetryClient client = null;
			lock (clientsLock)
			{
				if (!clients.TryGetValue(clientId, out client))
				{
					client = null;
				}

				FTrace.On?.WriteLine("Removing client...");
				// Remove does nothing for an unknown id, so closing a handle twice or closing an
				// unknown handle passes without error.
				clients.Remove(clientId);
			}

			if (client != null)
			{
				FTrace.On?.WriteLine("Closing client...");
				// Disposing outside the lock keeps a slow close from blocking calls that use other
				// handles.
				client.Dispose();
			}

			FTrace.On?.WriteLine("Complete");
		}

		public static void AddEvent(long clientId, string eventId, object data)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			FTrace.On?.WriteLine($"ClientId: {clientId}, EventId: ({eventId})");
			if (clientId == 0)
			{
				FTrace.On?.WriteLine("clientId is null");
				throw new ArgumentException("clientId is null");
			}

			FTrace.On?.WriteLine("Searching client...");
			IInternalTelemetryClient client = null;
			lock (clientsLock)
			{
				if (!clients.TryGetValue(clientId, out client))
				{
					client = null;
				}
			}
			// An unknown or already closed handle is ignored silently, unlike handle 0, which
			// throws.
			if (client == null)
			{
				FTrace.On?.WriteLine("Client not found");

				return;
			}

			FTrace.On?.WriteLine("Sending event...");
			// The wrapper checks eventId and data itself, so invalid arguments throw from inside
			// this call.
			client.AddEvent(eventId, data);

			FTrace.On?.WriteLine("Complete");
		}

		/// <summary>
		/// Interlocked.Increment on a counter that starts at 0 gives 1, 2, 3 and so on; once
		/// long.MaxValue has been handed out, the flag makes every later call throw instead of
		/// wrapping around to negative ids.
		/// </summary>
		private static long GenerateClientId()
		{
			if (clientIdOverflow)
			{
				throw new InvalidOperationException("Client id generator overflown");
			}

			// Initial value: 0
			// Increment from 0, so the first value we get is 1
			long val = System.Threading.Interlocked.Increment(ref clientIdGenerator);

			// Let's do some checks, so the client ids won't collide
			if (val == long.MaxValue)
			{
				clientIdOverflow = true;
			}

			return val;
		}

		private static System.Collections.Generic.Dictionary<long, IInternalTelemetryClient> clients = new System.Collections.Generic.Dictionary<long, IInternalTelemetryClient>();
		private static Object clientsLock = new Object();

		private static long clientIdGenerator = 0;
		private static bool clientIdOverflow = false;
	}
}

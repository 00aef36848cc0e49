/*
 * Adapts a client from TelemetryClientFactory to IInternalTelemetryClient. CreateClient maps the
 * environment id to a TelemetryEnvironment, builds the client and wraps it with a flag that
 * decides whether events are passed on. AddEvent validates its input and turns either a string
 * dictionary or any other object into a TelemetryEvent. When sending is on, it blocks on the
 * client's asynchronous AddEvent while the synchronization context is cleared. Dispose takes the
 * client out atomically, so it is disposed once and any later AddEvent throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using BelviLix.Telemetry.Client;
using BelviLix.Telemetry.Client.Extensions.BelviLix;
using BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Entrypoint.Impl
{
	internal class TelemetryWrapper : IInternalTelemetryClient
	{
		public static IInternalTelemetryClient CreateClient(string clientId, string clientSecret, InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));

			TelemetryEnvironment env = GetEnvironment(environmentId);
			// DoNotSend still gets a real client built against the development environment; only
			// the wrapper's flag keeps its events from reaching that client.
			bool sendEvents = environmentId != InternalEnvironmentId.DoNotSend;

			ITelemetryClient client = null;
			try
			{
				FTrace.On?.WriteLine("Creating client...");
				client = TelemetryClientFactory.Create(clientId, clientSecret, env, eventBufferSize, eventBufferTimeoutSeconds);
			}
			catch (Exception ex)
			{
				FTrace.On?.WriteLine("Exception: " + ex.ToString());
				// Factory exceptions are traced and rethrown unchanged; only a null result becomes
				// a null return, which the manager turns into handle 0.
				throw;
			}

			if (client == null)
			{
				FTrace.On?.WriteLine("Cannot create client");
				return null;
			}

			FTrace.On?.WriteLine("Creating wrapper...");
			TelemetryWrapper obj = new TelemetryWrapper(client, sendEvents);

			FTrace.On?.WriteLine("Complete");
			return obj;
		}

		private TelemetryWrapper(ITelemetryClient client, bool sendEvents)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			if (client == null)
			{
				FTrace.On?.WriteLine("client is null");
				throw new ArgumentException("client is null");
			}
			FTrace.On?.WriteLine($"SendEvents: {sendEvents}");

			this.client = client;
			this.sendEvents = sendEvents;

			FTrace.On?.WriteLine("Complete");
		}

		public void AddEvent(string eventId, object data)
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));
			// Arguments are checked before disposal, so bad input throws ArgumentException even
			// after Dispose.
			if (string.IsNullOrEmpty(eventId))
			{
				FTrace.On?.WriteLine("eventId is null or empty");
				throw new ArgumentException("eventId is null or empty");
			}
			if (data == null)
			{
				FTrace.On?.WriteLine("data is null or empty");
				throw new ArgumentException("data is null or empty");
			}

			// A local copy means a Dispose that clears the field after this check cannot cause a
			// null reference further down.
			ITelemetryClient theClient = client;
			if (theClient == null)
			{
				FTrace.On?.WriteLine("Object has been disposed");
				throw new ObjectDisposedException("Object has been disposed");
			}

			FTrace.On?.WriteLine($"EventId: ({eventId}), DataType: ({data.GetType()})");
			// For performance: Check if we can cast without reflection
			Dictionary<string, string> dict = data as Dictionary<string, string>;

			TelemetryEvent evt = null;

			if (dict != null)
			{
				// Fast path: No reflection at all
				FTrace.On?.WriteLine("Using dictionary...");
				evt = TelemetryEventFactory.Create(eventId, dict);
			}
			else
			{
				FTrace.On?.WriteLine("Using object...");
				// Slow path: The extension method indirectly uses reflection to get values
				evt = TelemetryEventFactory.Create(eventId, data);
			}

			// A null event is dropped without an error, so the caller cannot tell it apart from a
			// sent event.
			if (evt == null)
			{
				// This shouldn't happen, unless someone passes a weird class
				// to the extension method (that has no event data attributes)
				// Just quit
				FTrace.On?.WriteLine("Cannot create event");
				return;
			}

			// When sending is off, the event is still validated and built, so DoNotSend callers
			// get the same argument errors, but nothing is handed to the client.
			if (sendEvents)
			{
				FTrace.On?.WriteLine("Resetting sync context...");
				// Clearing the context stops the client's continuations from posting back to a
				// context whose thread is blocked in Wait below, which would deadlock; the using
				// block restores the previous context even when an exception is thrown.
				using (ResetSyncContext ctx = new ResetSyncContext())
				{
					FTrace.On?.WriteLine("Sending event...");
					try
					{
						// Wait wraps any task failure in an AggregateException, and that is what
						// the caller receives after it is traced.
						theClient.AddEvent(evt).Wait();
					}
					catch (Exception ex)
					{
						FTrace.On?.WriteLine("Exception: " + ex.ToString());
						throw;
					}
					FTrace.On?.WriteLine("Restoring sync context...");
				}
			}

			FTrace.On?.WriteLine("Complete");
		}

		public void Dispose()
		{
			FTrace.On?.WriteLine(FTrace.GetMethodName(MethodInfo.GetCurrentMethod()));

			FTrace.On?.WriteLine("Getting client...");
			// Better: Thread #1 and #2 calls dispose at the same time, but only a single will succeed
			ITelemetryClient theClient = Interlocked.Exchange(ref client, null);
			if (theClient != null)
			{
				FTrace.On?.WriteLine("Closing client...");

				FTrace.On?.WriteLine("Resetting sync context...");
				using (ResetSyncContext ctx = new ResetSyncContext())
				{
					try
					{
						FTrace.On?.WriteLine("Disposing...");
						theClient.Dispose();
					}
					catch (Exception ex)
					{
						FTrace.On?.WriteLine("Exception: " + ex.ToString());
						throw;
					}
					FTrace.On?.WriteLine("Restoring sync context...");
				}
			}

			FTrace.On?.WriteLine("Complete");
		}

		/// <summary>
		/// Development and DoNotSend share the development environment; QA and Production each get
		/// their own.
		/// </summary>
		private static TelemetryEnvironment GetEnvironment(InternalEnvironmentId envId)
		{
			switch (envId)
			{
			case InternalEnvironmentId.Development:
			case InternalEnvironmentId.DoNotSend:
				return new TelemetryDevelopment();

			case InternalEnvironmentId.QA:
				return new TelemetryQA();

			case InternalEnvironmentId.Production:
				return new TelemetryProduction();
			}

			// Any value outside the four cases, such as an integer cast to the enum, throws before
			// a client is built.
			FTrace.On?.WriteLine($"{nameof(envId)} is invalid ({envId})");
			throw new ArgumentException($"{nameof(envId)} is invalid ({envId})");
		}

		/// <summary>
		/// Set to null by Dispose; null marks the wrapper as disposed.
		/// </summary>
		private ITelemetryClient client;

		// If this flag is not set: Don't send events (devoffline)
		private bool sendEvents;
	};
}

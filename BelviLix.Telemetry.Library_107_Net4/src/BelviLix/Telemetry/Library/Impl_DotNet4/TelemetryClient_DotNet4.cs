/*
 * Wraps a numeric client id obtained from an ITelemetryManager object and forwards event and close
 * calls to that manager. Each operation runs its call on a thread-pool task and blocks the caller
 * until the task ends, waiting up to one day. Every call requests a fresh manager object from
 * Isolator_DotNet4.CreateInstance by assembly name and type name, so the only state kept between
 * calls is the id field. CreateClient has to succeed before an instance exists, and Dispose zeroes
 * the id atomically so that the close call is sent at most once.
 */
using Welvidor.BelviLix.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ItfDotNet4 = BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Library.Impl_DotNet4
{
    internal class TelemetryClient_DotNet4 : ItfDotNet4.IInternalTelemetryClient
    {
        /// <summary>
        /// Id handed out by the manager, where 0 means no client: the constructor refuses 0, and
        /// Close sets the field back to 0 once it has taken the id.
        /// </summary>
        private long telClientId;

        /// <summary>
        /// When no manager can be obtained or the manager returns id 0, this returns null instead
        /// of throwing, so callers must check the result.
        /// </summary>
        public static ItfDotNet4.IInternalTelemetryClient CreateClient(string clientId, string clientSecret,
            ItfDotNet4.InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"ClientId: ({clientId}), EnvId: {environmentId}, BufSize: {eventBufferSize}, Timeout: {eventBufferTimeoutSeconds}");

            MTrace.On?.WriteLine("Creating client...");
            var task = Task.Run(() =>
            {
                return CallCreateClient(clientId, clientSecret, environmentId, eventBufferSize, eventBufferTimeoutSeconds);
            });

            MTrace.On?.WriteLine("Waiting client...");
            // Wait returns after at most one day, but reading Result on the next line still blocks
            // until the task ends, and a fault inside CallCreateClient is thrown here as an
            // AggregateException.
            task.Wait(TimeSpan.FromDays(1));

            MTrace.On?.WriteLine("Getting client...");
            var telClientId = task.Result;
            if (telClientId == 0)
            {
                MTrace.On?.WriteLine("cannot create client");
                return null;
            }
            MTrace.On?.WriteLine($"TelClientId: {telClientId}");

            MTrace.On?.WriteLine("Creating internal client...");
            var newTelClient = new TelemetryClient_DotNet4(telClientId);

            MTrace.On?.WriteLine("Complete");
            return newTelClient;
        }

        public void Dispose()
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            Close(true);
            MTrace.On?.WriteLine("Complete");
        }

        public void AddEvent(string eventId, object data)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"Event: ({eventId}), Data: ({data?.GetType()})");

            // The data is flattened on the caller's thread before the task starts, so the manager
            // receives only strings; for example, new { Count = 3, Name = (string)null } becomes
            // Count → "3" and Name → null.
            Dictionary<string, string> dataDict = AsDictionary(data);
            MTrace.On?.WriteLine($"DataDict: {dataDict?.Count}");

            var task = Task.Run(() =>
            {
                CallAddEvent(telClientId, eventId, dataDict);
            });

            MTrace.On?.WriteLine("Waiting...");
            task.Wait(TimeSpan.FromDays(1));
 
            MTrace.On?.WriteLine("Complete");
        }

        /// <summary>
        /// Each public instance property (the default flags) becomes one entry keyed by its name,
        /// with its value's ToString. A null property value stays null rather than becoming an
        /// empty string, and a null obj gives null rather than an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> AsDictionary(object obj, BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.Instance)
        {
            if (obj == null)
            {
                return null;
            }

            return obj.GetType().GetProperties(bindingAttr)
                    .ToDictionary
                    (
                        propInfo => propInfo.Name,
                        propInfo => propInfo.GetValue(obj, null)?.ToString()
                    );
        }

        internal TelemetryClient_DotNet4(long telClientId)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"ClientId: {telClientId}");

            // Close uses 0 to mark a client as already closed, so an instance built with 0 would
            // look closed from the start.
            if (telClientId == 0)
            {
                MTrace.On?.WriteLine("telClientId is 0");
                throw new ArgumentException("telClientId is 0");
            }

            this.telClientId = telClientId;

            MTrace.On?.WriteLine("Complete");
        }

        private void Close(bool dispose)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"Dispose: {dispose}");

            // Exchange reads the id and zeroes it in one atomic step, so if Dispose runs twice or
            // on two threads at once, only one caller gets the nonzero id and sends the close
            // call.
            var telClientIdToClose = Interlocked.Exchange(ref this.telClientId, 0);
            MTrace.On?.WriteLine($"ClientId: {telClientIdToClose}");

            if (telClientIdToClose != 0)
            {
                MTrace.On?.WriteLine("Closing client...");
                var task = Task.Run(() =>
                {
                    // An exception from the close call is only traced, so Dispose does not throw
                    // when the remote close fails.
                    try
                    {
                        CallCloseClient(telClientIdToClose);
                    }
                    catch (Exception ex)
                    {
                        MTrace.On?.WriteLine("Exception: " + ex.ToString());
                    }
                });
                MTrace.On?.WriteLine("Waiting...");
                task.Wait(TimeSpan.FromDays(1));
            }
            MTrace.On?.WriteLine("Complete");
        }

        private static long CallCreateClient(string clientId, string clientSecret, ItfDotNet4.InternalEnvironmentId environmentId, int eventBufferSize, int eventBufferTimeoutSeconds)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"ClientId: ({clientId}), EnvId: {environmentId}, BufSize: {eventBufferSize}, Timeout: {eventBufferTimeoutSeconds}");

            MTrace.On?.WriteLine("Creating remote object...");
            // A new manager object is requested on every call. A null object, an object that is
            // not an ITelemetryManager, and a manager that returns 0 all yield 0, which
            // CreateClient treats as failure.
            var remoteObject = Isolator_DotNet4.CreateInstance(ItfDotNet4.AssemblyNames.AssemblyName_Entrypoint, "BelviLix.Telemetry.Entrypoint.DotNet4.Telemetry_DotNet4");
            if (remoteObject == null)
            {
                MTrace.On?.WriteLine("Cannot create remote object");
                return 0;
            }

            var telemetryManager = remoteObject as ItfDotNet4.ITelemetryManager;
            if (telemetryManager == null)
            {
                MTrace.On?.WriteLine("Remote object is invalid");
                return 0;
            }

            MTrace.On?.WriteLine("Calling remote object...");
            var telClientId = telemetryManager.CreateClient(clientId, clientSecret, environmentId, eventBufferSize, eventBufferTimeoutSeconds);
            if (telClientId == 0)
            {
                MTrace.On?.WriteLine("Call failed");
                return 0;
            }
            MTrace.On?.WriteLine($"TelClientId: {telClientId}");

            MTrace.On?.WriteLine("Complete");
            return telClientId;
        }

        private static void CallCloseClient(long telClientId)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"TelClientId: {telClientId}");

            MTrace.On?.WriteLine("Creating remote object...");
            // As in CallCreateClient, failing to get a manager ends the call with only a trace
            // line, so a close can be lost without any error reaching the caller.
            var remoteObject = Isolator_DotNet4.CreateInstance(ItfDotNet4.AssemblyNames.AssemblyName_Entrypoint, "BelviLix.Telemetry.Entrypoint.DotNet4.Telemetry_DotNet4");
            if (remoteObject == null)
            {
                MTrace.On?.WriteLine("Cannot create remote object");
                return;
            }

            var telemetryManager = remoteObject as ItfDotNet4.ITelemetryManager;
            if (telemetryManager == null)
            {
                MTrace.On?.WriteLine("Remote object is invalid");
                return;
            }

            MTrace.On?.WriteLine("Calling remote object...");
            telemetryManager.CloseClient(telClientId);

            MTrace.On?.WriteLine("Complete");
        }

        private static void CallAddEvent(long telClientId, string eventId, object data)
        {
            using var dmTrace = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod());
            MTrace.On?.WriteLine($"TelClientId: {telClientId}");

            MTrace.On?.WriteLine("Creating remote object...");
            // Same lookup as the other calls; if it fails, the event is dropped and only a trace
            // line records it.
            var remoteObject = Isolator_DotNet4.CreateInstance(ItfDotNet4.AssemblyNames.AssemblyName_Entrypoint, "BelviLix.Telemetry.Entrypoint.DotNet4.Telemetry_DotNet4");
            if (remoteObject == null)
            {
                MTrace.On?.WriteLine("Cannot create remote object");
                return;
            }

            var telemetryManager = remoteObject as ItfDotNet4.ITelemetryManager;
            if (telemetryManager == null)
            {
                MTrace.On?.WriteLine("Remote object is invalid");
                return;
            }

            MTrace.On?.WriteLine("Calling remote object...");
            // Here data is the string dictionary built by AsDictionary, passed as object, or null
            // when the caller passed null data.
            telemetryManager.AddEvent(telClientId, eventId, data);

            MTrace.On?.WriteLine("Complete");
        }
    }
}

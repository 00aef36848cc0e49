#pragma warning disable CS0618
using System;
using BelviLix.Telemetry.Client;
using Microsoft.Win32;

namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    public static class TelemetryClientFactory
    {
        public static ITelemetryClient Create(string clientId, string clientSecret, TelemetryEnvironment telemetryEnvironment, int eventBufferSize, int eventBufferTimeoutSeconds)
        {
            bool enabledInRegistry = IsTelemetryEnabledInRegistry();

            return TelemetryClient.Create(clientId, clientSecret, telemetryEnvironment, eventBufferSize, eventBufferTimeoutSeconds, enabledInRegistry);
        }

        [Obsolete("This uses hard-coded API endpoint values. Please use the new Create method with TelemetryEnvironment parameter instead.")]
        public static ITelemetryClient Create(string clientId, string clientSecret, TelemetrySettings telemetrySettings, int eventBufferSize, int eventBufferTimeoutInSeconds)
        {
            // Overwrites whatever Enabled value the caller set, and changes the caller's settings
            // object itself.
            telemetrySettings.Enabled = IsTelemetryEnabledInRegistry();
            return new TelemetryClient(clientId, clientSecret, telemetrySettings, eventBufferSize, eventBufferTimeoutInSeconds);
        }

        /// <summary>
        /// Telemetry defaults to on: a missing key or value, or any exception while reading or
        /// converting, returns true. It is off only for a stored number of zero or less, e.g. DWORD
        /// 0 or string "0", or for a binary value that is empty or starts with zero; a string such
        /// as "abc" fails conversion and counts as on.
        /// </summary>
        private static bool IsTelemetryEnabledInRegistry()
        {
            try
            {
                // No key or no value means telemetry has not been disabled.
                var enabled = Registry.GetValue(RegistryConstants.RegistryKey, RegistryConstants.TelemetryEnabledKey, null);
                if (enabled == null)
                {
                    return true;
                }

                // Handle values defined as a one-byte long binary value
                if (enabled is byte[] byteValue)
                {
                    // Only the first byte counts, e.g. {0x01, 0x00} enables and {0x00, 0x01}
                    // disables.
                    return byteValue.Length != 0 && byteValue[0] > 0;
                }

                // Handle actual non-binary values
                return Convert.ToInt32(enabled) > 0;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}

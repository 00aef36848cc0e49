/*
 * Builds telemetry events tagged with a hashed per-user id and extended with the operating system
 * name and version. Data comes either as a string dictionary or as any object whose public
 * instance properties become entries. Both paths copy it into a new object-valued dictionary, add
 * the OS entries through PopulateOsInformation, and wrap the result with the id. Each call reads
 * the user id from the registry again and runs a new WMI query.
 */
using System;
using BelviLix.Telemetry.Client;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    public static class TelemetryEventFactory
    {
        public static TelemetryEvent Create(string eventId, Dictionary<string, string> data)
        {
            // On first use GetHashedUserId stores a new GUID in the registry; only its SHA-256 hex
            // hash goes into the event.
            string userId = new UserId(RegistryConstants.RegistryKey).GetHashedUserId();
               
            // Copying leaves the caller's dictionary unchanged when the OS entries are added; null
            // data throws here.
            Dictionary<string, object> dataDictionary = data.ToDictionary(pair => pair.Key, 
                                                                             pair => (object)pair.Value) ;

            PopulateOsInformation(dataDictionary);

            return new TelemetryEvent
            {
                Id = eventId,
                UserId = userId,
                Data = dataDictionary
            };
        }

        public static TelemetryEvent Create(string eventId, object data)
        {
            string userId = new UserId(RegistryConstants.RegistryKey).GetHashedUserId();

            // Property names become keys; null data throws inside AsDictionary.
            Dictionary<string, object> dataDictionary = data.AsDictionary(BindingFlags.Instance | BindingFlags.Public);

            PopulateOsInformation(dataDictionary);

            return new TelemetryEvent
            {
                Id = eventId,
                UserId = userId,
                Data = dataDictionary
            };
        }

        private static void PopulateOsInformation(Dictionary<string, Object> dataDictionary)
        {
            var systemVersion = new SystemVersionWMI();
            // Indexer assignment overwrites any caller entry with these keys instead of throwing;
            // a failed WMI query stores empty strings.
            dataDictionary["MagiTelemetryClientInternal_OSName"] = systemVersion.Name;
            dataDictionary["MagiTelemetryClientInternal_OSVersion"] = systemVersion.Version;
        }
    }
}

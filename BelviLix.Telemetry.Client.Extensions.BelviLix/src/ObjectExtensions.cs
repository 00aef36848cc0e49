/*
 * Turns an object's readable properties into a dictionary of property name to current value by
 * reflection, so any object can be used as telemetry event data.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace BelviLix.Telemetry.Client.Extensions.BelviLix
{
    internal static class ObjectExtensions
    {
        public static Dictionary<string, object> AsDictionary(this object source, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public)
        {
            // A property that takes index arguments would make GetValue throw here, and a null
            // source throws at GetType.
            return source.GetType().GetProperties(bindingAttr).ToDictionary
            (
                propInfo => propInfo.Name,
                propInfo => propInfo.GetValue(source, null)
            );
        }
    }
}

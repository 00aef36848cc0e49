/*
 * Holds the library's single, optional trace sink and formats method names for trace lines.
 * Callers write through On with ?., so nothing is written until a writer is set. Volatile access
 * lets a writer set on one thread be seen by the others.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using BelviLix.Telemetry.Interfaces;

namespace BelviLix.Telemetry.Entrypoint.Impl
{
	// Wrapper class for function traces: Outputs a string line to an arbitrary defined debug output
	internal static class FTrace
	{
		public static ITraceWriter On
		{
			get { return Volatile.Read(ref traceWriter); }
		}

		public static void SetTraceWriter(ITraceWriter writer)
		{
			Volatile.Write(ref traceWriter, writer);
		}

		/// <summary>
		/// Builds "Type.Method" from ReflectedType and Name and puts Unknown in place of any
		/// missing part; a null method gives "Unknown.Unknown".
		/// </summary>
		public static string GetMethodName(MethodBase method)
		{
			if (method == null)
			{
				return "Unknown.Unknown";
			}

			string typeName = null;

			System.Type ty = method.ReflectedType;
			if (ty != null)
			{
				typeName = ty.Name;
			}

			string methodName = method.Name;

			StringBuilder sb = new StringBuilder();

			sb.Append(!string.IsNullOrEmpty(typeName) ? typeName : "Unknown");
			sb.Append(".");
			sb.Append(!string.IsNullOrEmpty(methodName) ? methodName : "Unknown");

			return sb.ToString();
		}

		private static ITraceWriter traceWriter = null;
	}
}

/*
 * Helpers that report the current app domain and check where a call runs; a failed check throws
 * InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Threading;

namespace BelviLix.Telemetry.Entrypoint.Impl
{
	internal static class SystemTools
	{
		public static string GetAppDomainName()
		{
			AppDomain ad = AppDomain.CurrentDomain;

			return $"{ad?.FriendlyName}/{ad?.Id}";
		}

		/// <summary>
		/// Traces the assembly location and domain, then throws only in the default app domain; a
		/// null current domain passes the check.
		/// </summary>
		public static void CheckNonDefaultAppDomain()
		{
			string asmLoc = Assembly.GetExecutingAssembly().Location;

			FTrace.On?.WriteLine("Location: (" + asmLoc + ")");
			FTrace.On?.WriteLine("AppDomain: (" + GetAppDomainName() + ")");

			AppDomain ad = AppDomain.CurrentDomain;
			if (ad == null)
			{
				return;
			}

			if (ad.IsDefaultAppDomain())
			{
				throw new InvalidOperationException("This function must not be called in the default appdomain");
			}
		}

		public static void CheckThreadPoolThread()
		{
			if (!Thread.CurrentThread.IsThreadPoolThread)
			{
				throw new InvalidOperationException("This method must run on a thread pool thread");
			}
		}
	}
}

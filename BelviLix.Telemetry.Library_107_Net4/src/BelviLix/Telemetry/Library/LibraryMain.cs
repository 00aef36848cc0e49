namespace BelviLix.Telemetry.Library
{
	using System;
	using System.IO;
	using System.Reflection;
	using Welvidor.BelviLix.Diagnostics;
	using BelviLix.Telemetry.Library.Impl_DotNet4;
	using BelviLix.Telemetry.Interfaces;


	/// <summary>
	/// Class for libary initialization
	/// </summary>
	public static class LibraryMain
	{
		/// <summary>
		/// Initializes the library
		/// </summary>
		public static void Init()
		{
			// initDone is read and set under initLock, so concurrent callers create at most one
			// isolator.
			lock (initLock)
			{
				if (initDone)
				{
					using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
					{
						MTrace.On?.WriteLine("Location: (" + Assembly.GetExecutingAssembly().Location + ")");
						MTrace.On?.WriteLine("Already initialized");
						return;
					}
				}

				// Tracing starts before the first trace call, so the initialization itself is
				// logged when enabled.
				InitTracing();

				using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
				{
					string asmLocation = Assembly.GetExecutingAssembly().Location;
					string dllDir = Path.GetDirectoryName(asmLocation);
					string libDir = Path.Combine(dllDir, Directories.LibraryDir);

					MTrace.On?.WriteLine("Location: (" + dllDir + ")");
					MTrace.On?.WriteLine("Library: (" + libDir + ")");

					MTrace.On?.WriteLine("Initializing library (.NET 4)");
					// initDone is set only after this returns. If it throws, a later Init runs
					// again, and its InitTracing call returns false while the first trace file is
					// still open.
					Isolator_DotNet4.Init(libDir);

					initDone = true;

					MTrace.On?.WriteLine("Complete");
				}
			}
		}

		/// <summary>
		/// Initialize tracing if it is enableb in a file
		/// </summary>
		private static void InitTracing()
		{
			// Check if tracing is enabled the mctelemetry.trace_enable file
			if (!IsTracingEnabled())
			{
				return;
			}

			MTrace.Init(TraceControl.GetTraceFileName(traceSubDir, traceFileNameBase));
		}

		/// <summary>
		/// Check if tracing is enabled in the 'mctelemetry.trace_enable' file
		/// </summary>
		private static bool IsTracingEnabled()
		{
			// Passing false avoids creating the folder just to look for the marker file.
			string traceDirLocation = TraceControl.GetTraceDirName(traceSubDir, false);
			if (string.IsNullOrEmpty(traceDirLocation))
			{
				return false;
			}

			try
			{
				// Only the existence of the marker file matters. Its contents are not read.
				if (!File.Exists(Path.Combine(traceDirLocation, "mctelemetry.trace_enable")))
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Lock for the initialization
		/// </summary>
		private static object initLock = new object();

		/// <summary>
		/// Has the initialization already been done
		/// </summary>
		private static bool initDone = false;

		/// <summary>
		/// Tracing subdir in LocalAppdata
		/// </summary>
		private static readonly string traceSubDir = @"Welvidor Oy\BelviLix-RS\MCTelemetry";

		/// <summary>
		/// File base name in case tracing is enabled
		/// </summary>
		private static readonly string traceFileNameBase = "mctelemetry";
	}
}

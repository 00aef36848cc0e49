namespace Welvidor.BelviLix.Diagnostics
{
	using System;
	using System.IO;

	/// <summary>
	/// Static helper methods
	/// </summary>
	static class TraceControl
	{
		/// <summary>
		/// Get the trace file name to use, based on the common trace settings
		/// </summary>
		/// <param name="appDataDir">Application Local AppDataDir name, where you want the file to go, does not end with '\'</param>
		/// <param name="traceFilePrefix">Preferred text for the beginning of the trace text file</param>
		public static string GetTraceFileName(string appDataDir, string traceFilePrefix)
		{
			if (string.IsNullOrEmpty(traceFilePrefix))
			{
				traceFilePrefix = "trace";
			}

			// The directory is created if it is missing. GetTraceDirName throws on empty input
			// rather than returning null.
			string traceDirLocation = GetTraceDirName(appDataDir, ensureDirExists: true);
			if (string.IsNullOrEmpty(traceDirLocation))
			{
				return null;
			}

			DateTime now = DateTime.Now;
			// The name has the form "prefix_YYYY-MM-DD_HH-mm-ss.txt" with zero padding. Two
			// sessions started in the same second get the same name, and Init appends to that
			// file.
			string traceFileName = $"{traceFilePrefix}_{now.Year.ToString("D4")}-{now.Month.ToString("D2")}-{now.Day.ToString("D2")}_{now.Hour.ToString("D2")}-{now.Minute.ToString("D2")}-{now.Second.ToString("D2")}.txt";

			string traceFile = Path.Combine(traceDirLocation, traceFileName);

			return traceFile;
		}

		/// <summary>
		/// Get the trace file directory to use, which is just a subdirectory under LocalAppData, based on the input
		/// </summary>
		/// <param name="appDataDir">Application Local AppDataDir name, where you want the file to go, does not end with '\'</param>
		/// <param name="ensureDirExists">If true, then the directory is created if it does not exists. False, then not</param>
		public static string GetTraceDirName(string appDataDir, bool ensureDirExists)
		{
			if (string.IsNullOrEmpty(appDataDir))
			{
				throw new ArgumentException("appDataDir is null or empty");
			}

			// appDataDir is taken relative to LocalApplicationData. A rooted appDataDir makes
			// Path.Combine drop the local data folder.
			string mainTraceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appDataDir);

			if (ensureDirExists)
			{
				if (!Directory.Exists(mainTraceDir))
				{
					// Creation failures are ignored. The caller then gets a path that may not
					// exist, and opening a file there fails later.
					try
					{
						Directory.CreateDirectory(mainTraceDir);
					}
					catch (Exception)
					{

					}
				}
			}

			return mainTraceDir;
		}
	}
}

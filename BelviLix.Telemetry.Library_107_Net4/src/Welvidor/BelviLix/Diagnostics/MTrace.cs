namespace Welvidor.BelviLix.Diagnostics
{
	using System;
	using System.IO;
	using System.Text;
	using System.Reflection;
	using System.Threading;

	/// <summary>
	/// Static methods for debug tracing. The Init() must be called before the class can be used.
	/// </summary>
	/// <remarks>
	/// This class is thread-safe
	/// </remarks>
	internal class MTrace
	{
		/// <summary>
		/// Get or set how many spaces will be written in the log line for each indent level.
		/// </summary>
		public static int IndentStep { get { lock (sm_Lock) { return sm_IndentStep; } } set { lock (sm_Lock) { sm_IndentStep = value; } } }

		/// <summary>
		/// Check if the library is switched on.
		/// </summary>
		/// <remarks>
		/// null=Turned off, non-null=Turned on
		/// </remarks> 
		public static MTraceWriter On { get { return Volatile.Read(ref sm_Writer); } }

		/// <summary>
		/// Initialize the debug trace library.
		/// </summary>
		/// <param name="fileName">Trace log file name</param>
		/// <remarks>
		/// The Init() must be called once, and only once before a Trace operation will be done.
		/// </remarks> 
		public static bool Init(String fileName)
		{
			if (fileName == null)
			{
				return false;
			}

			if (fileName.Length == 0)
			{
				return false;
			}

			lock (sm_Lock)
			{
				// A second Init while a session is open returns false and keeps the current file.
				// Close must run first to switch to another file.
				if (sm_Init == true || sm_OutputFile != null)
				{
					return false;
				}

				try
				{
					// Append mode keeps any earlier lines in an existing file. An open failure
					// throws and is caught below, so Init returns false and tracing stays off.
					sm_OutputFile = new StreamWriter(fileName, append: true);
					if (sm_OutputFile == null)
					{
						return false;
					}

					// Every line is flushed as it is written, so the log is complete up to the
					// last call even if the process ends without Close.
					sm_OutputFile.AutoFlush = true;
					// The writer is published only after the file is open, so a caller that sees
					// On as non-null has an open file behind it until Close.
					Volatile.Write(ref sm_Writer, new MTraceWriter());
					sm_Init = true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Closes a tracing session
		/// </summary>
		/// <remarks>
		/// After the Close() operation all calls to the trace library will silently be discarded
		/// until the Init() method is called again.
		/// </remarks> 
		public static void Close()
		{
			lock (sm_Lock)
			{
				// On is cleared before the file is closed, so callers that use On?. stop reaching
				// the writer before the stream goes away.
				Volatile.Write(ref sm_Writer, null);

				if (sm_OutputFile != null)
				{
					sm_OutputFile.Close();
					sm_OutputFile = null;
				}

				sm_Init = false;
			}

			return;
		}

		/// <summary>
		/// Writes a trace log line
		/// </summary>
		/// <param name="msg">Trace message to write</param>
		/// <remarks>
		/// Silently discards all calls if the Init() function has not been called before it
		/// </remarks>
		public static void WriteLine(
			String msg)
		{
			if (msg == null)
			{
				return;
			}

			lock (sm_Lock)
			{
				WriteLineInternal(msg);
			}

			return;
		}

		/// <summary>
		/// Writes a formatted trace log line
		/// </summary>
		/// <param name="format">Formatted string. Uses .Net formatting syntax</param>
		/// <param name="args">Input variables needed in the formatted string</param>
		/// <remarks>
		/// Silently discards all calls if the Init() function has not been called before it
		/// </remarks>
		public static void WriteLine(
			String format,
			params object[] args)
		{
			if (format == null)
			{
				return;
			}

			lock (sm_Lock)
			{
				// String.Format runs inside the lock. A format string that does not match args
				// throws to the caller.
				WriteLineInternal(String.Format(format, args));
			}

			return;
		}

		/// <summary>
		/// Indent all future log lines from the point of this operation
		/// </summary>
		/// <param name="funcName">Log for a function call in the code, called at the start of the function</param>
		/// <remarks>
		/// Silently discards all calls if the Init() function has not been called before it
		/// </remarks>
		public static void WriteFuncStart(
			String funcName)
		{
			if (funcName == null)
			{
				return;
			}

			lock (sm_Lock)
			{
				// The start line is written at the old indent and the indent grows afterwards, so
				// the opening line lines up with the closing one. With step 2: "{ A" at 0, inner
				// lines at 2, "} A" at 0.
				WriteLineInternal("{ " + funcName);
				sm_CurrentIndent += sm_IndentStep;
				// A negative IndentStep could push the indent below zero. It is clamped so
				// WriteLineInternal never gets a negative count.
				if (sm_CurrentIndent < 0)
				{
					sm_CurrentIndent = 0;
				}
			}

			return;
		}

		/// <summary>
		/// Remove the last indentation of log lines
		/// </summary>
		/// <param name="funcName">Log for a function call in the code, called at the end of the function</param>
		/// <remarks>
		/// Silently discards all calls if the Init() function has not been called before it
		/// </remarks>
		public static void WriteFuncEnd(
			String funcName)
		{
			if (funcName == null)
			{
				return;
			}

			lock (sm_Lock)
			{
				// The indent is reduced before writing so the end line matches its start line. An
				// unmatched end stays at zero rather than going negative.
				sm_CurrentIndent -= sm_IndentStep;
				if (sm_CurrentIndent < 0)
				{
					sm_CurrentIndent = 0;
				}

				WriteLineInternal("} " + funcName);
			}
		}

		/// <summary>
		/// Get the class name and function name as a single string, so it can be given to WriteFuncStart()
		/// </summary>
		/// <param name="method">Method as obtained from 'MethodBase.GetCurrentMethod()'</param>
		public static string GetMethodName(MethodBase method)
		{
			string className = null;
			if (method == null)
			{
				return "Unknown.Unknown";
			}

			// ReflectedType can be null, and "Unknown" is used in its place.
			Type cla = method.ReflectedType;
			if (cla != null)
			{
				className = cla.Name;
			}

			string methodName = method.Name;

			StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(!string.IsNullOrEmpty(className) ? className : "Unknown");
			sb.Append(".");
			sb.Append(!string.IsNullOrEmpty(methodName) ? methodName : "Unknown");

			return sb.ToString();
		}

		/// <summary>
		/// Get a string but not null, but literally "null"-string, if the input value is null
		/// </summary>
		/// <returns>If 'value' is not null, it is returned as such. Otherwise the 'null'-string is returned</returns>
		/// <param name="value">Input string</param>
		public static string NeverNull(string value)
		{
			if (value == null)
			{
				return "null";
			}

			return value;
		}

		/// <summary>
		/// Write a single line to the log file
		/// </summary>
		/// <param name="msg">Log line to write</param>
		/// <remarks>
		/// Prefixes it with the time and indentation spaces
		/// </remarks>
		private static void WriteLineInternal(
			String msg)
		{
			// Callers hold sm_Lock, and the shared sm_sbHelper relies on that.
			if (sm_OutputFile == null)
			{
				return;
			}

			// Line layout is the local time from DateTime.Now.ToString(), a tab, sm_CurrentIndent
			// spaces, then the message. At indent 4 that is "<time>\t    msg".
			sm_sbHelper.Remove(0, sm_sbHelper.Length);
			sm_sbHelper.Append(DateTime.Now.ToString());
			sm_sbHelper.Append("\t");

			if (sm_CurrentIndent > 0)
			{
				sm_sbHelper.Append(' ', sm_CurrentIndent);
			}

			sm_sbHelper.Append(msg);

			// Write failures are swallowed so tracing never throws into the traced code.
			try
			{
				sm_OutputFile.WriteLine(sm_sbHelper.ToString());
			}
			catch (Exception)
			{
				return;
			}
		}

		/// <summary>
		/// Class that does the actual logging
		/// </summary>
		internal class MTraceWriter
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public MTraceWriter()
			{
			}

			/// <summary>
			/// Write a single line to the trace log
			/// </summary>
			/// <param name="msg">Message to write</param>
			public void WriteLine(string msg)
			{
				MTrace.WriteLine(msg);
			}

			/// <summary>
			/// Write a single formatted line to the trace log
			/// </summary>
			/// <param name="format">Message format. Uses .Net formatting syntax</param>
			/// <param name="args">Arguments used in the format string</param>
			public void WriteLine(string format, params object[] args)
			{
				MTrace.WriteLine(format, args);
			}

			/// <summary>
			/// Write a single line at the start of the function and indent all following trace logs
			/// </summary>
			/// <param name="funcName">Trace message to write</param>
			public void WriteFuncStart(string funcName)
			{
				MTrace.WriteFuncStart(funcName);
			}

			/// <summary>
			/// Write a single line at the end of the function and remove indentation of all following trace logs
			/// </summary>
			/// <param name="funcName">Trace message to write</param>
			public void WriteFuncEnd(string funcName)
			{
				MTrace.WriteFuncEnd(funcName);
			}

			/// <summary>
			/// Get a tracer that is a .Net Disposable object, that will end with a 'WriteFuncEnd' call
			/// </summary>
			/// <remarks>
			/// If one uses a 'using' statement for the returned object, the tracer will be a good single line when the call ends
			/// </remarks>
			/// <param name="funcName">Name of the function to trace</param>
			public MTraceFunc GetTraceFunc(string funcName)
			{
				return new MTraceFunc(funcName);
			}

			/// <summary>
			/// Get a tracer that is a .Net Disposable object, that will end with a 'WriteFuncEnd' call
			/// </summary>
			/// <remarks>
			/// If one uses a 'using' statement for the returned object, the tracer will be a good single line when the call ends
			/// </remarks>
			/// <param name="method">
			/// Name of the function to trace, as obtained like this: MethodBase.GetCurrentMethod()
			/// </param>
			public MTraceFunc GetTraceFunc(MethodBase method)
			{
				return new MTraceFunc(method);
			}
		}

		/// <summary>
		/// Has the class been initialized
		/// </summary>
		private static bool sm_Init = false;

		/// <summary>
		/// The log file
		/// </summary>
		private static StreamWriter sm_OutputFile = null;

		/// <summary>
		/// Current indentation level
		/// </summary>
		private static int sm_CurrentIndent = 0;

		/// <summary>
		/// How many spaces for each indentation step
		/// </summary>
		private static int sm_IndentStep = 2;

		/// <summary>
		/// Trace synchronization object
		/// </summary>
		private static object sm_Lock = new object();

		/// <summary>
		/// Trace writer object
		/// </summary>
		private static MTraceWriter sm_Writer = null;

		/// <summary>
		/// Helper string holder, so trace lines don't allocate memory
		/// </summary>
		private static StringBuilder sm_sbHelper = new StringBuilder();
	}

	/// <summary>
	/// Class used for the "using" disposable way of calling 'WriteFuncStart' and 'WriteFuncEnd'
	/// </summary>
	/// <remarks>
	/// One does not create this class directly
	/// </remarks>
	internal class MTraceFunc : IDisposable
	{
		/// <summary>
		/// Trace function call name
		/// </summary>
		private string m_funcName;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="funcName">Name of the function the call name</param>
		public MTraceFunc(string funcName)
		{
			// The start line is written on construction and Dispose writes the matching end, so a
			// using block brackets the traced code.
			m_funcName = funcName;
			MTrace.WriteFuncStart(m_funcName);
		}

		/// <summary>
		/// Constructor that takes the function name from the method
		/// </summary>
		/// <param name="method">
		/// Method as obtained from 'MethodBase.GetCurrentMethod()'
		/// </param>
		public MTraceFunc(MethodBase method)
		{
			m_funcName = MTrace.GetMethodName(method);
			MTrace.WriteFuncStart(m_funcName);
		}

		/// <summary>
		/// .Net Disposable implementation
		/// </summary>
		public void Dispose()
		{
			MTrace.WriteFuncEnd(m_funcName);
		}
	}
}

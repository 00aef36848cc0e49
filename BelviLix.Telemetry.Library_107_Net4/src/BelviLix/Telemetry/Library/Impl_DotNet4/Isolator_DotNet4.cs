namespace BelviLix.Telemetry.Library.Impl_DotNet4
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Remoting.Lifetime;
	using System.Runtime.Remoting;
	using Welvidor.BelviLix.Diagnostics;
	using BelviLix.Telemetry.Interfaces;

	/// <summary>
	/// Class used for creating other objects of other .Net versions using Appdomain and Remoting
	/// </summary>
	internal class Isolator_DotNet4
	{
		private static Isolator_DotNet4 instance;

		/// <summary>
		/// Library directory
		/// </summary>
		private string libDir;

		/// <summary>
		/// The isolated application domain
		/// </summary>
		private AppDomain appDomain;

		/// <summary>
		/// Trace writer passed to the isolated application domain
		/// </summary>
		private TraceWriter traceWriter;

		/// <summary>
		/// Initialize the class. Has to be called before one can create other classes
		/// </summary>
		/// <param name="libDir">Library directory</param>
		public static void Init(string libDir)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				// Only the first libDir is used, and later calls with another directory are
				// ignored. There is no lock here; LibraryMain.Init calls this under its own lock.
				if (instance == null)
				{
					MTrace.On?.WriteLine("Creating isolator...");
					instance = new Isolator_DotNet4(libDir);
				}

				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Create an object of the specified type in the isolated environment
		/// </summary>
		/// <param name="asmName">Assembly, file name only, not directory of any kind</param>
		/// <param name="typeName">Type (class) name including possibly also namespace</param>
		public static object CreateInstance(string asmName, string typeName)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				if (instance == null)
				{
					MTrace.On?.WriteLine("Instance is not initialized");
					throw new InvalidOperationException("Instance is not initialized");
				}

				MTrace.On?.WriteLine("Creating object...");
				var ret = instance.CreateObject(asmName, typeName);

				MTrace.On?.WriteLine("Complete");
				return ret;
			}
		}

		private object CreateObject(string asmName, string typeName)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				if (string.IsNullOrEmpty(asmName))
				{
					MTrace.On?.WriteLine("asmName is null or empty");
					throw new ArgumentException("asmName is null or empty");
				}

				if (string.IsNullOrEmpty(typeName))
				{
					MTrace.On?.WriteLine("typeName is null or empty");
					throw new ArgumentException("typeName is null or empty");
				}

				MTrace.On?.WriteLine("AsmName: (" + asmName + "), TypeName: (" + typeName + ")");
				MTrace.On?.WriteLine("Creating object...");
				// The assembly is probed from the domain's ApplicationBase, which is libDir.
				var ret = appDomain.CreateInstanceAndUnwrap(asmName, typeName);
				MTrace.On?.WriteLine("Object created: " + (ret != null));

				MTrace.On?.WriteLine("Complete");
				return ret;
			}
		}

		/// <summary>
		/// Construct the class
		/// </summary>
		/// <param name="libDir">Library directory</param>
		internal Isolator_DotNet4(string libDir)
		{
			using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
			{
				if (string.IsNullOrEmpty(libDir))
				{
					MTrace.On?.WriteLine("libDir is null or empty");
					throw new ArgumentException("libDir is null or empty");
				}

				MTrace.On?.WriteLine("LibDir: " + libDir);
				this.libDir = libDir;

				// This is registered before the domain is created, so that types coming back from
				// it resolve to the interfaces assembly already loaded here. Otherwise casts such
				// as the ITraceUser one below would fail.
				AppDomain.CurrentDomain.AssemblyResolve += AsmResolveHandler;

				MTrace.On?.WriteLine("Creating appdomain setup...");
				AppDomainSetup ads = new AppDomainSetup();
				// ApplicationBase makes the new domain load its assemblies from libDir rather than
				// from the host's folder.
				ads.ApplicationBase = libDir;

				// The config file is optional, and without it the domain starts with no explicit
				// configuration file.
				string cfgFile = GetAppDomainConfigFile(libDir);
				if (!string.IsNullOrEmpty(cfgFile))
				{
					MTrace.On?.WriteLine("CfgFile: (" + cfgFile + ")");
					ads.ConfigurationFile = cfgFile;
				}

				MTrace.On?.WriteLine("Creating appdomain...");
				appDomain = AppDomain.CreateDomain("BelviLix-Telemetry-Library-AppDomain", null, ads);

				MTrace.On?.WriteLine("Creating trace client...");
				// A missing or unusable trace client is only logged. The isolator is still built,
				// without tracing from the isolated domain.
				var trClientObj = CreateObject(AssemblyNames.AssemblyName_Entrypoint, "BelviLix.Telemetry.Entrypoint.DotNet4.Telemetry_DotNet4_SetTraceWriter");
				if (trClientObj == null)
				{
					MTrace.On?.WriteLine("Cannot create trace client");
				}
				else
				{
					// This cast depends on AsmResolveHandler mapping the interfaces assembly to
					// this domain's copy.
					ITraceUser traceUser = trClientObj as ITraceUser;
					if(traceUser == null)
					{
						MTrace.On?.WriteLine("Trace client is invalid (no ITraceUser)");
					}
					else
					{
						MTrace.On?.WriteLine("Passing trace writer...");
						traceWriter = new TraceWriter();
						traceUser.SetTraceWriter(traceWriter);

						MTrace.On?.WriteLine("Registering sponsor...");
						// traceWriter lives in this domain and is called from the isolated one.
						// Without a sponsor its remoting lease would expire and later calls from
						// the other domain would fail.
						ILease lease = RemotingServices.GetLifetimeService(traceWriter) as ILease;
						if (lease == null)
						{
							MTrace.On?.WriteLine("Cannot get ILease");
						}
						else
						{
							// traceWriter sponsors itself, so Renewal is asked each time the lease
							// runs out.
							lease.Register(traceWriter);
						}
					}
				}

				MTrace.On?.WriteLine("Complete");
			}
		}

		/// <summary>
		/// Get the path of the AppDomain app config file
		/// </summary>
		/// <remarks>
		/// Returns null if not such file exists, 
		/// </remarks>
		private string GetAppDomainConfigFile(string libDir)
		{
			if (string.IsNullOrEmpty(libDir))
			{
				return null;
			}

			string fileName = Path.Combine(libDir, Files.AppDomainConfigFile);

			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}

			if (!File.Exists(fileName))
			{
				return null;
			}

			return fileName;
		}

		/// <summary>
		/// Handle assembly load failure
		/// </summary>
		/// <remarks>
		/// Make sure that the interfaces library gets resolved to the assembly already loaded in this domain
		/// </remarks>
		private Assembly AsmResolveHandler(object sender, ResolveEventArgs args)
		{
			if (args == null)
			{
				return null;
			}

			if (string.IsNullOrEmpty(args.Name))
			{
				return null;
			}

			var ifAsm = GetInterfacesAssembly();
			// Only an exact full-name match is resolved. Any other assembly returns null and the
			// normal load failure follows.
			if (args.Name == ifAsm?.FullName)
			{
				using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
				{
					MTrace.On?.WriteLine("Resolving interfaces assembly");
					return ifAsm;
				}
			}

			return null;
		}

		/// <summary>
		/// Get the assembly that holds the interfaces
		/// </summary>
		private Assembly GetInterfacesAssembly()
		{
			return typeof(ITraceUser).Assembly;
		}

		/// <summary>
		/// Call the trace in this process from the isolated process
		/// </summary>
		internal class TraceWriter : MarshalByRefObject, ISponsor, ITraceWriter
		{
			/// <summary>
			/// .Net inheritance implementation
			/// </summary>
			public void WriteLine(string message)
			{
				MTrace.On?.WriteLine(message);
			}

			/// <summary>
			/// .Net inheritance implementation
			/// </summary>
			public TimeSpan Renewal(ILease lease)
			{
				using (var fn = MTrace.On?.GetTraceFunc(MethodBase.GetCurrentMethod()))
				{
					MTrace.On?.WriteLine("Extending lease...");
					// Each renewal grants one more minute.
					return TimeSpan.FromMinutes(1);
				}
			}
		}
	}
}

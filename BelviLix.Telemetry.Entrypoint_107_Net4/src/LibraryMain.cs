using BelviLix.Telemetry.Entrypoint.Impl;

namespace BelviLix.Telemetry.Entrypoint
{
	public class LibraryMain
	{
		// This is a dummy class. It is used to trick ILMerge to open the main assembly of the entire BelviLix telemetry library
	}
}

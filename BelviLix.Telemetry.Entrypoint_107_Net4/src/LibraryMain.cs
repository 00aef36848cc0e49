using BelviLix.Telemetry.Entrypoint.Impl;

namespace BelviLix.Telemetry.Entrypoint
{
	/// <summary>
	/// Has no members; the existing comment gives its only purpose, so it needs nothing added.
	/// </summary>
	public class LibraryMain
	{
		// This is a dummy class. It is used to trick ILMerge to open the main assembly of the entire BelviLix telemetry library
	}
}

using System;
using BelviLix.Telemetry.Library;

/// <summary>
/// A host program's part: makes one Library client, adds two events and closes it.
/// Example.exe environment clientId clientSecret, where environment is an EnvironmentId name.
/// </summary>
internal class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("Usage: Example.exe <Development|QA|Production|DoNotSend> <clientId> <clientSecret>");
            return 2;
        }

        Console.WriteLine("LibraryMain.Init");
        LibraryMain.Init();

        // A name that is no EnvironmentId stays Unknown, which the Library refuses.
        Enum.TryParse(args[0], out EnvironmentId environment);
        Console.WriteLine($"TelemetryClient.Create: {environment}");
        var telemetry = new TelemetryClientHolder { Client = TelemetryClient.Create(args[1], args[2], environment, 10, 30) };
        if (telemetry.Client == null)
        {
            Console.WriteLine("The Entrypoint could not make a client");
            return 1;
        }

        Console.WriteLine("AddEvent: ExampleStarted");
        telemetry.Client.AddEvent("ExampleStarted", new { Name = "Example", Number = 1 });
        Console.WriteLine("AddEvent: ExampleStopped");
        telemetry.Client.AddEvent("ExampleStopped", new { Name = "Example", Number = 2 });

        Console.WriteLine("Close");
        telemetry.Client.Close();
        Console.WriteLine("Done");
        return 0;
    }
}

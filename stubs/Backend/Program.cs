// Starts the stand-in content server: dotnet run --project stubs/Backend -- [--port 5080] [--delay SECONDS]
using System;
using System.Threading;
using Backend;

int port = 5080;
double delay = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--delay") delay = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
}
using var server = new ContentServer(port) { Delay = TimeSpan.FromSeconds(delay) };
Console.WriteLine($"Content server on {server.Url}");
Thread.Sleep(Timeout.Infinite);

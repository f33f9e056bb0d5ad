// Starts the API stand-in: dotnet run --project stubs/ApiServer [port] [data file]
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8787;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");

            using var server = new StubApiServer(port, dataFile);
            server.Start();
            Console.WriteLine($"API stand-in listening on http://127.0.0.1:{port}/ (data: {dataFile}); Ctrl+C stops it.");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}

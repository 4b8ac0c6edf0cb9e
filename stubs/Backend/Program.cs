// Stand-in for the app's back-end service, which this machine cannot have. Started with
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--seed path/to/seed.json]
// it serves the app's requests from the data in memory (seed.json beside it) until stopped.
var options = new ConfigurationBuilder().AddEnvironmentVariables("ASPNETCORE_").AddCommandLine(args).Build();
using var server = Backend.Server.Start(options["urls"] ?? "http://127.0.0.1:5080", options["seed"]);
Console.WriteLine($"Back-end stand-in listening on {server.Address}");
server.App.WaitForShutdown();

// Stand-in for the shop's FTP server: dotnet run --project stubs/FtpServer -- FOLDER PORT USER PASSWORD
using DalteVia.Stubs.FtpServer;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: FtpServer FOLDER PORT USER PASSWORD");
    return 2;
}

await using var server = await LocalFtpServer.StartAsync(args[0], int.Parse(args[1]), args[2], args[3]);
Console.WriteLine($"Serving {Path.GetFullPath(args[0])} on ftp://127.0.0.1:{args[1]} until Ctrl+C");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
await stopped.Task;
return 0;

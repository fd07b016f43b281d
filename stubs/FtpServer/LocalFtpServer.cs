// Stand-in for the shop's FTP server, for tries and tests: serves one folder on 127.0.0.1 with one
// user and password, on the FubarDev.FtpServer packages.
using System.Security.Claims;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace DalteVia.Stubs.FtpServer;

public sealed class LocalFtpServer : IAsyncDisposable
{
    private readonly ServiceProvider _services;
    private readonly IFtpServerHost _host;

    private LocalFtpServer(ServiceProvider services)
    {
        _services = services;
        _host = services.GetRequiredService<IFtpServerHost>();
    }

    public static async Task<LocalFtpServer> StartAsync(string folder, int port, string user, string password)
    {
        var services = new ServiceCollection()
            .Configure<DotNetFileSystemOptions>(options => options.RootPath = Path.GetFullPath(folder))
            .Configure<FtpServerOptions>(options =>
            {
                options.ServerAddress = "127.0.0.1";
                options.Port = port;
            })
            .AddSingleton<IMembershipProvider>(new SingleUserMembershipProvider(user, password))
            .AddFtpServer(builder => builder.UseDotNetFileSystem())
            .BuildServiceProvider();
        var server = new LocalFtpServer(services);
        await server._host.StartAsync(CancellationToken.None);
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _host.StopAsync(CancellationToken.None);
        await _services.DisposeAsync();
    }

    private sealed class SingleUserMembershipProvider(string expectedUser, string expectedPassword) : IMembershipProvider
    {
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password) =>
            Task.FromResult(username == expectedUser && password == expectedPassword
                ? new MemberValidationResult(
                    MemberValidationStatus.AuthenticatedUser,
                    new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, username)], "custom")))
                : new MemberValidationResult(MemberValidationStatus.InvalidLogin));
    }
}

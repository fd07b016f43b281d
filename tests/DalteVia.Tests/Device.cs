using System.Net;
using System.Net.Sockets;
using DalteVia.Models;
using DalteVia.Services;
using DalteVia.Stubs.FtpServer;
using DalteVia.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalteVia.Tests;

[CollectionDefinition(nameof(Device))]
public sealed class DeviceCollection : ICollectionFixture<Device>;

/// <summary>
/// One data folder (XDG_DATA_HOME, process-wide) and one FTP server on a free loopback port for
/// the whole run; each test resets both and starts the app as the device does.
/// </summary>
public sealed class Device : IAsyncLifetime
{
    public const string User = "staff";
    public const string Password = "secret";
    private readonly string _root = Directory.CreateTempSubdirectory("daltevia-tests-").FullName;
    private LocalFtpServer? _server;

    public string RemoteFolder => Path.Combine(_root, "remote");
    public int Port { get; private set; }

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider());
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _server = await LocalFtpServer.StartAsync(Directory.CreateDirectory(RemoteFolder).FullName, Port, User, Password);
    }

    public async Task DisposeAsync()
    {
        await _server!.DisposeAsync();
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// Empties the server's folder and the device's cache, puts the given files there (each holding
    /// its own name) and saves settings that reach the server, with a one-second interval.
    /// </summary>
    public async Task ResetAsync(string[] remote, string[]? cached = null, Action<FtpSettings>? change = null)
    {
        foreach (var file in Directory.GetFiles(RemoteFolder))
        {
            File.Delete(file);
        }

        if (Directory.Exists(SlideshowService.ImageCacheDirectory))
        {
            Directory.Delete(SlideshowService.ImageCacheDirectory, true);
        }

        Directory.CreateDirectory(SlideshowService.ImageCacheDirectory);
        foreach (var name in remote)
        {
            File.WriteAllText(Path.Combine(RemoteFolder, name), name);
        }

        foreach (var name in cached ?? [])
        {
            File.WriteAllText(Path.Combine(SlideshowService.ImageCacheDirectory, name), name);
        }

        await SaveSettingsAsync(change);
    }

    public async Task SaveSettingsAsync(Action<FtpSettings>? change = null)
    {
        var settings = new FtpSettings
        {
            Host = "127.0.0.1",
            Port = Port,
            Username = User,
            Password = Password,
            SlideshowIntervalSeconds = 1
        };
        change?.Invoke(settings);
        await new SettingsService().SaveAsync(settings);
    }

    /// <summary>
    /// Builds the app, opens its window as the device does and waits for the first sync to end.
    /// </summary>
    public static async Task<RunningApp> StartAppAsync()
    {
        var running = new RunningApp(MauiProgram.CreateMauiApp());
        var window = running.App.Services.GetRequiredService<IApplication>()
            .CreateWindow(new ActivationState(new MauiContext(running.App.Services)));
        running.Window = (Window)window;
        await running.SyncAsync(() =>
        {
            window.Created();
            window.Activated();
        });
        return running;
    }

    /// <summary>Polls with a generous limit, so a slow machine only waits longer.</summary>
    public static async Task WaitUntilAsync(Func<bool> condition, string what = "condition")
    {
        for (var waited = TimeSpan.Zero; !condition(); waited += TimeSpan.FromMilliseconds(50))
        {
            Assert.True(waited < TimeSpan.FromSeconds(30), $"timed out waiting for {what}");
            await Task.Delay(50);
        }
    }
}

public sealed class RunningApp
{
    private readonly List<string> _shown = [];
    private int _syncsDone;

    public RunningApp(MauiApp app)
    {
        App = app;
        ViewModel = app.Services.GetRequiredService<MainViewModel>();
        ViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.IsBusy) && !ViewModel.IsBusy)
            {
                Interlocked.Increment(ref _syncsDone);
            }

            if (e.PropertyName == nameof(MainViewModel.CurrentImagePath) && ViewModel.CurrentImagePath is { } path)
            {
                lock (_shown)
                {
                    _shown.Add(Path.GetFileName(path));
                }
            }
        };
    }

    public MauiApp App { get; }
    public MainViewModel ViewModel { get; }
    public Window Window { get; set; } = null!;
    public Page Page => ((NavigationPage)Window.Page!).CurrentPage;
    public string? Current => Path.GetFileName(ViewModel.CurrentImagePath);

    /// <summary>File names of the pictures shown so far, in order.</summary>
    public string[] Shown
    {
        get
        {
            lock (_shown)
            {
                return [.. _shown];
            }
        }
    }

    public T Find<T>(Func<T, bool>? match = null) where T : Element =>
        Page.GetVisualTreeDescendants().OfType<T>().First(match ?? (_ => true));

    public Button Button(string text) => Find<Button>(button => button.Text == text);

    public void Tap(string buttonText) => Button(buttonText).SendClicked();

    /// <summary>Does what starts a slideshow sync and waits for that sync to end.</summary>
    public async Task SyncAsync(Action start)
    {
        var done = Volatile.Read(ref _syncsDone);
        start();
        await Device.WaitUntilAsync(() => Volatile.Read(ref _syncsDone) > done, "the slideshow sync");
    }
}

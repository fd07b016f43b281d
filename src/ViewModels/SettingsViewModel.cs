/*
 * Backs a settings screen whose bindable fields mirror FtpSettings. LoadAsync copies the stored
 * settings into the properties, and ToSettings builds a fresh FtpSettings from their current
 * values. Saving, testing the connection and syncing all persist the current values first, so the
 * saved settings match the screen before a test or sync runs. Testing and syncing run inside
 * RunBusyAsync, which sets IsBusy and turns any exception into a logged warning and a fixed status
 * message.
 */
using DalteVia.Models;
using DalteVia.Services;
using Microsoft.Extensions.Logging;

namespace DalteVia.ViewModels;

public sealed class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _settingsService;
    private readonly FtpImageService _ftpImageService;
    private readonly ImageSyncService _imageSyncService;
    private readonly ILogger<SettingsViewModel> _logger;

    public SettingsViewModel(
        SettingsService settingsService,
        FtpImageService ftpImageService,
        ImageSyncService imageSyncService,
        ILogger<SettingsViewModel> logger)
    {
        _settingsService = settingsService;
        _ftpImageService = ftpImageService;
        _imageSyncService = imageSyncService;
        _logger = logger;
        LoadCommand = new AsyncCommand(LoadAsync);
        SaveCommand = new AsyncCommand(SaveAsync);
        TestConnectionCommand = new AsyncCommand(TestConnectionAsync);
        SyncNowCommand = new AsyncCommand(SyncNowAsync);
    }

    public AsyncCommand LoadCommand { get; }
    public AsyncCommand SaveCommand { get; }
    public AsyncCommand TestConnectionCommand { get; }
    public AsyncCommand SyncNowCommand { get; }

    /// <summary>
    /// These defaults hold until LoadAsync overwrites them: empty host, port 21, root directory, no
    /// FTPS, a 4 s interval, and Amari and zoom off.
    /// </summary>
    private string _host = string.Empty;
    public string Host { get => _host; set => SetProperty(ref _host, value); }

    private int _port = 21;
    public int Port { get => _port; set => SetProperty(ref _port, value); }

    private string _username = string.Empty;
    public string Username { get => _username; set => SetProperty(ref _username, value); }

    private string _password = string.Empty;
    public string Password { get => _password; set => SetProperty(ref _password, value); }

    private string _remoteDirectory = "/";
    public string RemoteDirectory { get => _remoteDirectory; set => SetProperty(ref _remoteDirectory, value); }

    private bool _useFtps;
    public bool UseFtps { get => _useFtps; set => SetProperty(ref _useFtps, value); }

    private int _slideshowIntervalSeconds = 4;
    /// <summary>
    /// Clamped to 1–3600 on every set, loads included: 0 becomes 1 and 5000 becomes 3600. A clamped
    /// value reaches storage only on the next save.
    /// </summary>
    public int SlideshowIntervalSeconds { get => _slideshowIntervalSeconds; set => SetProperty(ref _slideshowIntervalSeconds, Math.Clamp(value, 1, 3600)); }

    private bool _enableAmari;
    public bool EnableAmari { get => _enableAmari; set => SetProperty(ref _enableAmari, value); }

    private bool _useZoomedImageMode;
    public bool UseZoomedImageMode { get => _useZoomedImageMode; set => SetProperty(ref _useZoomedImageMode, value); }

    private string _statusMessage = string.Empty;
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    private bool _isBusy;
    public bool IsBusy { get => _isBusy; private set => SetProperty(ref _isBusy, value); }

    public async Task LoadAsync()
    {
        // Each assignment raises PropertyChanged, so bound controls refresh; the interval goes
        // through its clamp.
        var settings = await _settingsService.LoadAsync();
        Host = settings.Host;
        Port = settings.Port;
        Username = settings.Username;
        Password = settings.Password;
        RemoteDirectory = settings.RemoteDirectory;
        UseFtps = settings.UseFtps;
        SlideshowIntervalSeconds = settings.SlideshowIntervalSeconds;
        EnableAmari = settings.EnableAmari;
        UseZoomedImageMode = settings.UseZoomedImageMode;
    }

    public async Task SaveAsync()
    {
        // Runs outside RunBusyAsync, so IsBusy is not set and any exception goes to the caller.
        await _settingsService.SaveAsync(ToSettings());
        StatusMessage = "Impostazioni salvate.";
    }

    public async Task TestConnectionAsync() => await RunBusyAsync(async () =>
    {
        await _settingsService.SaveAsync(ToSettings());
        // A 20-second limit on top of the client's own connect and read timeouts. When it expires,
        // the cancellation exception reaches RunBusyAsync and the failure message is shown.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await _ftpImageService.TestConnectionAsync(ToSettings(), timeout.Token);
        StatusMessage = "Connessione FTP riuscita.";
    }, "Connessione FTP non riuscita.");

    public async Task SyncNowAsync() => await RunBusyAsync(async () =>
    {
        await _settingsService.SaveAsync(ToSettings());
        // On success the download and delete counts are shown; otherwise the result's own message
        // is shown.
        var result = await _imageSyncService.SyncAsync(CancellationToken.None);
        StatusMessage = result.Success
            ? $"Sincronizzazione completata. Scaricate: {result.Downloaded}, eliminate: {result.Deleted}."
            : result.Message;
    }, "Sincronizzazione non riuscita.");

    /// <summary>
    /// Builds a new object on each call, giving callers a snapshot of the current field values.
    /// </summary>
    private FtpSettings ToSettings() => new()
    {
        Host = Host,
        Port = Port,
        Username = Username,
        Password = Password,
        RemoteDirectory = RemoteDirectory,
        UseFtps = UseFtps,
        SlideshowIntervalSeconds = SlideshowIntervalSeconds,
        EnableAmari = EnableAmari,
        UseZoomedImageMode = UseZoomedImageMode
    };

    /// <summary>
    /// Clears the previous message before running. On failure, errorMessage serves as both the log
    /// message template and the status shown, and finally resets IsBusy either way.
    /// </summary>
    private async Task RunBusyAsync(Func<Task> operation, string errorMessage)
    {
        try
        {
            IsBusy = true;
            StatusMessage = string.Empty;
            await operation();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, errorMessage);
            StatusMessage = errorMessage;
        }
        finally
        {
            IsBusy = false;
        }
    }
}

/*
 * Drives the settings page of a started app through its own controls against the local FTP server.
 * The tests cover reloading saved values on each visit, saving, the connection test and a manual
 * sync. Each test resets the server folder, cache and settings through the shared Device, then
 * waits for the status message shown by the page's view model.
 */
using DalteVia.Services;
using DalteVia.ViewModels;
using DalteVia.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DalteVia.Tests;

[Collection(nameof(Device))]
public sealed class SettingsTests(Device device)
{
    private static async Task<RunningApp> OpenSettingsAsync()
    {
        var running = await Device.StartAppAsync();
        running.Tap("Impostazioni");
        // The host text proves the page has loaded the saved settings, not merely been pushed.
        await Device.WaitUntilAsync(() => running.Page is SettingsPage && running.Find<Entry>().Text == "127.0.0.1", "the settings page");
        return running;
    }

    /// <summary>
    /// Visual-tree order is host, port, folder, user, password, as the first test asserts, so index
    /// 2 is the folder and 4 the password.
    /// </summary>
    private static Entry[] Entries(RunningApp running) => running.Page.GetVisualTreeDescendants().OfType<Entry>().ToArray();

    private static Task TapAndWaitForAsync(RunningApp running, string buttonText, string status)
    {
        running.Tap(buttonText);
        return Device.WaitUntilAsync(() => ((SettingsViewModel)running.Page.BindingContext).StatusMessage == status, status);
    }

    [Fact]
    public async Task SettingsPage_ShowsTheSavedSettingsEachTimeItAppears()
    {
        await device.ResetAsync([], change: settings => settings.UseZoomedImageMode = true);
        var running = await OpenSettingsAsync();

        Assert.Equal(["127.0.0.1", device.Port.ToString(), "/", Device.User, Device.Password], Entries(running).Select(entry => entry.Text));
        // The first switch is FTPS and the second is zoom; the slider holds the one-second
        // interval.
        Assert.Equal([false, true], running.Page.GetVisualTreeDescendants().OfType<Switch>().Select(toggle => toggle.IsToggled));
        Assert.Equal(1, running.Find<Slider>().Value);

        // Popping back starts a sync on the main page; waiting for it keeps it from overlapping
        // the next push.
        await running.SyncAsync(() => running.Page.Navigation.PopAsync());
        // Saved behind the page's back, so seeing /menu below proves the page reloads settings
        // each time it appears.
        await device.SaveSettingsAsync(settings => settings.RemoteDirectory = "/menu");
        running.Tap("Impostazioni");
        await Device.WaitUntilAsync(() => Entries(running)[2].Text == "/menu", "the folder saved meanwhile");
    }

    [Fact]
    public async Task Save_KeepsTheEditedSettingsAcrossRestarts()
    {
        await device.ResetAsync([]);
        var running = await OpenSettingsAsync();
        Entries(running)[2].Text = "/menu";
        running.Find<CheckBox>().IsChecked = true;
        // The check box is EnableAmari and the slider is the interval, as the assert below reads
        // them.
        running.Find<Slider>().Value = 7;

        await TapAndWaitForAsync(running, "Salva impostazioni", "Impostazioni salvate.");

        // A freshly built app reads the file, standing for a restart; the unchanged Port shows
        // that untouched fields survive.
        var saved = await MauiProgram.CreateMauiApp().Services.GetRequiredService<SettingsService>().LoadAsync();
        Assert.Equal(("/menu", true, 7, device.Port), (saved.RemoteDirectory, saved.EnableAmari, saved.SlideshowIntervalSeconds, saved.Port));
    }

    [Fact]
    public async Task TestConnection_SavesThenReportsSuccessOrFailure()
    {
        await device.ResetAsync([]);
        var running = await OpenSettingsAsync();

        await TapAndWaitForAsync(running, "Test connessione", "Connessione FTP riuscita.");

        // The local server has no TLS set up, so FTPS fails against it.
        running.Find<Switch>().IsToggled = true;
        await TapAndWaitForAsync(running, "Test connessione", "Connessione FTP non riuscita.");
        // The toggle is saved even though the test failed, so saving comes before the test.
        Assert.True((await new SettingsService().LoadAsync()).UseFtps);
    }

    [Fact]
    public async Task SyncNow_ReportsTheCountsOrTheFailure()
    {
        await device.ResetAsync(["D_1.jpg", "A_1.jpg"], cached: ["D_old.jpg"]);
        var running = await OpenSettingsAsync();
        // Starting the app already fetched D_1 and A_1 and deleted D_old, so this sync only
        // downloads D_2: 1 downloaded, 0 deleted.
        File.WriteAllText(Path.Combine(device.RemoteFolder, "D_2.jpg"), "new");

        await TapAndWaitForAsync(running, "Sincronizza ora", "Sincronizzazione completata. Scaricate: 1, eliminate: 0.");

        // ImageSyncService reads the saved settings, so the wrong password can only cause this
        // failure if the page saves the entries before syncing.
        Entries(running)[4].Text = "wrong";
        await TapAndWaitForAsync(running, "Sincronizza ora", "Aggiornamento non riuscito. Mostro le immagini salvate sul dispositivo.");
    }
}

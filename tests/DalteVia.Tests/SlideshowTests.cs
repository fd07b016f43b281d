/*
 * Checks the slideshow as the device runs it against the local FTP server. The tests cover locked
 * mode, cached-then-synced pictures, the fallback and empty-category texts, the Dolci/Amari
 * switch, swipes, manual sync, timer pausing, zoom mode and closing. Pictures are tracked by file
 * name in RunningApp.Shown, which records every change of CurrentImagePath. Most tests start with
 * ResetAsync because the data folder and server are shared by the whole run.
 */
using DalteVia.Services;
using DalteVia.Views;
using Microsoft.Extensions.DependencyInjection;

namespace DalteVia.Tests;

[Collection(nameof(Device))]
public sealed class SlideshowTests(Device device)
{
    [Fact]
    public async Task Start_EntersLockedModeAndOpensTheSlideshow()
    {
        await device.ResetAsync(["D_1.jpg"]);
        // Created by hand, as Android does before MAUI opens the window; its OnCreate enters
        // locked mode.
        var activity = new MainActivity();
        activity.PerformCreate(null);

        var running = await Device.StartAppAsync();

        Assert.True(activity.IsInLockTaskMode);
        Assert.IsType<MainPage>(running.Page);
    }

    [Fact]
    public async Task Slideshow_ShowsCachedPicturesFirstThenTurnsTheSyncedDolci()
    {
        await device.ResetAsync(["D_1.jpg", "D_2.jpg", "A_1.jpg"], cached: ["D_old.jpg"]);

        var running = await Device.StartAppAsync();
        // With the one-second interval, the timer reaches D_2 after the sync replaces D_old.
        await Device.WaitUntilAsync(() => running.Shown.Contains("D_2.jpg"), "the timer to show D_2");

        // Distinct because the timer repeats pictures. A_1 never appears while Amari is off, and
        // D_old comes first because the cache shows before the sync.
        Assert.Equal(["D_old.jpg", "D_1.jpg", "D_2.jpg"], running.Shown.Distinct());
        Assert.Equal("Immagini aggiornate.", running.ViewModel.StatusMessage);
        Assert.True(running.Find<Image>().IsVisible);
    }

    [Fact]
    public async Task Slideshow_WhenSyncFails_ShowsCachedPicturesWithTheFallbackText()
    {
        // The login fails, so D_old stays cached and current.
        await device.ResetAsync(["D_1.jpg"], cached: ["D_old.jpg"], settings => settings.Password = "wrong");

        var running = await Device.StartAppAsync();

        Assert.Equal("D_old.jpg", running.Current);
        Assert.Equal("Aggiornamento non riuscito. Mostro le immagini salvate sul dispositivo.", running.ViewModel.StatusMessage);
    }

    [Fact]
    public async Task Slideshow_WhenTheCategoryIsEmpty_ShowsThePrefixHint()
    {
        // Only an A_ picture exists, so the Dolci category is empty.
        await device.ResetAsync(["A_1.jpg"]);

        var running = await Device.StartAppAsync();

        Assert.False(running.Find<Image>().IsVisible);
        Assert.Equal("Nessuna immagine Dolci trovata. I file devono iniziare con D_.", running.ViewModel.StatusMessage);
    }

    [Fact]
    public async Task Categories_SwitchWhenAmariIsOnAndFallBackToDolciWhenOff()
    {
        await device.ResetAsync(["D_1.jpg", "A_1.jpg"], change: settings => settings.EnableAmari = true);
        var running = await Device.StartAppAsync();

        // Amari is enabled, so the category buttons are visible and the tap shows A_1.
        running.Tap("Amari");

        Assert.Equal("A_1.jpg", running.Current);
        Assert.Equal(FontAttributes.Bold, running.Button("Amari").FontAttributes);
        Assert.Equal(FontAttributes.None, running.Button("Dolci").FontAttributes);

        // The defaults turn Amari off; after the sync, the buttons hide and the slideshow falls
        // back to Dolci.
        await device.SaveSettingsAsync();
        await running.SyncAsync(() => running.Tap("Sincronizza"));

        Assert.False(running.Button("Amari").IsVisible);
        Assert.False(running.Button("Dolci").IsVisible);
        Assert.Equal("D_1.jpg", running.Current);
    }

    [Fact]
    public async Task Swipe_LeftShowsTheNextPictureAndRightThePreviousOne()
    {
        // A one-hour interval keeps the timer from moving the picture during the swipes.
        await device.ResetAsync(["D_1.jpg", "D_2.jpg", "D_3.jpg"], change: settings => settings.SlideshowIntervalSeconds = 3600);
        var running = await Device.StartAppAsync();
        var image = running.Find<Image>();
        var left = image.GestureRecognizers.OfType<SwipeGestureRecognizer>().Single(g => g.Direction == SwipeDirection.Left);
        var right = image.GestureRecognizers.OfType<SwipeGestureRecognizer>().Single(g => g.Direction == SwipeDirection.Right);

        // From D_1, left gives D_2. Right twice gives D_1 and then wraps to D_3.
        left.SendSwiped(image, SwipeDirection.Left);
        Assert.Equal("D_2.jpg", running.Current);
        right.SendSwiped(image, SwipeDirection.Right);
        right.SendSwiped(image, SwipeDirection.Right);
        Assert.Equal("D_3.jpg", running.Current);
    }

    [Fact]
    public async Task SyncNow_ShowsPicturesAddedOnTheServer()
    {
        await device.ResetAsync(["D_5.jpg"]);
        var running = await Device.StartAppAsync();
        // D_1 sorts ahead of D_5, so it is current after the sync only if the slideshow restarts
        // at the first picture.
        File.WriteAllText(Path.Combine(device.RemoteFolder, "D_1.jpg"), "new");

        await running.SyncAsync(() => running.Tap("Sincronizza"));

        Assert.Equal("D_1.jpg", running.Current);
    }

    [Fact]
    public async Task Timer_StopsWhileAsleepOrInSettingsAndStartsAgainOnReturn()
    {
        await device.ResetAsync(["D_1.jpg", "D_2.jpg"]);
        var running = await Device.StartAppAsync();
        IWindow window = running.Window;

        // Stopped reaches App.OnSleep, which pauses the timer; Resumed reaches OnResume.
        window.Stopped();
        await AssertTimerStoppedThenRestartsAsync(running, () =>
        {
            window.Resumed();
            return Task.CompletedTask;
        });

        running.Tap("Impostazioni");
        await Device.WaitUntilAsync(() => running.Page is SettingsPage, "the settings page");
        // Popping fires OnAppearing, which syncs again, hence the SyncAsync wrapper.
        await AssertTimerStoppedThenRestartsAsync(running, () => running.SyncAsync(() => running.Page.Navigation.PopAsync()));
    }

    private static async Task AssertTimerStoppedThenRestartsAsync(RunningApp running, Func<Task> comeBack)
    {
        var shown = running.Shown.Length;
        // At one picture per second, 2.5 seconds with no new entry means the timer is stopped.
        await Task.Delay(TimeSpan.FromSeconds(2.5));
        Assert.Equal(shown, running.Shown.Length);
        await comeBack();
        // Requires at least two new pictures, so a single picture set when the app comes back
        // can't pass for the timer running.
        await Device.WaitUntilAsync(() => running.Shown.Length > shown + 1, "the timer to turn the pictures");
    }

    [Fact]
    public async Task ZoomMode_FillsTheScreenWhenOnAndFitsWhenOff()
    {
        await device.ResetAsync(["D_1.jpg"]);
        var running = await Device.StartAppAsync();
        Assert.Equal(Aspect.AspectFit, running.Find<Image>().Aspect);

        await device.SaveSettingsAsync(settings => settings.UseZoomedImageMode = true);
        // The aspect follows the saved zoom setting only after a sync reloads the settings.
        await running.SyncAsync(() => running.Tap("Sincronizza"));

        Assert.Equal(Aspect.AspectFill, running.Find<Image>().Aspect);
    }

    [Fact]
    public async Task CloseApp_LeavesTheLockedModeAndFinishes()
    {
        // Nothing is reset or opened here; PerformCreate sets MainActivity.Current, and the
        // container's close service acts on it.
        var activity = new MainActivity();
        activity.PerformCreate(null);
        var app = MauiProgram.CreateMauiApp();

        app.Services.GetRequiredService<IAppControlService>().CloseApplication();

        Assert.False(activity.IsInLockTaskMode);
        Assert.True(activity.IsFinishing);
    }
}

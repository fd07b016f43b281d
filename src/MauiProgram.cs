using DalteVia.Services;
using DalteVia.ViewModels;
using DalteVia.Views;
using Microsoft.Extensions.Logging;

namespace DalteVia;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

#if DEBUG
        builder.Logging.AddDebug();
#endif

        builder.Services.AddSingleton<SettingsService>();
        builder.Services.AddSingleton<FtpImageService>();
        builder.Services.AddSingleton<SlideshowService>();
        builder.Services.AddSingleton<ImageSyncService>();
        builder.Services.AddSingleton<IAppControlService, AppControlService>();
        builder.Services.AddSingleton<MainViewModel>();
        builder.Services.AddSingleton<SettingsViewModel>();
        builder.Services.AddSingleton<MainPage>();
        builder.Services.AddSingleton<SettingsPage>();

        return builder.Build();
    }
}

namespace DalteVia.Services;

public sealed class SlideshowService
{
    private readonly SettingsService _settingsService;

    public SlideshowService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// The one folder where downloaded pictures are cached on the device.
    /// </summary>
    public static string ImageCacheDirectory => Path.Combine(SettingsService.AppDataDirectory, "images");

    /// <summary>
    /// Full paths of the cached pictures with a supported extension, sorted by file name ignoring
    /// case.
    /// </summary>
    public Task<IReadOnlyList<string>> GetLocalImagesAsync()
    {
        IReadOnlyList<string> images = Directory.Exists(ImageCacheDirectory)
            ? Directory.EnumerateFiles(ImageCacheDirectory)
                .Where(FtpImageService.IsSupportedImage)
                .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
                .ToList()
            : [];
        return Task.FromResult(images);
    }

    public async Task<bool> IsAmariEnabledAsync() => (await _settingsService.LoadAsync()).EnableAmari;

    /// <summary>
    /// Zoom mode fills the screen and crops the edges; otherwise the whole picture fits.
    /// </summary>
    public async Task<Aspect> GetImageAspectAsync() =>
        (await _settingsService.LoadAsync()).UseZoomedImageMode ? Aspect.AspectFill : Aspect.AspectFit;

    public async Task<TimeSpan> GetIntervalAsync() =>
        TimeSpan.FromSeconds((await _settingsService.LoadAsync()).SlideshowIntervalSeconds);
}

/*
 * Mirrors the remote picture folder into the device cache. It loads the saved settings, lists the
 * remote pictures through FtpImageService, and downloads only those whose cached copy is missing
 * or differs in size or time. It then deletes cached pictures the server no longer lists.
 * SlideshowService supplies the cache folder and the sorted list of cached pictures, and the
 * result reports the counts with what remains cached.
 */
using DalteVia.Models;
using Microsoft.Extensions.Logging;

namespace DalteVia.Services;

public sealed class ImageSyncService
{
    private readonly SettingsService _settingsService;
    private readonly FtpImageService _ftpImageService;
    private readonly SlideshowService _slideshowService;
    private readonly ILogger<ImageSyncService> _logger;

    public ImageSyncService(
        SettingsService settingsService,
        FtpImageService ftpImageService,
        SlideshowService slideshowService,
        ILogger<ImageSyncService> logger)
    {
        _settingsService = settingsService;
        _ftpImageService = ftpImageService;
        _slideshowService = slideshowService;
        _logger = logger;
    }

    /// <summary>
    /// Makes the cache folder a copy of the pictures in the remote folder with the saved settings.
    /// Any failure but cancellation is reported as a failed result that still carries the cached
    /// pictures, so the slideshow goes on with them.
    /// </summary>
    public async Task<ImageSyncResult> SyncAsync(CancellationToken cancellationToken)
    {
        try
        {
            var settings = await _settingsService.LoadAsync();
            var remoteImages = await _ftpImageService.ListImagesAsync(settings, cancellationToken);

            var downloaded = 0;
            foreach (var image in remoteImages)
            {
                // The cache is flat and keyed by file name alone, which is also what the delete
                // step below matches against.
                var localPath = Path.Combine(SlideshowService.ImageCacheDirectory, image.FileName);
                // Pictures skipped here are not counted in Downloaded.
                if (IsCurrent(localPath, image))
                {
                    continue;
                }

                await _ftpImageService.DownloadImageAsync(settings, image, localPath, cancellationToken);
                // The server's time is kept on the file so the next sync can compare against it.
                if (image.LastModified is { } lastModified)
                {
                    File.SetLastWriteTimeUtc(localPath, lastModified.UtcDateTime);
                }

                downloaded++;
            }

            // Ordinal comparison: a cached d_1.jpg is stale when the server lists only D_1.jpg.
            var remoteNames = remoteImages.Select(image => image.FileName).ToHashSet(StringComparer.Ordinal);
            // Read after the downloads, so new files are included. Only files with a supported
            // extension are listed, so other files in the cache folder are never deleted.
            var cached = await _slideshowService.GetLocalImagesAsync();
            var stale = cached.Where(path => !remoteNames.Contains(Path.GetFileName(path))).ToList();
            foreach (var path in stale)
            {
                File.Delete(path);
            }

            _logger.LogInformation("Sync completed: {Downloaded} downloaded, {Deleted} deleted", downloaded, stale.Count);
            // Except keeps the name order from GetLocalImagesAsync. For example, cached A, B, C
            // with B stale gives A, C.
            return new ImageSyncResult
            {
                Success = true,
                Message = "Immagini aggiornate.",
                Downloaded = downloaded,
                Deleted = stale.Count,
                LocalImagePaths = cached.Except(stale).ToList()
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Image sync failed");
            // Re-reads the cache, so pictures downloaded before the failure are shown too, and
            // stale files have not been deleted.
            return new ImageSyncResult
            {
                Success = false,
                Message = "Aggiornamento non riuscito. Mostro le immagini salvate sul dispositivo.",
                LocalImagePaths = await _slideshowService.GetLocalImagesAsync()
            };
        }
    }

    /// <summary>
    /// Example: a server listing of 1200 bytes matches a cached 1200-byte file only if its write
    /// time equals the server time exactly. With no server time, size alone decides.
    /// </summary>
    private static bool IsCurrent(string localPath, FtpImageInfo image)
    {
        var file = new FileInfo(localPath);
        return file.Exists
            && file.Length == image.Size
            && (image.LastModified is null || file.LastWriteTimeUtc == image.LastModified.Value.UtcDateTime);
    }
}

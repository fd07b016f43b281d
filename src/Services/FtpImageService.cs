/*
 * Lists, downloads and test-connects to image files on an FTP server through FluentFTP. Every
 * public method builds, connects and disposes its own AsyncFtpClient from the FtpSettings passed
 * in, so no connection or state is shared between calls. A listing keeps only files with a
 * supported image extension and sorts them by name. It then asks the server for each file's
 * modified time and keeps the listing's time when that request fails. A download overwrites the
 * local file and throws unless FluentFTP reports success.
 */
using DalteVia.Models;
using FluentFTP;
using Microsoft.Extensions.Logging;

namespace DalteVia.Services;

public sealed class FtpImageService
{
    /// <summary>
    /// Matching ignores case, so "PHOTO.JPG" and "photo.jpg" both pass; the extension is compared
    /// with its leading dot.
    /// </summary>
    private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".webp"
    };
    private readonly ILogger<FtpImageService> _logger;

    public FtpImageService(ILogger<FtpImageService> logger)
    {
        _logger = logger;
    }

    public async Task<IReadOnlyList<FtpImageInfo>> ListImagesAsync(FtpSettings settings, CancellationToken cancellationToken)
    {
        // await using disposes the client, and with it the connection, when the method returns or
        // throws.
        await using var client = CreateClient(settings);
        _logger.LogInformation("Connecting to FTP server {Host}:{Port}", settings.Host, settings.Port);
        await client.Connect(cancellationToken);

        var remoteDirectory = NormalizeRemoteDirectory(settings.RemoteDirectory);
        var items = await client.GetListing(remoteDirectory, cancellationToken);
        // Only plain files with a supported extension pass. When the listing has no full path, one
        // is built from the normalized directory, e.g. "/pics" and "a.jpg" give "/pics/a.jpg".
        var images = items
            .Where(item => item.Type == FtpObjectType.File && IsSupportedImage(item.Name))
            .Select(item => new FtpImageInfo
            {
                FileName = Path.GetFileName(item.Name),
                RemotePath = string.IsNullOrWhiteSpace(item.FullName)
                    ? CombineRemotePath(remoteDirectory, item.Name)
                    : item.FullName,
                Size = item.Size,
                LastModified = ToDateTimeOffset(item.Modified)
            })
            .OrderBy(item => item.FileName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Each file costs one extra server request. A DateTime.MinValue result keeps the listing
        // value. Failures other than cancellation are logged at debug level and skipped, so
        // cancellation still ends the whole call.
        foreach (var image in images)
        {
            try
            {
                var modified = await client.GetModifiedTime(image.RemotePath, cancellationToken);
                image.LastModified = ToDateTimeOffset(modified) ?? image.LastModified;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogDebug(ex, "FTP server did not provide an explicit modified time for {RemotePath}; using listing value", image.RemotePath);
            }
        }

        _logger.LogInformation("FTP listing completed: {Count} image files found", images.Count);
        return images;
    }

    public async Task DownloadImageAsync(FtpSettings settings, FtpImageInfo image, string localPath, CancellationToken cancellationToken)
    {
        await using var client = CreateClient(settings);
        await client.Connect(cancellationToken);

        // localPath must include a directory part, because the directory is created before the
        // download writes into it.
        Directory.CreateDirectory(Path.GetDirectoryName(localPath)!);
        // Overwrite replaces an existing local file, and Retry verifies the transfer and repeats
        // it on a mismatch, up to the config's RetryAttempts.
        var status = await client.DownloadFile(
            localPath,
            image.RemotePath,
            FtpLocalExists.Overwrite,
            FtpVerify.Retry,
            token: cancellationToken);

        if (status != FtpStatus.Success)
        {
            throw new InvalidOperationException($"Download failed for {image.RemotePath}: {status}");
        }
    }

    /// <summary>
    /// Succeeds only if both the connect and a listing of the normalized remote directory succeed;
    /// any failure reaches the caller as an exception.
    /// </summary>
    public async Task TestConnectionAsync(FtpSettings settings, CancellationToken cancellationToken)
    {
        await using var client = CreateClient(settings);
        await client.Connect(cancellationToken);
        await client.GetListing(NormalizeRemoteDirectory(settings.RemoteDirectory), cancellationToken);
    }

    public static bool IsSupportedImage(string fileName) =>
        SupportedExtensions.Contains(Path.GetExtension(fileName));

    /// <summary>
    /// Timeouts are in milliseconds: 10 s to connect, 15 s to read, 10 s for each passive data
    /// connection. Explicit FTPS is used only when UseFtps is set, and the host is trimmed of
    /// surrounding whitespace.
    /// </summary>
    private static AsyncFtpClient CreateClient(FtpSettings settings)
    {
        var config = new FtpConfig
        {
            EncryptionMode = settings.UseFtps ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None,
            DataConnectionType = FtpDataConnectionType.PASV,
            ConnectTimeout = 10_000,
            ReadTimeout = 15_000,
            DataConnectionConnectTimeout = 10_000,
            RetryAttempts = 2
        };

        return new AsyncFtpClient(
            settings.Host.Trim(),
            settings.Username,
            settings.Password,
            settings.Port,
            config);
    }

    /// <summary>
    /// Empty or whitespace input maps to the root. Otherwise backslashes become slashes and a
    /// leading slash is added, e.g. " images\d " becomes "/images/d".
    /// </summary>
    private static string NormalizeRemoteDirectory(string remoteDirectory)
    {
        if (string.IsNullOrWhiteSpace(remoteDirectory))
        {
            return "/";
        }

        var normalized = remoteDirectory.Trim().Replace('\\', '/');
        return normalized.StartsWith('/') ? normalized : "/" + normalized;
    }

    /// <summary>
    /// Trimming keeps the joint to a single slash: "/" and "a.jpg" give "/a.jpg", and "/pics/" and
    /// "/a.jpg" give "/pics/a.jpg".
    /// </summary>
    private static string CombineRemotePath(string directory, string fileName) =>
        directory.TrimEnd('/') + "/" + fileName.TrimStart('/');

    /// <summary>
    /// DateTime.MinValue stands for "no time known" and becomes null. An Unspecified kind is
    /// treated as local time, so the offset comes from the device's time zone.
    /// </summary>
    private static DateTimeOffset? ToDateTimeOffset(DateTime value)
    {
        if (value == DateTime.MinValue)
        {
            return null;
        }

        return new DateTimeOffset(value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value, DateTimeKind.Local)
            : value);
    }
}

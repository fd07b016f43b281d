namespace DalteVia.Models;

/// <summary>
/// Everything staff set on the settings page; the defaults are what a new device starts with.
/// </summary>
public sealed class FtpSettings
{
    public string Host { get; set; } = string.Empty;
    public int Port { get; set; } = 21;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string RemoteDirectory { get; set; } = "/";
    public bool UseFtps { get; set; }
    public int SlideshowIntervalSeconds { get; set; } = 4;
    public bool EnableAmari { get; set; }
    public bool UseZoomedImageMode { get; set; }
}

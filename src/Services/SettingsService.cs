using System.Text.Json;
using DalteVia.Models;

namespace DalteVia.Services;

public sealed class SettingsService
{
    /// <summary>
    /// App-private storage on Android; settings and cached pictures both live under it.
    /// </summary>
    public static string AppDataDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "DalteVia");

    private static string SettingsPath => Path.Combine(AppDataDirectory, "settings.json");

    /// <summary>
    /// Gives the saved settings, or the defaults when nothing has been saved yet.
    /// </summary>
    public async Task<FtpSettings> LoadAsync()
    {
        if (!File.Exists(SettingsPath))
        {
            return new FtpSettings();
        }

        await using var stream = File.OpenRead(SettingsPath);
        return await JsonSerializer.DeserializeAsync<FtpSettings>(stream) ?? new FtpSettings();
    }

    public async Task SaveAsync(FtpSettings settings)
    {
        Directory.CreateDirectory(AppDataDirectory);
        await using var stream = File.Create(SettingsPath);
        await JsonSerializer.SerializeAsync(stream, settings);
    }
}

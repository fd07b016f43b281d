namespace DalteVia.Models;

public sealed class ImageSyncResult
{
    public bool Success { get; init; }
    public string Message { get; init; } = string.Empty;
    public int Downloaded { get; init; }
    public int Deleted { get; init; }
    /// <summary>
    /// The pictures cached on the device after the sync, whether it succeeded or not.
    /// </summary>
    public IReadOnlyList<string> LocalImagePaths { get; init; } = [];
}

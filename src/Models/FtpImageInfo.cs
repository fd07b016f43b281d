/*
 * One remote picture as listed; the sync compares its Size and LastModified with the cached file.
 */
namespace DalteVia.Models;

public sealed class FtpImageInfo
{
    public string FileName { get; set; } = string.Empty;
    public string RemotePath { get; set; } = string.Empty;
    public long Size { get; set; }
    public DateTimeOffset? LastModified { get; set; }
}

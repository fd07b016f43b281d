using DalteVia.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DalteVia.Tests;

[Collection(nameof(Device))]
public sealed class SyncTests(Device device)
{
    [Fact]
    public async Task Sync_DownloadsNewAndChangedPicturesDeletesGoneOnesAndIgnoresOtherFiles()
    {
        await device.ResetAsync(["D_1.jpg", "d_2.png", "A_1.webp", "listino.pdf"], cached: ["D_gone.jpg"]);
        // Different cached content makes d_2.png count as changed and be downloaded again.
        File.WriteAllText(Path.Combine(SlideshowService.ImageCacheDirectory, "d_2.png"), "an older, longer picture");
        var sync = MauiProgram.CreateMauiApp().Services.GetRequiredService<ImageSyncService>();

        var first = await sync.SyncAsync(CancellationToken.None);
        var second = await sync.SyncAsync(CancellationToken.None);

        // Three downloads counting the changed d_2; listino.pdf is skipped and D_gone.jpg deleted.
        Assert.Equal((true, 3, 1), (first.Success, first.Downloaded, first.Deleted));
        Assert.Equal(["A_1.webp", "D_1.jpg", "d_2.png"], first.LocalImagePaths.Select(Path.GetFileName));
        Assert.Equal("d_2.png", File.ReadAllText(first.LocalImagePaths[2]));
        // A second sync finds nothing changed, so it does no work.
        Assert.Equal((true, 0, 0), (second.Success, second.Downloaded, second.Deleted));
        Assert.Equal(first.LocalImagePaths, second.LocalImagePaths);
    }
}

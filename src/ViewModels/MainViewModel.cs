/*
 * Drives a two-category image slideshow. Image paths from a sync or local load are stored in full,
 * then filtered by file-name prefix into the list that the timer and navigation cycle through.
 * SyncAndStartAsync lets one sync run at a time; it refreshes the display settings, applies the
 * result and restarts the timer, and it falls back to the local images when the sync throws. One
 * CancellationTokenSource controls the running timer loop. StartTimer pauses before it starts, so
 * each new loop cancels the previous one, and manual navigation and category changes restart the
 * timer.
 */
using DalteVia.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace DalteVia.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    private enum SlideshowCategory
    {
        Dolci,
        Amari
    }

    /// <summary>
    /// File-name prefixes, compared without case, decide an image's category; a file with neither
    /// prefix is never shown.
    /// </summary>
    private const string DolciPrefix = "D_";
    private const string AmariPrefix = "A_";
    private readonly ImageSyncService _imageSyncService;
    private readonly SlideshowService _slideshowService;
    private readonly ILogger<MainViewModel> _logger;
    /// <summary>
    /// Non-blocking gate for SyncAndStartAsync: a call made while a sync is running returns at once
    /// instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim _syncLock = new(1, 1);
    private CancellationTokenSource? _slideshowCancellation;
    /// <summary>
    /// _allImages holds every path from the last sync or load. _images is the subset for the
    /// selected category and is the list that _currentIndex indexes.
    /// </summary>
    private IReadOnlyList<string> _allImages = [];
    private IReadOnlyList<string> _images = [];
    private SlideshowCategory _selectedCategory = SlideshowCategory.Dolci;
    /// <summary>
    /// -1 means no image is current; otherwise it is a valid index into _images.
    /// </summary>
    private int _currentIndex = -1;
    private bool _isBusy;
    private bool _hasImages;
    private bool _isAmariModeEnabled;
    private bool _isDolciSelected = true;
    private bool _isAmariSelected;
    private Aspect _currentImageAspect = Aspect.Center;
    private string? _currentImagePath;
    private string _statusMessage = string.Empty;

    public MainViewModel(ImageSyncService imageSyncService, SlideshowService slideshowService, ILogger<MainViewModel> logger)
    {
        _imageSyncService = imageSyncService;
        _slideshowService = slideshowService;
        _logger = logger;
        SyncNowCommand = new AsyncCommand(SyncAndStartAsync);
        ShowDolciCommand = new AsyncCommand(() => SelectCategoryAsync(SlideshowCategory.Dolci));
        ShowAmariCommand = new AsyncCommand(() => SelectCategoryAsync(SlideshowCategory.Amari));
    }

    public AsyncCommand SyncNowCommand { get; }
    public AsyncCommand ShowDolciCommand { get; }
    public AsyncCommand ShowAmariCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public bool HasImages
    {
        get => _hasImages;
        private set => SetProperty(ref _hasImages, value);
    }

    public bool IsAmariModeEnabled
    {
        get => _isAmariModeEnabled;
        private set => SetProperty(ref _isAmariModeEnabled, value);
    }

    public bool IsDolciSelected
    {
        get => _isDolciSelected;
        private set => SetProperty(ref _isDolciSelected, value);
    }

    public bool IsAmariSelected
    {
        get => _isAmariSelected;
        private set => SetProperty(ref _isAmariSelected, value);
    }

    public Aspect CurrentImageAspect
    {
        get => _currentImageAspect;
        private set => SetProperty(ref _currentImageAspect, value);
    }

    public string? CurrentImagePath
    {
        get => _currentImagePath;
        private set => SetProperty(ref _currentImagePath, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public async Task InitializeAsync()
    {
        // Local images are loaded and shown only on the first call, so there is something on
        // screen before the sync finishes; later calls go straight to the sync.
        if (_allImages.Count == 0)
        {
            _allImages = await _slideshowService.GetLocalImagesAsync();
            await RefreshDisplayModeAsync();
            ApplyFilteredImages();
        }

        await SyncAndStartAsync();
    }

    public void Pause()
    {
        _slideshowCancellation?.Cancel();
        _slideshowCancellation?.Dispose();
        _slideshowCancellation = null;
    }

    public void Resume()
    {
        // One image or fewer needs no timer, and an existing token source means a loop is already
        // running.
        if (_images.Count > 1 && _slideshowCancellation is null)
        {
            StartTimer();
        }
    }

    public void ShowNextImage() => MoveImage(1);
    public void ShowPreviousImage() => MoveImage(-1);

    public async Task SyncAndStartAsync()
    {
        // Zero timeout: returns immediately when another sync holds the lock.
        if (!await _syncLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            IsBusy = true;
            StatusMessage = "Aggiornamento immagini...";
            // Stops the current loop before the image list is replaced.
            Pause();

            var result = await _imageSyncService.SyncAsync(CancellationToken.None);
            await RefreshDisplayModeAsync();
            ApplyImages(result.LocalImagePaths);
            // When the selected category has no images, the empty-category message replaces the
            // sync result's message.
            StatusMessage = HasImages ? result.Message : GetEmptyCategoryMessage();

            if (!result.Success)
            {
                _logger.LogWarning("Sync completed with warning: {Message}", result.Message);
            }

            StartTimer();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected slideshow initialization error");

            // Fallback: reloads the images from GetLocalImagesAsync so the slideshow keeps going
            // after a failed sync.
            await RefreshDisplayModeAsync();
            ApplyImages(await _slideshowService.GetLocalImagesAsync());
            StatusMessage = HasImages
                ? "Errore durante l'aggiornamento. Mostro le immagini locali."
                : GetEmptyCategoryMessage();

            StartTimer();
        }
        finally
        {
            IsBusy = false;
            // Released in finally, so a failed sync cannot block later syncs.
            _syncLock.Release();
        }
    }

    private void ApplyImages(IReadOnlyList<string> imagePaths)
    {
        _allImages = imagePaths;
        ApplyFilteredImages();
    }

    private void ApplyFilteredImages()
    {
        // Example: with Amari selected, "a_bar.jpg" and "A_x.png" match but "D_cake.jpg" does not.
        // The first match becomes current, or the index is -1 and the path null when nothing
        // matches.
        var prefix = _selectedCategory == SlideshowCategory.Amari ? AmariPrefix : DolciPrefix;
        _images = _allImages
            .Where(path => Path.GetFileName(path).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            .ToList();

        HasImages = _images.Count > 0;
        _currentIndex = _images.Count > 0 ? 0 : -1;
        CurrentImagePath = _currentIndex >= 0 ? _images[_currentIndex] : null;
    }

    private async Task RefreshDisplayModeAsync()
    {
        // Settings are read again on every call. When Amari is disabled, the selection falls back
        // to Dolci, so a category that cannot be shown never stays selected.
        IsAmariModeEnabled = await _slideshowService.IsAmariEnabledAsync();
        CurrentImageAspect = await _slideshowService.GetImageAspectAsync();

        if (!IsAmariModeEnabled)
        {
            _selectedCategory = SlideshowCategory.Dolci;
        }

        UpdateSelectedCategory();
    }

    private Task SelectCategoryAsync(SlideshowCategory category)
    {
        // Amari requests are ignored while that mode is off. The work is synchronous; the returned
        // Task only fits AsyncCommand.
        if (category == SlideshowCategory.Amari && !IsAmariModeEnabled)
        {
            return Task.CompletedTask;
        }

        _selectedCategory = category;
        UpdateSelectedCategory();
        // The list restarts at the first image of the chosen category, and StartTimer then gives
        // that image a full interval.
        Pause();
        ApplyFilteredImages();
        StatusMessage = HasImages ? string.Empty : GetEmptyCategoryMessage();
        StartTimer();

        return Task.CompletedTask;
    }

    private void UpdateSelectedCategory()
    {
        IsDolciSelected = _selectedCategory == SlideshowCategory.Dolci;
        IsAmariSelected = _selectedCategory == SlideshowCategory.Amari;
    }

    private string GetEmptyCategoryMessage() => _selectedCategory == SlideshowCategory.Amari
        ? "Nessuna immagine Amari trovata. I file devono iniziare con A_."
        : "Nessuna immagine Dolci trovata. I file devono iniziare con D_.";

    private void MoveImage(int offset)
    {
        if (_images.Count == 0)
        {
            return;
        }

        // Index wraps both ways: with 3 images, index 0 and offset -1 give (0 - 1 + 3) % 3 = 2,
        // and index 2 and +1 give 0.
        _currentIndex = _currentIndex < 0
            ? 0
            : (_currentIndex + offset + _images.Count) % _images.Count;
        CurrentImagePath = _images[_currentIndex];

        // Restarting the timer gives the image chosen by hand a full interval.
        if (_images.Count > 1)
        {
            StartTimer();
        }
    }

    /// <summary>
    /// Pause runs before the count check, so switching to a list of one image still stops the old
    /// loop. The token is taken before the interval is awaited, so a Pause during that await
    /// cancels this loop before its first tick.
    /// </summary>
    private async void StartTimer()
    {
        Pause();

        if (_images.Count <= 1)
        {
            return;
        }

        _slideshowCancellation = new CancellationTokenSource();
        var token = _slideshowCancellation.Token;
        var interval = await _slideshowService.GetIntervalAsync();
        _logger.LogInformation("Starting slideshow with {Count} images and interval {Interval}", _images.Count, interval);
        // The task is discarded on purpose: the loop runs in the background and ends through its
        // token.
        _ = RunSlideshowAsync(interval, token);
    }

    private async Task RunSlideshowAsync(TimeSpan interval, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Cancellation during the delay throws OperationCanceledException, which ends the
                // loop.
                await Task.Delay(interval, cancellationToken);

                if (_images.Count <= 1)
                {
                    break;
                }

                // Wraps to 0 after the last image; only the bound property is set on the main
                // thread.
                _currentIndex = (_currentIndex + 1) % _images.Count;
                MainThread.BeginInvokeOnMainThread(() => CurrentImagePath = _images[_currentIndex]);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Slideshow timer error");
            }
        }
    }
}

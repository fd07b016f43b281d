/*
 * Hosts the slideshow bound to MainViewModel. Appearing initializes it, disappearing pauses it,
 * swipes step through the pictures, and the button pushes the single SettingsPage instance.
 */
using DalteVia.ViewModels;

namespace DalteVia.Views;

public partial class MainPage : ContentPage
{
    private readonly MainViewModel _viewModel;
    private readonly SettingsPage _settingsPage;

    public MainPage(MainViewModel viewModel, SettingsPage settingsPage)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _settingsPage = settingsPage;
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Also fires when the settings page is popped; the tests expect a new sync then.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cached pictures show at once; the sync from FTP follows.
        await _viewModel.InitializeAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Pushing the settings page hides this one, so the timer stops while staff edit.
        _viewModel.Pause();
    }

    private void OnSwipedLeft(object? sender, SwipedEventArgs e) => _viewModel.ShowNextImage();

    private void OnSwipedRight(object? sender, SwipedEventArgs e) => _viewModel.ShowPreviousImage();

    /// <summary>
    /// SettingsPage is a singleton, so the same instance is pushed every time.
    /// </summary>
    private async void OnSettingsClicked(object? sender, EventArgs e) => await Navigation.PushAsync(_settingsPage);
}

/*
 * Settings screen bound to its view model; it reloads the view model's data each time the page
 * appears, and after the user confirms a dialog it closes the app through the injected control
 * service.
 */
using DalteVia.Services;
using DalteVia.ViewModels;

namespace DalteVia.Views;

public partial class SettingsPage : ContentPage
{
    private readonly SettingsViewModel _viewModel;
    private readonly IAppControlService _appControlService;

    public SettingsPage(SettingsViewModel viewModel, IAppControlService appControlService)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _appControlService = appControlService;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadAsync();
    }

    private async void OnCloseApplicationClicked(object? sender, EventArgs e)
    {
        // DisplayAlert returns true only when the accept button is pressed; cancelling leaves the
        // app running.
        if (await DisplayAlert("Chiudere l'app?", "La modalita bloccata verra disattivata e l'app si chiudera.", "Chiudi", "Annulla"))
        {
            _appControlService.CloseApplication();
        }
    }
}

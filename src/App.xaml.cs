using DalteVia.ViewModels;
using DalteVia.Views;

namespace DalteVia;

public partial class App : Application
{
    private readonly MainViewModel _mainViewModel;

    public App(MainViewModel mainViewModel)
    {
        InitializeComponent();
        _mainViewModel = mainViewModel;
    }

    // The page is taken from the container only now, once the styles it uses are loaded.
    protected override Window CreateWindow(IActivationState? activationState) =>
        new(new NavigationPage(activationState!.Context.Services.GetRequiredService<MainPage>()));

    // The slideshow timer stops while the app is in the background.
    protected override void OnSleep() => _mainViewModel.Pause();

    protected override void OnResume() => _mainViewModel.Resume();
}

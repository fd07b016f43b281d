// Stand-in for the Android tablet. It launches MainActivity and opens the window of the app that
// MauiProgram.CreateMauiApp() builds, as Android and MAUI do on the device, then shows the page on
// top as text. Typed lines stand for touch:
//   N            tap button N, or flip switch / check box N
//   N text       type text into entry N, or set slider N
//   swipe left   swipe the slideshow picture (also: swipe right)
//   back         the device's back button
//   sleep, wake  send the app to the background and back
//   (empty)      show the screen again; quit ends.
// Every tap goes through the control itself; the pages, view models and services are the app's own.
using DalteVia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;

DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider());
var activity = new MainActivity();
activity.PerformCreate(null);
var mauiApp = MauiProgram.CreateMauiApp();
var window = mauiApp.Services.GetRequiredService<IApplication>()
    .CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
var dispatcher = DispatcherProvider.Current.GetForCurrentThread()!;
dispatcher.Dispatch(() =>
{
    window.Created();
    window.Activated();
});

var touchable = new List<VisualElement>();
await ShowScreenAsync();
while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    dispatcher.Dispatch(() => Touch(line.Trim()));
    await ShowScreenAsync();
}

void Touch(string line)
{
    var page = TopPage();
    var parts = line.Split(' ', 2);
    if (parts[0] == "swipe" && parts.Length == 2 && Enum.TryParse<SwipeDirection>(parts[1], true, out var direction))
    {
        var image = page.GetVisualTreeDescendants().OfType<Image>().FirstOrDefault(IsShown);
        image?.GestureRecognizers.OfType<SwipeGestureRecognizer>().FirstOrDefault(g => g.Direction == direction)?.SendSwiped(image, direction);
    }
    else if (line == "back")
    {
        window.BackButtonClicked();
    }
    else if (line == "sleep")
    {
        window.Deactivated();
        window.Stopped();
    }
    else if (line == "wake")
    {
        window.Resumed();
        window.Activated();
    }
    else if (int.TryParse(parts[0], out var number) && number >= 1 && number <= touchable.Count)
    {
        switch (touchable[number - 1])
        {
            case Button button:
                button.SendClicked();
                break;
            case Switch toggle:
                toggle.IsToggled = !toggle.IsToggled;
                break;
            case CheckBox checkBox:
                checkBox.IsChecked = !checkBox.IsChecked;
                break;
            case Entry entry when parts.Length == 2:
                entry.Text = parts[1];
                break;
            case Slider slider when parts.Length == 2 && double.TryParse(parts[1], out var value):
                slider.Value = value;
                break;
        }
    }
    else if (line.Length > 0)
    {
        Console.WriteLine($"? {line}");
    }
}

// Waits a moment for what the touch started, and while the busy indicator runs, then draws.
async Task ShowScreenAsync()
{
    await Task.Delay(300);
    for (var waited = 0; waited < 600 && IsBusy(); waited++)
    {
        await Task.Delay(100);
    }

    dispatcher.Dispatch(Draw);
}

bool IsBusy() => TopPage().GetVisualTreeDescendants().OfType<ActivityIndicator>().Any(indicator => indicator.IsRunning && IsShown(indicator));

void Draw()
{
    var page = TopPage();
    touchable.Clear();
    Console.WriteLine($"==== {page.Title}{(activity.IsInLockTaskMode ? " (locked mode)" : "")} ====");
    foreach (var element in page.GetVisualTreeDescendants().OfType<VisualElement>().Where(IsShown))
    {
        var text = element switch
        {
            Label label when !string.IsNullOrEmpty(label.Text) => label.Text,
            Image { Source: FileImageSource source } => $"picture: {Path.GetFileName(source.File)}",
            ActivityIndicator { IsRunning: true } => "(busy...)",
            Button button => Touchable(button, button.FontAttributes == FontAttributes.Bold ? $"[ *{button.Text}* ]" : $"[ {button.Text} ]"),
            Entry entry => Touchable(entry, $"entry: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}"),
            Switch toggle => Touchable(toggle, $"switch: {(toggle.IsToggled ? "on" : "off")}"),
            CheckBox checkBox => Touchable(checkBox, $"check box: {(checkBox.IsChecked ? "on" : "off")}"),
            Slider slider => Touchable(slider, $"slider: {slider.Value:0}"),
            _ => null
        };
        if (text is not null)
        {
            Console.WriteLine(text);
        }
    }

    Console.Write("> ");
}

Page TopPage() => ((NavigationPage)((Window)window).Page!).CurrentPage;

string Touchable(VisualElement element, string text)
{
    touchable.Add(element);
    return $"{touchable.Count,2}. {text}";
}

static bool IsShown(Element element) =>
    element is not VisualElement { IsVisible: false } && (element.Parent is null || IsShown(element.Parent));

using Android.App;
using Android.OS;

namespace DalteVia;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true)]
public class MainActivity : MauiAppCompatActivity
{
    /// <summary>
    /// The running activity, which AppControlService closes.
    /// </summary>
    public static MainActivity? Current { get; private set; }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        Current = this;
        // The kiosk runs in the locked mode, so customers can't leave the app.
        StartLockTask();
    }

    public void ExitKioskAndClose()
    {
        StopLockTask();
        FinishAndRemoveTask();
    }
}

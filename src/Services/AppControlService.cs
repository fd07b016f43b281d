/*
 * Runs the current MainActivity's ExitKioskAndClose on the UI thread, and does nothing when no
 * activity is current.
 */
using Android.App;

namespace DalteVia.Services;

public sealed class AppControlService : IAppControlService
{
    public void CloseApplication()
    {
        var activity = MainActivity.Current;
        activity?.RunOnUiThread(activity.ExitKioskAndClose);
    }
}

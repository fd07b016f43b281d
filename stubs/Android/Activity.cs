// Stand-in for Android's Activity (Android.App), with only the members the app calls. No device is
// here: the lock-task state and finishing are kept as plain state that the device stand-in and tests read.
namespace Android.App;

public class Activity
{
    public bool IsInLockTaskMode { get; private set; }
    public bool IsFinishing { get; private set; }

    /// <summary>What the system does to launch the activity: it runs OnCreate.</summary>
    public void PerformCreate(Android.OS.Bundle? savedInstanceState) => OnCreate(savedInstanceState);

    protected virtual void OnCreate(Android.OS.Bundle? savedInstanceState)
    {
    }

    public void RunOnUiThread(Action action) => action();

    public void StartLockTask() => IsInLockTaskMode = true;

    public void StopLockTask() => IsInLockTaskMode = false;

    public void FinishAndRemoveTask() => IsFinishing = true;
}

/// <summary>Stand-in for the attribute that declares an activity in the manifest.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
}

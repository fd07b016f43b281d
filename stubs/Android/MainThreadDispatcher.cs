// Stand-in for the main-thread dispatcher that MAUI's platform code registers on a device. On plain
// net10.0 none is registered and a changed bound value throws, so the device stand-in and the tests
// call DispatcherProvider.SetCurrent(new MainThreadDispatcherProvider()). One lock stands for the
// main thread: dispatched work runs under it, one piece at a time.
namespace Microsoft.Maui.Dispatching;

public sealed class MainThreadDispatcherProvider : IDispatcherProvider
{
    private readonly MainThreadDispatcher _dispatcher = new();

    public IDispatcher? GetForCurrentThread() => _dispatcher;
}

public sealed class MainThreadDispatcher : IDispatcher
{
    private readonly object _mainThread = new();

    public bool IsDispatchRequired => !Monitor.IsEntered(_mainThread);

    public bool Dispatch(Action action)
    {
        lock (_mainThread)
        {
            action();
        }

        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timer is needed by the app.");
}

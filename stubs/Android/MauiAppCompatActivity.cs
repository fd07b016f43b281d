// Stand-in for MAUI's Android activity, which exists only in MAUI's Android build.
namespace Microsoft.Maui;

public class MauiAppCompatActivity : Android.App.Activity
{
}

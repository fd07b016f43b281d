// Stand-in for Android's Bundle (Android.OS): the saved state handed to OnCreate, unused here.
namespace Android.OS;

public sealed class Bundle
{
}

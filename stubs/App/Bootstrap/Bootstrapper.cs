// Stand-in for the protected build's start-up hook, which HardwareFingerprint's constructors
// call first. Touch sets nothing up.
namespace App.Bootstrap
{
    internal static class Bootstrapper
    {
        internal static void Touch()
        {
        }
    }
}

/*
 * NetCorePrerequisite's installed check passes Minor.
 */
namespace PaintDotNet.Setup
{
    // NETCoreCheck's --rollforwardpolicy values.
    public enum RollForwardPolicy
    {
        Disable,
        LatestPatch,
        Minor,
        LatestMinor,
        Major,
        LatestMajor
    }
}

/*
 * Holds one string constant, reachable only from within this assembly.
 */
namespace OdinsSaga;

internal static class BuildInfo
{
    public const string Version = "0.1.4";
}

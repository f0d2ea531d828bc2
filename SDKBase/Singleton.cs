/*
 * Reuses the launcher core's Singleton<T> unchanged under the SDKBase namespace.
 */
namespace SDKBase
{
    public class Singleton<T> : Star.LauncherCore.Singleton<T> where T : new()
    {
    }
}

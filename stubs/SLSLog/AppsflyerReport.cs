// Stand-in for the SLSLog AppsFlyer hook, an ad-attribution service that is not rebuilt:
// Init() starts nothing.
namespace SLSLog
{
    public static class AppsflyerReport
    {
        public static void Init()
        {
        }
    }
}

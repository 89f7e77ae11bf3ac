// Stand-in for the AppLift AppBrain SDK: an interstitial shows once the SDK is initialised and closes at once.
namespace AppLift
{
    public static class AppBrain
    {
        private static readonly AdService ads = new AdService();
        internal static bool initialized;

        public static void Init() { initialized = true; }
        public static AdService GetAds() { return ads; }
    }

    public class AdService
    {
        /// <summary>Host: the interstitials shown so far.</summary>
        public int InterstitialsShown { get; private set; }

        public bool ShowInterstitial(bool showOnlyIfReady)
        {
            if (!AppBrain.initialized) return false;
            InterstitialsShown++;
            return true;
        }
    }
}

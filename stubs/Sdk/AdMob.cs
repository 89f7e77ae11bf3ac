// Stand-in for the AdMob plugin: a requested interstitial is always received; a displayed one closes at once.
using System;

public static class AdMob
{
    private static bool ready;

    public static event Action interstitialReceivedAdEvent;
    public static event Action<string> interstitialFailedToReceiveAdEvent;

    /// <summary>Host: the interstitials displayed so far.</summary>
    public static int InterstitialsShown { get; private set; }

    public static void init(string appId, string testDeviceId) { }

    public static void requestInterstital(string unitId, string testDeviceId)
    {
        ready = true;
        if (interstitialReceivedAdEvent != null) interstitialReceivedAdEvent();
    }

    public static bool isInterstitalReady() { return ready; }

    public static void displayInterstital()
    {
        if (!ready) return;
        ready = false;
        InterstitialsShown++;
    }
}

// Stand-in for the Fuse (Fuseboxx) SDK: a session starts when the component starts with an app ID; every zone has an
// ad, a shown ad closes at once and reports the zone's reward; the game configuration holds what the host sets.
using System;
using System.Collections.Generic;
using FuseMisc;
using UnityEngine;

public class FuseSDK : MonoBehaviour
{
    public string AndroidAppID;
    public string iOSAppID;
    public bool registerForPushNotifications;

    /// <summary>Host: Fuse's game configuration (set on Fuse's servers in the real game).</summary>
    public static readonly Dictionary<string, string> GameConfiguration = new Dictionary<string, string>();
    /// <summary>Host: the reward of each rewarded zone (set on Fuse's servers in the real game).</summary>
    public static readonly Dictionary<string, RewardedInfo> ZoneRewards = new Dictionary<string, RewardedInfo>();
    /// <summary>Host: the zones whose ads were shown, and the events and levels registered.</summary>
    public static readonly List<string> ShownAds = new List<string>();
    public static readonly List<string> Events = new List<string>();
    public static readonly List<int> Levels = new List<int>();

    public static event Action SessionStartReceived;
    public static event Action<FuseError> SessionLoginError;
    public static event Action GameConfigurationReceived;
    public static event Action<bool, FuseError> AdAvailabilityResponse;
    public static event Action AdWillClose;
    public static event Action<RewardedInfo> RewardedAdCompletedWithObject;
    public static event Action<string> NotificationAction;

    private void Start()
    {
        if (string.IsNullOrEmpty(AndroidAppID))
        {
            if (SessionLoginError != null) SessionLoginError(FuseError.SESSION_FAILURE);
            return;
        }
        if (SessionStartReceived != null) SessionStartReceived();
        if (GameConfigurationReceived != null) GameConfigurationReceived();
    }

    public static string GetGameConfigurationValue(string key)
    {
        string value;
        return GameConfiguration.TryGetValue(key, out value) ? value : null;
    }

    public static void PreloadAdForZoneID(string zoneId)
    {
        if (AdAvailabilityResponse != null) AdAvailabilityResponse(true, FuseError.NONE);
    }

    public static bool IsAdAvailableForZoneID(string zoneId) { return true; }

    public static void ShowAdForZoneID(string zoneId)
    {
        ShownAds.Add(zoneId);
        RewardedInfo reward;
        if (ZoneRewards.TryGetValue(zoneId, out reward) && RewardedAdCompletedWithObject != null) RewardedAdCompletedWithObject(reward);
        if (AdWillClose != null) AdWillClose();
    }

    public static void DisplayMoreGames() { ShownAds.Add("moregames"); }
    public static void DisplayNotifications() { }

    public static void RegisterEvent(string name, Dictionary<string, string> parameters) { Events.Add(name); }
    public static void RegisterEvent(string name, string paramName, string paramValue, string variableName, double variableValue) { Events.Add(name); }
    public static void RegisterLevel(int level) { Levels.Add(level); }
    public static void RegisterCurrency(int currencyType, int balance) { }
    public static void RegisterAndroidInAppPurchase(IAPState state, string purchaseToken, string productId, string orderId, DateTime purchaseTime, string developerPayload, double price, string currency) { }
}

namespace FuseMisc
{
    public enum FuseError { NONE, SESSION_FAILURE }
    public enum IAPState { PURCHASED, REFUNDED }

    public struct RewardedInfo
    {
        public string RewardItem;
        public int RewardAmount;
    }
}

// Stand-in for Prime31's Google Play Game Services and Etcetera plugins: sign-in succeeds (unless the host refuses it),
// the signed-in player's best scores are kept, a leaderboard shown is printed, and an alert is kept for the host until
// it presses one of its buttons.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class PlayGameServices
    {
        private static bool signedIn;

        /// <summary>Host: the best score submitted to each leaderboard, and what the last Play Games screen opened
        /// shows (the host takes it when it prints the screen).</summary>
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public static string Shown;
        /// <summary>Host: Play Games refuses to sign the player in (a test's call or the host's setting).</summary>
        public static bool RefusesSignIn;

        public static void authenticate()
        {
            signedIn = !RefusesSignIn;
            if (signedIn) GPGManager.OnAuthenticated("player");
            else GPGManager.OnAuthenticationFailed("sign-in refused");
        }

        public static bool isSignedIn() { return signedIn; }

        public static void submitScore(string leaderboardId, long score)
        {
            long best;
            if (signedIn && (!Scores.TryGetValue(leaderboardId, out best) || score > best)) Scores[leaderboardId] = score;
        }

        public static void showLeaderboard(string leaderboardId)
        {
            long best;
            Shown = "leaderboard " + leaderboardId + ": " + (Scores.TryGetValue(leaderboardId, out best) ? "player " + best : "no scores");
        }

        public static void showLeaderboards() { Shown = "leaderboards"; }
        public static void showAchievements() { Shown = "achievements"; }
    }

    public static class GPGManager
    {
        public static event Action<string> authenticationSucceededEvent;
        public static event Action<string> authenticationFailedEvent;
        public static event Action<string, bool> unlockAchievementSucceededEvent;
        public static event Action<string, string> unlockAchievementFailedEvent;

        internal static void OnAuthenticated(string playerId) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(playerId); }
        internal static void OnAuthenticationFailed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
    }
}

public static class EtceteraAndroid
{
    /// <summary>Host: the alert on screen (title, message, positive button, negative button), or null.</summary>
    public static string[] Alert;

    public static void showAlert(string title, string message, string positiveButton, string negativeButton)
    {
        Alert = new[] { title, message, positiveButton, negativeButton };
    }

    /// <summary>Host: presses the alert's button of that text (null cancels the alert); false if there is no such button.</summary>
    public static bool PressAlertButton(string button)
    {
        if (Alert == null || button != null && button != Alert[2] && button != Alert[3]) return false;
        Alert = null;
        EtceteraAndroidManager.OnAlertClosed(button);
        return true;
    }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
    public static event Action alertCancelledEvent;

    internal static void OnAlertClosed(string button)
    {
        if (button == null) { if (alertCancelledEvent != null) alertCancelledEvent(); }
        else if (alertButtonClickedEvent != null) alertButtonClickedEvent(button);
    }
}

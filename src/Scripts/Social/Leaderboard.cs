/*
 * Maps a game-wide LocalID to the leaderboard ID used by the active store. GetRemoteID chooses by
 * Sparrow's Android store: GooglePlayRemoteID for Google Play, GameCircleRemoteID for Amazon, and
 * the fixed UNKNOWN_LEADERBOARD string for any other store.
 */
using UnityEngine;

namespace RenviRel.Social
{
    public class Leaderboard : MonoBehaviour
    {
        public string LocalID;

        public string GooglePlayRemoteID;
        public string GameCenterRemoteID;
        public string GameCircleRemoteID;

        private const string unknownRemoteID = "UNKNOWN_LEADERBOARD";

        public string GetRemoteID()
        {
            // Requires a Sparrow instance, because its androidStore is read directly.
            Sparrow sparrow = Sparrow.GetInstance();
            switch (sparrow.androidStore)
            {
                case Sparrow.AndroidStore.GooglePlay:
                    return GooglePlayRemoteID;
                case Sparrow.AndroidStore.Amazon:
                    return GameCircleRemoteID;
                default:
                    return unknownRemoteID;
            }
        }

        public override string ToString()
        {
            // Doubled braces are escapes in string.Format, so the output looks like {LocalID:
            // best, RemoteID: ...}.
            return string.Format("{{LocalID: {0}, RemoteID: {1}}}", LocalID, GetRemoteID());
        }
    }
}

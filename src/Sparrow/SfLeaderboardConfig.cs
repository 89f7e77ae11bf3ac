using UnityEngine;

/// <summary>
/// A leaderboard of the game, keyed by its object's name.
/// </summary>
public class SfLeaderboardConfig : MonoBehaviour
{
}

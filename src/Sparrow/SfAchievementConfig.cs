using UnityEngine;

/// <summary>
/// An achievement of the game, keyed by its object's name.
/// </summary>
public class SfAchievementConfig : MonoBehaviour
{
}

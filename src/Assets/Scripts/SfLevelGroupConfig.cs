/*
 * Holds per-group level settings and finds the neighbouring groups by this transform's sibling
 * order under its parent.
 */
using UnityEngine;

/// <summary>
/// A group of levels, found at /Sparrow/levels/[group id]; the groups follow each other in their sibling order.
/// </summary>
public class SfLevelGroupConfig : MonoBehaviour
{
    public int nrOfLevels = 1;
    public int maxStars = 3;
    public bool lockLevels = true;
    public bool firstLevelIsUnlocked = true;
    public bool autoUnlockNextLevel = true;

    public SfLibLevelUserState GetLevelUserState(int level)
    {
        // Any index outside 0 to nrOfLevels-1 gives null, so with nrOfLevels 1 only level 0 gets a
        // state.
        if (level < 0 || level >= nrOfLevels)
        {
            return null;
        }
        return new SfLibLevelUserState(this, level);
    }

    public SfLevelGroupConfig GetNextGroup()
    {
        return GetSiblingGroup(1);
    }

    public SfLevelGroupConfig GetPrevGroup()
    {
        return GetSiblingGroup(-1);
    }

    private SfLevelGroupConfig GetSiblingGroup(int offset)
    {
        Transform levels = transform.parent;
        // The shifted index can leave the parent's range. A first group asked for offset -1 gets
        // -1 and null, and so does a group without a parent.
        int index = transform.GetSiblingIndex() + offset;
        if (levels == null || index < 0 || index >= levels.childCount)
        {
            return null;
        }
        return levels.GetChild(index).GetComponent<SfLevelGroupConfig>();
    }
}

using UnityEngine;

namespace UI.Dungeons
{
    /// <summary>
    /// One dungeon's part of the monster collection screen: the info panels of its monsters sit
    /// under it and find it as their parent.
    /// </summary>
    public class MonsterCollectionDungeon : MonoBehaviour
    {
    }
}

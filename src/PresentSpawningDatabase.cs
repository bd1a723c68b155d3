/*
 * Holds a tuning asset's serialized timings for two kinds of present, named basic and Ivi. Each
 * kind has a min and a max for the wait before its first spawn, for the wait between later spawns,
 * and for how long a present stays. The Ivi kind adds a single value,
 * m_iviPresentPostWatchSpawnDelay. The values are set in the asset and only read here; nothing in
 * this class checks that a min is no greater than its max, and nothing draws a value between them.
 */
using UnityEngine;

/// <summary>
/// When couriers come and how long they stay, in seconds, each drawn between a min and a max
/// (Data/PresentSpawningDatabase).
/// </summary>
public class PresentSpawningDatabase : ScriptableObject
{
    [SerializeField] private float m_basicPresentFirstSpawnTimeMin;
    [SerializeField] private float m_basicPresentFirstSpawnTimeMax;
    [SerializeField] private float m_basicPresentSpawnTimeMin;
    [SerializeField] private float m_basicPresentSpawnTimeMax;
    [SerializeField] private float m_basicPresentLifetimeMin;
    [SerializeField] private float m_basicPresentLifetimeMax;
    [SerializeField] private float m_iviPresentFirstSpawnTimeMin;
    [SerializeField] private float m_iviPresentFirstSpawnTimeMax;
    [SerializeField] private float m_iviPresentSpawnTimeMin;
    [SerializeField] private float m_iviPresentSpawnTimeMax;
    [SerializeField] private float m_iviPresentLifetimeMin;
    [SerializeField] private float m_iviPresentLifetimeMax;
    /// <summary>
    /// A single value rather than a min and max pair, unlike the other timings.
    /// </summary>
    [SerializeField] private float m_iviPresentPostWatchSpawnDelay;

    /// <summary>
    /// Getters only, so code outside this class cannot change the timings.
    /// </summary>
    public float BasicPresentFirstSpawnTimeMin { get { return m_basicPresentFirstSpawnTimeMin; } }
    public float BasicPresentFirstSpawnTimeMax { get { return m_basicPresentFirstSpawnTimeMax; } }
    public float BasicPresentSpawnTimeMin { get { return m_basicPresentSpawnTimeMin; } }
    public float BasicPresentSpawnTimeMax { get { return m_basicPresentSpawnTimeMax; } }
    public float BasicPresentLifetimeMin { get { return m_basicPresentLifetimeMin; } }
    public float BasicPresentLifetimeMax { get { return m_basicPresentLifetimeMax; } }
    public float IviPresentFirstSpawnTimeMin { get { return m_iviPresentFirstSpawnTimeMin; } }
    public float IviPresentFirstSpawnTimeMax { get { return m_iviPresentFirstSpawnTimeMax; } }
    public float IviPresentSpawnTimeMin { get { return m_iviPresentSpawnTimeMin; } }
    public float IviPresentSpawnTimeMax { get { return m_iviPresentSpawnTimeMax; } }
    public float IviPresentLifetimeMin { get { return m_iviPresentLifetimeMin; } }
    public float IviPresentLifetimeMax { get { return m_iviPresentLifetimeMax; } }
    public float IviPresentPostWatchSpawnDelay { get { return m_iviPresentPostWatchSpawnDelay; } }
}

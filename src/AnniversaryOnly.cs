using UnityEngine;

/// <summary>
/// Shows its object only during the anniversary, between two UTC timestamps.
/// </summary>
public class AnniversaryOnly : MonoBehaviour
{
    [SerializeField] private double m_startTimestamp;
    [SerializeField] private double m_endTimestamp;

    public void Refresh()
    {
        double now = DKCTime.UtcNowTimestamp;
        gameObject.SetActive(now >= m_startTimestamp && now < m_endTimestamp);
    }
}

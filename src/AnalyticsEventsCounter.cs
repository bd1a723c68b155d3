using MelriLor.Analytics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug overlay's analytics count: the events sent in the past hour.
/// </summary>
public class AnalyticsEventsCounter : MonoBehaviour
{
    [SerializeField] private Text m_text;

    void Update()
    {
        m_text.text = Analytics.Instance.EventCountPastHour.ToString();
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug overlay's frame rate: frames drawn per second, measured over each second.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    [SerializeField] private Text m_text;

    private int m_frames;
    private float m_elapsed;

    void Update()
    {
        m_frames++;
        m_elapsed += Time.unscaledDeltaTime;
        if (m_elapsed >= 1f)
        {
            m_text.text = Mathf.RoundToInt(m_frames / m_elapsed).ToString();
            m_frames = 0;
            m_elapsed = 0f;
        }
    }
}

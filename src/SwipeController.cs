using UnityEngine;

/// <summary>
/// Turns a sideways swipe over the dungeon into a move to the next or previous location, as the
/// top bar's arrows do. A tap that hit something can switch swipes off for a moment, so the drag
/// of that tap is not read as a swipe.
/// </summary>
public class SwipeController : SingletonInstance<SwipeController>
{
    [SerializeField]
    private float m_minSwipeDistance = 100f;

    private float m_disabledUntil;
    private bool m_pressed;
    private Vector3 m_pressPosition;

    public void DisableSwipeForSeconds(float seconds)
    {
        m_disabledUntil = Mathf.Max(m_disabledUntil, Time.time + seconds);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_pressed = true;
            m_pressPosition = Input.mousePosition;
        }
        else if (m_pressed && Input.GetMouseButtonUp(0))
        {
            m_pressed = false;
            float distance = Input.mousePosition.x - m_pressPosition.x;
            if (Time.time < m_disabledUntil || Mathf.Abs(distance) < m_minSwipeDistance)
            {
                return;
            }
            // A swipe to the left brings in the location on the right.
            if (distance < 0f)
            {
                EnvironmentTransitionAnimator.Instance.TransitionRight();
            }
            else
            {
                EnvironmentTransitionAnimator.Instance.TransitionLeft();
            }
        }
    }
}

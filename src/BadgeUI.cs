/*
 * Shows at most one of four badge slots on a UI element, chosen by badge type, and hides the rest;
 * the count slot is also given its number.
 */
using UnityEngine;
using UnityEngine.UI;

public class BadgeUI : MonoBehaviour {
  [SerializeField]
  private Badge m_exclaimBadge;
  [SerializeField]
  private Badge m_newBadge;
  [SerializeField]
  private CountBadge m_countBadge;
  [SerializeField]
  private Badge m_specialBadge;

  public void SetBadge(BadgeTypes type, int badgeCount) {
    Badge badge = null;
    switch (type) {
      case BadgeTypes.None:
        break;
      case BadgeTypes.New:
        badge = m_newBadge;
        break;
      case BadgeTypes.Exclaimation:
        badge = m_exclaimBadge;
        break;
      case BadgeTypes.Count:
        badge = m_countBadge;
        if (m_countBadge != null) {
          m_countBadge.SetCount(badgeCount);
        }

        break;
      case BadgeTypes.Special:
        badge = m_specialBadge;
        break;
    }

    // Each slot is compared with the chosen badge. For None the choice stays null, so every
    // assigned slot is hidden, and unassigned slots are skipped by Show.
    Show(m_exclaimBadge, badge == m_exclaimBadge);
    Show(m_newBadge, badge == m_newBadge);
    Show(m_countBadge, badge == m_countBadge);
    Show(m_specialBadge, badge == m_specialBadge);
  }

  private void Show(Badge badge, bool shouldShow) {
    if (badge != null) {
      badge.gameObject.SetActive(shouldShow);
    }
  }
}

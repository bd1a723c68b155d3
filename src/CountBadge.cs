/*
 * Shows a badge count as text, writing anything above 9 as "9+".
 */
using UnityEngine;
using UnityEngine.UI;

public class CountBadge : Badge {
  [SerializeField]
  private Text m_text;

  public void SetCount(int count) {
    string countStr = count <= 9 ? count.ToString() : "9+";
    m_text.text = countStr;
  }
}

/*
 * Scene holder for the three tutorial views. On Awake it hides them and registers itself with the
 * TutorialManager's view controller, which has no views until this Awake runs.
 */
using UnityEngine;

public class TutorialViewReferences : MonoBehaviour
{
	[SerializeField] private TutorialPopup m_popup;
	[SerializeField] private TutorialDarkenator m_darkenator;
	[SerializeField] private TutorialFinger m_finger;

	public TutorialPopup Popup{ get { return m_popup; }}
	public TutorialDarkenator Darkenator{ get { return m_darkenator; }}
	public TutorialFinger Finger{ get { return m_finger; }}

	private void Awake()
	{
		m_popup.Hide();
		m_darkenator.gameObject.SetActive(false);
		m_finger.gameObject.SetActive(false);
		ManagerCollection.Get<TutorialManager>().ViewController.SetViews(this);
	}
}

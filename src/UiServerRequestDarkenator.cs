/*
 * Controls an overlay: Initialise toggles the darkening, spinner and input-blocking objects
 * independently, while Show, Hide and SetVisible act on the first child transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiServerRequestDarkenator : MonoBehaviour
{
	public GameObject Darkenator;
	public GameObject InputBlocker;
	public GameObject Spinner;

	public void Initialise( bool darkinate, bool showSpinner, bool blockInput )
	{
		Darkenator.SetActive( darkinate );
		Spinner.SetActive( showSpinner );
		InputBlocker.SetActive( blockInput );
	}

	/// <summary>
	/// Needs at least one child, since GetChild(0) throws otherwise.
	/// </summary>
	public void Show()
	{
		transform.GetChild( 0 ).Show();
	}

	public void Hide()
	{
		transform.GetChild( 0 ).Hide();
	}

	public void SetVisible( bool visible )
	{
		transform.GetChild( 0 ).SetVisible( visible );
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// The base of every popup and section: the root object of its scene, which SceneTransitionManager
/// finds after loading the scene, places on its canvas and tells when it gains or loses focus.
/// </summary>
public class Popup : MonoBehaviour, IAnimationStateCompleteListener
{
    private Canvas m_popupCanvas;

    /// <summary>
    /// The canvas SceneTransitionManager sorts the popup on.
    /// </summary>
    public Canvas PopupCanvas
    {
        get { return m_popupCanvas; }
    }

    protected virtual void Awake()
    {
        m_popupCanvas = GetComponentInChildren<Canvas>(true);
    }

    /// <summary>
    /// Closes the popup, or the section if this is the current section.
    /// </summary>
    public virtual void Close()
    {
        CloseNow();
    }

    /// <summary>
    /// Closes at once: the top popup is popped, the current section is closed, and a popup lower
    /// in the stack is closed with the popups above it.
    /// </summary>
    public void CloseNow()
    {
        SceneTransitionManager sceneManager = SingletonInstance<SceneTransitionManager>.Instance;
        if (sceneManager.CurrentPopup == this)
        {
            sceneManager.PopPopup();
        }
        else if (sceneManager.CurrentSection == this)
        {
            sceneManager.CloseSection();
        }
        else
        {
            sceneManager.ClosePopup(gameObject.scene.name);
        }
    }

    /// <summary>
    /// Runs until the popup's scene has been unloaded.
    /// </summary>
    public IEnumerator WaitForClose()
    {
        while (this != null)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Returns true when the popup handled the back press itself; otherwise it is closed.
    /// </summary>
    public virtual bool BackPressed()
    {
        return false;
    }

    /// <summary>
    /// Brings what the popup shows up to date; called each time it gains focus.
    /// </summary>
    public virtual void Refresh()
    {
    }

    public virtual void OnPopupFocused()
    {
        StartCoroutine(RefreshOnceLoaded());
    }

    /// <summary>
    /// A popup focused by its own load refreshes once the load has finished, so that Refresh may
    /// load other popups.
    /// </summary>
    private IEnumerator RefreshOnceLoaded()
    {
        while (SingletonInstance<SceneTransitionManager>.Instance.IsLoadInProgress)
        {
            yield return null;
        }
        Refresh();
    }

    public virtual void OnPopupUnfocused()
    {
    }

    public virtual void OnPopupLoaded()
    {
    }

    public virtual void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}

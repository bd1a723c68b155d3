using UnityEngine;

/// <summary>
/// This behaviour controls the full screen darkenator.
/// </summary>
public class FullScreenDarkenator : MonoBehaviour , IInitialised
{
    // Inspector variables
    [SerializeField]
    private GameObject m_darkenatorContainer;
    [SerializeField]
    private GameObject m_spinnerContainer;
    // Private variables
    private uint m_disabledDarkenatorFlags;
    private uint m_disabledSpinnerFlags;
    /// <summary>
    /// Cached so that SetActive and Toggle run only when the state actually changes.
    /// </summary>
    private bool m_isDarkenatorEnabled;
    private bool m_isSpinnerEnabled;

    /// <summary>
    /// Initialise this instance.
    /// </summary>
    public void Initialise( )
    {
        // Cache variables
        m_darkenatorContainer.Hide( );
        // Kept in step with Hide so a later enable is seen as a change and re-activates the
        // container.
        m_isDarkenatorEnabled = false;
        m_spinnerContainer.Hide( );
        // With both flags false, the Toggle below deactivates the whole layer.
        m_isSpinnerEnabled = false;
        // Set defaults
        Toggle( );
    }

    /// <summary>
    /// Shutdown this instance.
    /// </summary>
    public void Shutdown( )
    {
    }

    /// <summary>
    /// Active/inactive depending on whether any of the game objects are enabled.
    /// </summary>
    private void Toggle( )
    {
        // Active if any of the game objects are active
        gameObject.SetActive( m_isDarkenatorEnabled || m_isSpinnerEnabled );
    }

    #region Darkenator
    /// <summary>
    /// Shows the darkenator.
    /// </summary>
    /// <param name="flag">Flag.</param>
    public void ShowDarkenator( DarkenatorFlag flag )
    {
        // Enable flags
        m_disabledDarkenatorFlags &= ~( uint ) flag;
        // Set enabled
        SetDarkenatorEnabled( m_disabledDarkenatorFlags == 0 );
    }

    /// <summary>
    /// Hides the darkenator.
    /// </summary>
    /// <param name="flag">Flag.</param>
    public void HideDarkenator( DarkenatorFlag flag )
    {
        // Disable flags
        m_disabledDarkenatorFlags |= ( uint ) flag;
        // Set enabled
        SetDarkenatorEnabled( m_disabledDarkenatorFlags == 0 );
    }

    /// <summary>
    /// Sets the darkenator enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    private void SetDarkenatorEnabled( bool enabled )
    {
        // Different value?
        if ( m_isDarkenatorEnabled != enabled )
        {
            // Set variable
            m_isDarkenatorEnabled = enabled;
            // Set visibility
            m_darkenatorContainer.SetActive( m_isDarkenatorEnabled );
            // Toggle
            Toggle( );
        }
    }
    #endregion
    #region Spinner
    /// <summary>
    /// Shows the spinner.
    /// </summary>
    /// <param name="flag">Flag.</param>
    public void ShowSpinner( DarkenatorFlag flag )
    {
        // Clears only this flag's bits, so the spinner still stays hidden while any other flag is
        // set. For example, a mask of 6 shown with flag 2 becomes 4, which is non-zero.
        m_disabledSpinnerFlags &= ~( uint ) flag;
        SetSpinnerEnabled( m_disabledSpinnerFlags == 0 );
    }

    /// <summary>
    /// Hides the spinner.
    /// </summary>
    /// <param name="flag">Flag.</param>
    public void HideSpinner( DarkenatorFlag flag )
    {
        // Setting bits is idempotent: hiding with the same flag twice still needs only one show to
        // undo it, since hides are not counted.
        m_disabledSpinnerFlags |= ( uint ) flag;
        SetSpinnerEnabled( m_disabledSpinnerFlags == 0 );
    }

    /// <summary>
    /// Sets the spinner enabled.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    private void SetSpinnerEnabled( bool enabled )
    {
        // Different value?
        if ( m_isSpinnerEnabled != enabled )
        {
            // Set variable
            m_isSpinnerEnabled = enabled;
            // Set visibility
            m_spinnerContainer.SetActive( m_isSpinnerEnabled );
            // Toggle
            Toggle( );
        }
    }
    #endregion
}

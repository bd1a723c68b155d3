/*
 * Fills a share panel for a trap with a localised title and message, its rarity, a frame display
 * and an instantiated copy of the trap's visual template. The visual is sorted in front of the
 * sharing canvas, and its animator is posed at a given animation time and then frozen, so the
 * panel shows a still frame. Clicking the panel fires the trap's trigger animation and a poke
 * sound unless the trap is already in its Triggered state.
 */
using UnityEngine;
using MelriLor.Localisation;
using MelriLor.Core;

public class TrapShare : ShareObject
{
    #region Serialized fields

    [SerializeField]
    private TrapFrameDisplay    m_display;
    [SerializeField]
    private CollectableFramePopulator m_framePopulator;
    [SerializeField]
    private Transform           m_trapContainer;
    [SerializeField]
    private CharacterBounds     m_trapBounds;

    #endregion

    #region Cached references

    private CharacterAnimator m_trapAnimator;
    private Trap m_trap;

    #endregion

    
    #region Public methods
    
    public void Populate(Trap trap, int animNameHash, float animNormalisedTime)
    {
        // m_trap must be set before CreateVisual, which reads its visuals and ID.
        m_trap = trap;
        
        m_objectRarity = trap.Rarity;
        
        var localisator = Singleton<Localisation>.Instance;
        
        string trapName = localisator.TranslateWithParameter(LocalisationStrings.GetTrapName(m_trap.Definition.ID));
        m_message = localisator.TranslateWithParameter(RandomMessageKey, trapName);

        m_title = localisator.Translate(m_titleKey);
        
        m_display.SetTrap(m_trap);

        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(trap);
        }
        
        CreateVisual(animNameHash, animNormalisedTime);
    }
    
    #endregion

    #region ShareObject member methods

    protected override void CreateVisual(int animNameHash, float normalisedAnimationTime)
    {
        TrapVisualDefinition definition = m_trap.Visuals;
        var visualsInstance = Instantiate(definition.Template);

        if (visualsInstance == null)
        {
            return;
        }

        visualsInstance.transform.localPosition = Vector3.zero;
        // Passing false keeps the local values, so the instance sits at the container's origin.
        visualsInstance.transform.SetParent(m_trapContainer, false);
        
        m_trapContainer.gameObject.SetActive(true);
        
        // Make the wham traps smaller so that they fit within the trap sharing frame.
        if (m_trap.Definition.ID == "trap_common_workload_wham_damage")
        {
            visualsInstance.transform.localScale = new Vector3(visualsInstance.transform.localScale.x * 0.65f, visualsInstance.transform.localScale.y * 0.65f, visualsInstance.transform.localScale.z * 0.65f);
        }
        
        // The sharing canvas's sorting order is the reference that SortInFront places the visual
        // against.
        int sortingOrder = ManagerCollection.Get<DKCShareManager>().SharingCanvas.sortingOrder;
        CollectableVisualsManager.SortInFront(visualsInstance, Layers.SubVisual, SortingLayers.UI, sortingOrder);

        // We trigger our Trap using an animator component somewhere in the trap's visual.
        m_trapAnimator = visualsInstance.GetComponentInChildren<CharacterVisualComponents>().Animator;
        
        // m_trapAnimator, used by OnClicked, comes from CharacterVisualComponents; this separately
        // found Animator is the one posed and frozen.
        Animator animatorToOffset = visualsInstance.GetComponentInChildren<Animator>();
        
        if (animatorToOffset == null)
        {
            return;
        }

        // A zero hash starts from time 0; any other hash plays at the given normalised time.
        if (animNameHash != 0)
        {
            animatorToOffset.Play(animNameHash, 0, normalisedAnimationTime);
        }
        else
        {
            animatorToOffset.Play(animNameHash, 0, 0.0f);
        }

        // disable animator so it is attack frame for share
        animatorToOffset.enabled = false;
        // With the animator disabled and its speed at 0, the pose set by Play stays fixed.
        animatorToOffset.speed = 0.0f;
        animatorToOffset.StopPlayback();
    }
    
    /// <summary>
    /// Relies on CreateVisual having assigned m_trapAnimator; clicks while it is in the Triggered
    /// state do nothing.
    /// </summary>
    public override void OnClicked()
    {
        if (!m_trapAnimator.IsCurrentState("Triggered"))
        {
            m_trapAnimator.Trigger();
            
            ManagerCollection.Get<CollectionSoundManager>().PlayPokeSound(m_trap, CollectionAudioKey.Attack);
        }
    }
    
    #endregion
}

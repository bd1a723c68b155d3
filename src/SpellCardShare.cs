/*
 * Fills a share panel for a spell card: sets its rarity, a localised title and a message built
 * from a random message key with the translated card name, then hands the card to the optional
 * frame populator and to the frame display. Creating a visual and clicking do nothing here.
 */
using UnityEngine;
using MelriLor.Localisation;
using MelriLor.Core;

public class SpellCardShare : ShareObject
{
    #region Serialized fields

    [SerializeField]
    private SpellCardFrameDisplay m_display;
    [SerializeField]
    private CollectableFramePopulator m_framePopulator;

    #endregion

    #region Public methods
    
    public void Populate(SpellCard spellCard)
    {
        m_objectRarity = spellCard.Definition.Rarity;
        
        var localisator = Singleton<Localisation>.Instance;
        
        string spellCardName = localisator.TranslateWithParameter(LocalisationStrings.GetSpellCardName(spellCard.Definition.ID));
        m_message = localisator.TranslateWithParameter(RandomMessageKey, spellCardName);
        
        m_title = localisator.Translate(m_titleKey);
        
        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(spellCard);
        }
        
        // Unlike m_framePopulator, m_display has no null check, so it must be assigned.
        m_display.SetSpellCard(spellCard);
    }

    #endregion

    #region ShareObject member methods

    // Unlike kobolds and traps, there's no visual on a spell card to add.
    protected override void CreateVisual(int animNameHash, float normalisedAnimationTime) { }

    public override void OnClicked() { }

    #endregion
}

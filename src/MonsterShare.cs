using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;

/// <summary>
/// Share frame for a monster: its rarity frame, its level and its visual. The monster's name is
/// the string "MONSTER_&lt;ID&gt;_NAME", as traps and spell cards name theirs.
/// </summary>
public class MonsterShare : ShareObject
{
    [SerializeField]
    private MonsterFrameDisplay m_display;

    [SerializeField]
    private CollectableFramePopulator m_framePopulator;

    [SerializeField]
    private Transform m_monsterContainer;

    private Defender m_defender;

    public void Populate(Defender defender)
    {
        m_defender = defender;
        m_objectRarity = defender.Rarity;

        var localisator = Singleton<Localisation>.Instance;

        string monsterName = localisator.Translate("MONSTER_" + defender.Id.ToUpperInvariant() + "_NAME");
        m_message = localisator.TranslateWithParameter(RandomMessageKey, monsterName);
        m_title = localisator.Translate(m_titleKey);

        m_display.SetDefender(defender, -1);

        if (m_framePopulator != null)
        {
            m_framePopulator.Populate(defender);
        }

        CreateVisual(0, 0.0f);
    }

    /// <summary>
    /// The visual stands in the container at its first pose; a monster with no visual prefab shows
    /// the frame alone.
    /// </summary>
    protected override void CreateVisual(int animNameHash, float animNormalisedTime)
    {
        GameObject template = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(m_defender.Definition).Template;
        if (template != null)
        {
            Instantiate(template, m_monsterContainer, false).SetActive(true);
        }
    }

    /// <summary>
    /// The shared monster stands still when tapped.
    /// </summary>
    public override void OnClicked()
    {
    }
}

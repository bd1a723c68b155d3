using MelriLor.Core;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player level popup: its details show the level and the XP towards the next, and a row
/// under them for each level's perk describes it.
/// </summary>
public class PlayerLevelPopup : Popup
{
    [SerializeField]
    private PlayerLevelDetailsPopulator m_details;
    [SerializeField]
    private Text m_perkTemplate;

    private void Start()
    {
        var spells = ManagerCollection.Get<CharacterManager>().SpellDatabase;
        foreach (PlayerLevelInfo perk in ManagerCollection.Get<PlayerLevel>().Perks)
        {
            string description = LocalisationStrings.GetFullSpellDescription(perk, spells.GetDefinitionByStringId(perk.SpellID));
            Instantiate(m_perkTemplate, m_details.transform).text = Singleton<Localisation>.Instance.TranslateWithParameter("PLAYER_LEVEL_PERK", perk.RequiredLevel, description);
        }
    }
}

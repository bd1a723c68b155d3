using System.Collections.Generic;

/// <summary>
/// Offered when some picked raiders are dead: reviving them all now costs the gems their
/// remaining revive time is worth. Without the gems the not-enough-gems popup opens and nobody is
/// revived.
/// </summary>
public class RevivePartyPopup : Popup
{
    public List<Character> Party { get; private set; }

    public int ReviveCost
    {
        get
        {
            int cost = 0;
            foreach (Defender defender in DeadDefenders())
            {
                cost += defender.DetermineCostToReviveNow();
            }
            return cost;
        }
    }

    public void Populate(List<Character> party)
    {
        Party = party;
    }

    public void RevivePressed()
    {
        if (!Profile.Instance.GetWallet(Currency.PremiumCurrency).Spend(ReviveCost, EconomyTracking.Context.None, "Revive Party"))
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGems);
            return;
        }
        foreach (Defender defender in DeadDefenders())
        {
            defender.Revive();
        }
        Close();
    }

    private List<Defender> DeadDefenders()
    {
        var dead = new List<Defender>();
        for (int i = 0; i < Party.Count; ++i)
        {
            Defender defender = Party[i] as Defender;
            if (defender != null && !defender.IsAlive())
            {
                dead.Add(defender);
            }
        }
        return dead;
    }
}

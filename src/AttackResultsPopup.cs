/// <summary>
/// The end of a PvP attack: both sides' results (who played, level, power, score, casualties),
/// shown until the player closes it; the attack is submitted after that.
/// </summary>
public class AttackResultsPopup : Popup
{
    public PVPResultPlayerPopulator.Result Local { get; private set; }
    public PVPResultPlayerPopulator.Result Remote { get; private set; }

    public void Populate(PVPResultPlayerPopulator.Result local, PVPResultPlayerPopulator.Result remote)
    {
        Local = local;
        Remote = remote;
    }
}

/*
 * Records the outcome of a raid the local player launched and turns it into two display records,
 * with the local player as attacker and the remote player as defender. SetValuesFromDefender takes
 * the defender's name, first monster and subscription from a leaderboard entry, and the other
 * public fields are assigned directly. GetPlayerResults then combines all of them.
 */
using Clicker.Core;
using AppServer;

public sealed class PvPAttackResult
{
    public string DefenderPlayerName;
    public string DefenderMonsterID;
    public string AttackerMonsterID;
    public int DefenderPowerLevel;
    public int AttackerPowerLevel;
    public int Location;
    public int AttackScore;
    public int AttackerCasualties;
    public int DefenderCasualties;
    public int TotalAttackers;
    public int TotalDefenders;
    public bool DefenderSubscribed;

    public void SetValuesFromDefender(LeaderboardEntry defender)
    {
        DefenderPlayerName = defender.alias ?? string.Empty;
        DefenderMonsterID = string.Empty;

        // Each link is checked, so an entry without user data or with an empty monster list leaves
        // DefenderMonsterID as the empty string instead of throwing.
        if(defender.u != null
        && defender.u.mon != null
        && defender.u.mon.Count > 0
        && defender.u.mon[0] != null)
        {
            DefenderMonsterID = defender.u.mon[0].id;
        }

        DefenderSubscribed = defender.IsSubscriber;
    }

    public void GetPlayerResults(out PVPResultPlayerPopulator.Result local, out PVPResultPlayerPopulator.Result remote)
    {
        local = new PVPResultPlayerPopulator.Result();
        remote = new PVPResultPlayerPopulator.Result();

        local.IsLocal = true;
        remote.IsLocal = false;
        local.IsAttacker = true;
        remote.IsAttacker = false;
        local.Name = string.Empty;
        remote.Name = DefenderPlayerName;

        local.MonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID(Location);
        remote.MonsterID = this.DefenderMonsterID;

        local.Location = Location;
        remote.Location = Location;

        // When no defender monster is known, the attacker's own avatar for this location is shown
        // on both sides.
        if(string.IsNullOrEmpty(remote.MonsterID))
        {
            remote.MonsterID = local.MonsterID;
        }

        local.PowerLevel = this.AttackerPowerLevel;
        remote.PowerLevel = this.DefenderPowerLevel;

        local.Score = this.AttackScore;
        remote.IsSubscribed = this.DefenderSubscribed;

        var generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        int maxPerGenerator = generatorManager.MaxGeneratorsPerGroup;
        // Scores split a fixed total. With MaxGeneratorsPerGroup 10 and AttackScore 3, the
        // defender is shown 7. An AttackScore above the maximum gives a negative defender score.
        remote.Score = maxPerGenerator - local.Score;

        local.Casualties = this.AttackerCasualties;
        remote.Casualties = this.DefenderCasualties;

        local.TotalSent = this.TotalAttackers;
        remote.TotalSent = this.TotalDefenders;
    }
}

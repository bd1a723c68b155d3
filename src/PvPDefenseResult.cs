/*
 * Describes a raid made on the local player and converts it into a local defender record and a
 * remote attacker record. It is built from an inbox message and, when one is available, the
 * attacker's leaderboard entry. Leaderboard values are set first, and message keys then fill in or
 * override the name, levels, power, score, casualties, totals, location and monster id. A missing
 * key leaves that field as the new Result has it. A present value that Convert cannot turn into an
 * int throws and ends the method.
 */
using System;
using MelriLor.Core;
using Clicker.Core;
using AppServer;

public sealed class PvPDefenseResult
{
    public IInboxMessage Message;
    public string AttackerAlias;
    public string AttackerMonsterId;
    public bool AttackerSubscribed;

    /// <summary>
    /// opponentLB may be null. In that case the alias and monster id stay null and
    /// AttackerSubscribed stays false, and GetPlayerResults covers this with its fallbacks.
    /// </summary>
    public PvPDefenseResult(IInboxMessage message, LeaderboardEntry opponentLB)
    {
        Message = message;

        if (opponentLB != null)
        {
            AttackerAlias = opponentLB.alias;
            AttackerMonsterId = opponentLB.monster_id;
            AttackerSubscribed = opponentLB.IsSubscriber;
        }
    }

    /// <summary>
    /// Reads the RaidedScore field, or 0 when it is absent. GetPlayerResults reads the separate
    /// "score" key instead.
    /// </summary>
    public int GetScore()
    {
        return Message.Get<int>(InboxManager.Fields.RaidedScore, 0);
    }

    public void GetPlayerResults(out PVPResultPlayerPopulator.Result local, out PVPResultPlayerPopulator.Result remote)
    {
        local = new PVPResultPlayerPopulator.Result();
        remote = new PVPResultPlayerPopulator.Result();

        local.IsLocal = true;
        remote.IsLocal = false;
        local.IsAttacker = false;
        remote.IsAttacker = true;

        local.Name = string.Empty;
        remote.Name = AttackerAlias ?? string.Empty;
        // The local subscription comes from the investor flag, not from the message.
        local.IsSubscribed = ManagerCollection.Get<InvestorManager>().IsInvestor;
        remote.IsSubscribed = AttackerSubscribed;

        object value;

        // Fallback for old message data format
        if (string.IsNullOrEmpty(remote.Name) && Message.Data.TryGetValue("alias", out value))
        {
            remote.Name = Convert.ToString(value);
        }

        if (Message.Data.TryGetValue("attacker_level", out value))
        {
            remote.PlayerLevel = Convert.ToInt32(value);
        }

        // The local level comes from PlayerLevel at call time, not from the message.
        local.PlayerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel();

        if (Message.Data.TryGetValue("attacker_power", out value))
        {
            remote.PowerLevel = Convert.ToInt32(value);
        }

        if (Message.Data.TryGetValue("defender_power", out value))
        {
            local.PowerLevel = Convert.ToInt32(value);
        }

        if (Message.Data.TryGetValue("score", out value))
        {
            local.Score = Convert.ToInt32(value);
        }

        var generatorManager = ManagerCollection.Get<CurrencyGeneratorManager>();
        int maxPerGenerator = generatorManager.MaxGeneratorsPerGroup;
        // The attacker score is the remainder of the fixed total. With MaxGeneratorsPerGroup 12
        // and a defender score of 5, the attacker is shown 7.
        remote.Score = maxPerGenerator - local.Score;

        if (Message.Data.TryGetValue("attackers_killed", out value))
        {
            remote.Casualties = Convert.ToInt32(value);
        }

        if (Message.Data.TryGetValue("defenders_killed", out value))
        {
            local.Casualties = Convert.ToInt32(value);
        }

        if (Message.Data.TryGetValue("attackers_total", out value))
        {
            remote.TotalSent = Convert.ToInt32(value);
        }

        if (Message.Data.TryGetValue("defenders_total", out value))
        {
            local.TotalSent = Convert.ToInt32(value);
        }

        // Location 0 is used when the message has no raid_location. The location picks both the
        // location name and the local avatar.
        int location = 0;

        if (Message.Data.TryGetValue("raid_location", out value))
        {
            location = Convert.ToInt32(value);
        }

        // Overwrites the empty name set above, so the local side is labelled by location instead
        // of by player.
        local.Name = LocalisationStrings.GetLocationName(location);
        local.MonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID(location);
        remote.MonsterID = AttackerMonsterId;

        // Order of precedence for the attacker monster: the message's monster_id beats the
        // leaderboard value, and the local avatar is used when both are empty.
        if (Message.Data.TryGetValue("monster_id", out value))
        {
            remote.MonsterID = Convert.ToString(value);
        }

        if (string.IsNullOrEmpty(remote.MonsterID))
        {
            remote.MonsterID = local.MonsterID;
        }
    }
}

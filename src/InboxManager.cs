using System;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.Services.Message;
using UnityEngine;

/// <summary>
/// The player's inbox: the messages the backend holds (taken in after each online refresh) and the
/// ones the game makes for itself, which are saved with the profile under "dkc:inbox".
/// </summary>
public class InboxManager : MonoBehaviour, IProfileDelegate, IInitialised
{
    /// <summary>
    /// Names of the fields a message's data holds, and the values some of them take.
    /// </summary>
    public static class Fields
    {
        public const string Title = "title";
        public const string Body = "body";
        public const string MessageTypeEnum = "message_type_enum";
        public const string EventID = "event_id";
        public const string ProductID = "product_id";
        public const string DeepLink = "deeplink";
        public const string DailyLoginEventType = "daily_login_type";
        public const string RaidedScore = "score";
        public const string MonthlyCardReward = "monthly_card_reward";

        public const string SoftCurrency = "soft_currency";
        public const string PremiumCurrency = "premium_currency";
        public const string PrestigeCurrency = "prestige_currency";
        public const string RaidKeyCurrency = "raid_key_currency";
        public const string PoisonCurrency = "poison_currency";
        public const string ChestID = "chest_id";
        public const string RewardID = "reward_id";

        public const string DefenderId = "defender_id";
        public const string DefenderLevel = "defender_level";
        public const string DefenderDuplicates = "defender_duplicates";
        public const string DefenderType = "defender_type";
        public const string DefenderTypeDefender = "defender";
        public const string DefenderTypeSpellCard = "spell";
        public const string DefenderTypeTrap = "trap";
        public const string DefenderTypeRelic = "relic";
        public const string DefenderAssignType = "defender_assign_type";
        /// <summary>
        /// A CharacterReward.RewardType name.
        /// </summary>
        public const string AssignTypeAdd = "Add";

        public const string Command = "command";
        public const string CommandParameter = "command_parameter";
        public const string AutoClaim = "auto_claim";
        public const string RemoveOnCollect = "remove_on_collect";
        public const string ToggleOn = "true";
        public const string ToggleOff = "false";

        public const string RequiredCountry = "required_country";
        public const string RequiredVersion = "required_version";
        public const string RequiredVersionParameter = "required_version_type";
        public const string VersionTypeAny = "any";
        public const string VersionTypeEqual = "equal";
        public const string VersionTypeEqualOrGreater = "equal_or_greater";
        public const string VersionTypeEqualOrLower = "equal_or_lower";
        public const string VersionTypeGreater = "greater";
        public const string VersionTypeLower = "lower";
    }

    /// <summary>
    /// What a command message (the Command field) has the game do.
    /// </summary>
    public enum InboxMessageCommand
    {
        SaveKVSLocally,
        SaveGeneratorInfoLocally,
        AddPlayerXP,
        SetPlayerLevel,
        SetSoftCurrency
    }

    /// <summary>
    /// Where a message (the RequiredCountry field) may be shown.
    /// </summary>
    public enum InboxMessageCountry
    {
        Global,
        OnlyChina,
        NotChina
    }

    private const string ProfileKey = "dkc:inbox";

    public event Action OnMessagesChanged = delegate { };

    private readonly List<IInboxMessage> m_messages = new List<IInboxMessage>();
    private OnlineServiceManager m_onlineServiceManager;

    public void Initialise()
    {
        m_onlineServiceManager = ManagerCollection.Get<OnlineServiceManager>();
        m_onlineServiceManager.Refresher.RefreshStepCompleted += RefreshStepCompleted;
    }

    /// <summary>
    /// The unexpired messages of a type, in a new list.
    /// </summary>
    public List<IInboxMessage> GetMessages(InboxMessageType type)
    {
        var messages = new List<IInboxMessage>();
        foreach (var message in m_messages)
        {
            if (message.MessageType == type && message.ExpiryDate > DKCTime.UtcNow)
            {
                messages.Add(message);
            }
        }
        return messages;
    }

    public IInboxMessage GetLeaderboardRewardMessage(int eventId, int messageId)
    {
        foreach (var message in GetMessages(InboxMessageType.LeaderboardEvent))
        {
            if (message.EventID == eventId && message.TypedMessageID == messageId)
            {
                return message;
            }
        }
        return null;
    }

    public void AddClientOnlyMessage(ClientOnlyInboxMessage message)
    {
        m_messages.Add(message);
        SingletonInstance<Profile>.Instance.QueueSave(this);
        OnMessagesChanged();
    }

    /// <summary>
    /// Marks a message in the inbox read (see MarkClaimed), then grants a customer support
    /// message's rewards or runs a command message's command.
    /// </summary>
    public bool ClaimMessage(IInboxMessage message)
    {
        if (!MarkClaimed(message))
        {
            return false;
        }
        if (message.MessageType == InboxMessageType.CustomerSupport)
        {
            InboxManagerHelpers.ClaimReward(message);
        }
        else if (message.MessageType == InboxMessageType.CommandMessage)
        {
            RunCommand(message);
        }
        return true;
    }

    /// <summary>
    /// Marks a message in the inbox read, at the backend first for an online one, and takes it out
    /// unless its RemoveOnCollect field is off. False for a message that is read, not in the inbox,
    /// or that the backend would not mark.
    /// </summary>
    bool MarkClaimed(IInboxMessage message)
    {
        if (message == null || message.IsRead || !m_messages.Contains(message))
        {
            return false;
        }
        if (message is OnlineInboxMessage && !m_onlineServiceManager.GetPCubedService<MessagingService>().MarkMessageRead(message.GUID).IsSuccessful)
        {
            DKCLog.Warning("InboxManager | could not claim message {0}", message.GUID);
            return false;
        }
        message.IsRead = true;
        if (message.Get(Fields.RemoveOnCollect, Fields.ToggleOn) != Fields.ToggleOff)
        {
            m_messages.Remove(message);
        }
        SingletonInstance<Profile>.Instance.QueueSave(this);
        OnMessagesChanged();
        return true;
    }

    /// <summary>
    /// Claims every customer support message, the ones that carry rewards.
    /// </summary>
    public void ClaimAllRewardMessages()
    {
        var messages = GetMessages(InboxMessageType.CustomerSupport);
        messages.RemoveAll(message => !MarkClaimed(message));
        if (messages.Count > 0)
        {
            InboxManagerHelpers.ClaimMultipleRewards(ref messages);
        }
    }

    void RunCommand(IInboxMessage message)
    {
        switch ((InboxMessageCommand)message.Get(Fields.Command, -1))
        {
            case InboxMessageCommand.SaveKVSLocally:
                InboxManagerHelpers.ExportKVS();
                break;
            case InboxMessageCommand.SaveGeneratorInfoLocally:
                InboxManagerHelpers.ExportGeneratorInfo();
                break;
            case InboxMessageCommand.AddPlayerXP:
                InboxManagerHelpers.AddPlayerXP(message);
                break;
            case InboxMessageCommand.SetPlayerLevel:
                InboxManagerHelpers.SetPlayerLevel(message);
                break;
            case InboxMessageCommand.SetSoftCurrency:
                InboxManagerHelpers.SetSoftCurrency(message);
                break;
        }
    }

    /// <summary>
    /// Takes a message out; an online one is marked read at the backend so it does not return.
    /// </summary>
    public void RemoveMessage(IInboxMessage message)
    {
        if (!m_messages.Remove(message))
        {
            return;
        }
        if (message is OnlineInboxMessage)
        {
            m_onlineServiceManager.GetPCubedService<MessagingService>().MarkMessageRead(message.GUID);
        }
        SingletonInstance<Profile>.Instance.QueueSave(this);
        OnMessagesChanged();
    }

    /// <summary>
    /// After the refresher's Messages step: the backend's messages replace the online ones held,
    /// keeping the ones already taken in; a new one marked AutoClaim is claimed at once.
    /// </summary>
    void RefreshStepCompleted(OnlineServiceRefresher.RefreshStep step)
    {
        if (step != OnlineServiceRefresher.RefreshStep.Messages)
        {
            return;
        }
        // A copy: claiming a message marks it read, which takes it out of the service's list.
        var backendMessages = new List<PCubedMessage>(m_onlineServiceManager.GetPCubedService<MessagingService>().AllMessages);
        var guids = new HashSet<string>();
        bool changed = false;
        foreach (var backendMessage in backendMessages)
        {
            guids.Add(backendMessage.GUID);
            object type;
            if (Find(backendMessage.GUID) != null || !backendMessage.Data.TryGetValue(Fields.MessageTypeEnum, out type)
                || !Enum.IsDefined(typeof(InboxMessageType), Convert.ToInt32(type)))
            {
                continue;
            }
            var message = new OnlineInboxMessage((InboxMessageType)Convert.ToInt32(type), backendMessage);
            if (InboxManagerHelpers.MeetsRequirements(message))
            {
                m_messages.Add(message);
                changed = true;
                if (message.IsBoolToggled(Fields.AutoClaim))
                {
                    ClaimMessage(message);
                }
            }
        }
        changed |= m_messages.RemoveAll(message => message is OnlineInboxMessage && !guids.Contains(message.GUID)) > 0;
        if (changed)
        {
            OnMessagesChanged();
        }
    }

    IInboxMessage Find(string guid)
    {
        return m_messages.Find(message => message.GUID == guid);
    }

    /// <summary>
    /// Saves the messages the game made for itself; online ones come from the backend again.
    /// </summary>
    public void SaveProfile()
    {
        var saved = new List<Value>();
        foreach (var message in m_messages)
        {
            var local = message as LocalInboxMessage;
            if (local == null || local is OnlineInboxMessage)
            {
                continue;
            }
            saved.Add(new DictionaryValue(new Dictionary<string, Value>
            {
                { "c", local is ClientOnlyInboxMessage },
                { "g", local.GUID },
                { "t", (int)local.MessageType },
                { "p", (int)local.Priority },
                { "r", (int)local.RecipientType },
                { "id", local.TypedMessageID },
                { "e", local.ExpiryDate },
                { "rd", local.IsRead },
                { "d", MiniJSON.Json.Serialize(local.Data) }
            }));
        }
        KeyValueStorage.SetList(ProfileKey, saved);
    }

    public void LoadProfile()
    {
        m_messages.Clear();
        ListValue saved;
        if (!KeyValueStorage.TryGetKeyValue(ProfileKey, out saved))
        {
            return;
        }
        foreach (DictionaryValue entry in saved)
        {
            var type = (InboxMessageType)entry.Get("t", 0);
            var priority = (ClientInboxMessagePriority)entry.Get("p", 0);
            var data = MiniJSON.Json.Deserialize(entry.Get("d", "{}")) as IDictionary<string, object>;
            var message = entry.Get("c", false)
                ? new ClientOnlyInboxMessage(entry.Get<string>("g", null), type, priority, data)
                : new LocalInboxMessage(type, priority, entry.Get("id", 0), data) { GUID = entry.Get<string>("g", null) };
            message.RecipientType = (MessageRecipientType)entry.Get("r", 0);
            message.SetExpiryDate(entry.Get("e", DateTime.MinValue));
            message.IsRead = entry.Get("rd", false);
            m_messages.Add(message);
        }
    }

    public void PostLoadProfile()
    {
    }
}

/*
 * Builds debug and test inbox messages, applies the rewards and commands that inbox messages
 * carry, and checks a message's version and country requirements. The generator debug path reads
 * the currency generator manager's global, per-location and per-rack multipliers. It writes them
 * into a string dictionary keyed by readable labels, which can be saved as JSON under the
 * persistent data path and read back. Claiming turns a message's fields into one RewardContent:
 * currency amounts, chest IDs, reward IDs and defender lists. That content is wrapped in a
 * FakeChest and handed to the ChestRewardManager. Chest, reward and character parsing all split
 * their ID lists with one shared static separator array, which is the only static field here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class InboxManagerHelpers
{
    // ------------------------------------------------------------------------
    // GetCurrentGeneratorInfo
    // ------------------------------------------------------------------------
    public class GeneratorInfo : MelriLor.Core.Collections.SerializableDictionary<string, string> { }
    /// <summary>
    /// File name used by ExportGeneratorInfo. It is joined to Application.persistentDataPath by
    /// GeneratorInfoSavePath.
    /// </summary>
    public const string GeneratorInfoFileName = "GeneratorInfo.data";

    /// <summary>
    /// timeStampNow is computed once and passed to every multiplier, so "Multiplier Now", "IsDone"
    /// and "Time Remaining" in all entries refer to the same moment. Entries are added in a fixed
    /// order. First comes the collection time, then the global multipliers. Then, for each unlocked
    /// location, its own multipliers, an optional trophy entry, and the multipliers of each
    /// unlocked rack.
    /// </summary>
    public static GeneratorInfo GetCurrentGeneratorInfo()
    {
        var manager = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>();
        DateTime timeNow = DKCTime.UtcNow;
        double timeStampNow = DKCTime.ToTimestamp(timeNow);
        GeneratorInfo info = new GeneratorInfo();
        // The value holds three lines: the long date, the long time, and the raw timestamp that
        // every later "now" comparison uses.
        info.Add("DateTime Collected", string.Format("{0} @ {1}\n{2}", timeNow.ToLongDateString(), timeNow.ToLongTimeString(), timeStampNow.ToString()));

        string locationName = "Global";
        AddDebugMultipliers(manager.ValueMultipliers, manager.SpeedMultipliers, locationName, timeStampNow, info);

        // Only the first GeneratorGroupsUnlocked groups are visited. locationIndex is both the
        // group index and the index used to look up the localised location name.
        for (int locationIndex = 0; locationIndex < manager.GeneratorGroupsUnlocked; ++locationIndex)
        {
            var location = manager.GetCurrencyGeneratorGroup(locationIndex);

            locationName = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(locationIndex));
            AddDebugMultipliers(location.ValueMultipliers, location.SpeedMultipliers, locationName, timeStampNow, info);

            // The trophy multiplier is not a timed multiplier, so AddDebugMultipliers never shows
            // it. It gets its own entry, but only when it is above 1.0; a value of exactly 1.0
            // adds nothing.
            double trophyMultiplier = location.GetTrophyMultiplier();
            if (trophyMultiplier > 1.0)
            {
                // Start and end are the timestamps of DateTime.MinValue and DateTime.MaxValue. The
                // formatter prints "Forever/Permanent" when these convert back to exactly those
                // values. The start value and the current value are the same number, and isDone is
                // always false here.
                string trophyMultiplierString = DebugMultiplierString(trophyMultiplier, trophyMultiplier, DKCTime.ToTimestamp(DateTime.MinValue), DKCTime.ToTimestamp(DateTime.MaxValue), timeStampNow, Clicker.Core.MultiplierTypes.Trophy, false);
                info.Add(string.Format("{0} Trophy ValueMultiplier", locationName), trophyMultiplierString);
            }

            // Racks are indexed from 0 within each location, and CountUnlockedGenerators is
            // evaluated again on every pass.
            for (int rackIndex = 0; rackIndex < location.CountUnlockedGenerators(); ++rackIndex)
            {
                var rack = location.GetGenerator(rackIndex);

                // The rack label joins the translated location and room names. Its keys then read
                // like "<location> @ <room> ValueMultiplier 1/3".
                string rackName = string.Format("{0} @ {1}",
                    MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetLocationName(locationIndex)),
                    MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(LocalisationStrings.GetRoomName(locationIndex, rackIndex)));
                AddDebugMultipliers(rack.ValueMultipliers, rack.SpeedMultipliers, rackName, timeStampNow, info);
            }
        }

        return info;
    }

    /// <summary>
    /// Samples the multiplier at its own StartTime and at now, so the output shows both the
    /// starting value and the current value. IsDone is also evaluated at now.
    /// </summary>
    static string DebugMultiplierString(Clicker.Core.CurrencyGeneratorMultiplier multiplier, double now)
    {
        double startValue = multiplier.GetValue(multiplier.StartTime);
        double valueNow = multiplier.GetValue(now);
        bool isDone = multiplier.IsDone(now);

        return DebugMultiplierString(startValue, valueNow, multiplier.StartTime, multiplier.EndTime, now, multiplier.Type, isDone);
    }

    /// <summary>
    /// Formats one multiplier into a multi-line block: starting value, current value, type with
    /// online/offline tags, time range, and done flag. Each value is printed twice: once with
    /// currency formatting and once raw with up to two decimals under "0.##". For example, 1.5
    /// prints "1.5" and 2.0 prints "2".
    /// </summary>
    static string DebugMultiplierString(double value, double valueNow, double startTimeStamp, double endTimeStamp, double now, Clicker.Core.MultiplierTypes multiplierType, bool isDone)
    {
        DateTime startTime = DKCTime.ToDateTime(startTimeStamp);
        DateTime endTime = DKCTime.ToDateTime(endTimeStamp);
        string timeRange = string.Empty;

        // The permanent label needs both ends to be the exact extremes. Any other range prints its
        // dates, raw timestamps, length and remaining time.
        if (startTime == DateTime.MinValue && endTime == DateTime.MaxValue)
        {
            timeRange = "Time Range: Forever/Permanent";
        }
        else
        {
            // The length comes from the DateTime difference. For example, a start of 10:00 and an
            // end of 10:30 gives 1800 seconds.
            TimeSpan ts = (endTime - startTime);
            double timeLength = ts.TotalSeconds;
            timeRange = string.Format("Time Range: ({0} , {1})",
                string.Format("{0}@{1}", startTime.ToShortDateString(), startTime.ToShortTimeString()),
                string.Format("{0}@{1}", endTime.ToShortDateString(), endTime.ToShortTimeString()));

            timeRange += string.Format("\nTime Stamp: ({0} , {1})",
                startTimeStamp,
                endTimeStamp);

            timeRange += string.Format("\nTime Length: {0} ({1}",
                timeLength.TimeToString(),
                timeLength);

            // Remaining time is the raw timestamp difference in seconds. It goes negative once the
            // end has passed and is not clamped.
            timeRange += string.Format("\nTime Remaining: {0}",
                endTimeStamp - now);
        }

        // A flags subset test: true only when every bit of the type lies within AllOnline. A type
        // whose bits lie in both masks is tagged "Online Offline". A type with bits outside both
        // masks gets no tag, and the " - " suffix is left off.
        bool isOnline = (multiplierType & Clicker.Core.MultiplierTypes.AllOnline) == multiplierType;
        string onlineString = isOnline ? "Online" : string.Empty;

        bool isOffline = (multiplierType & Clicker.Core.MultiplierTypes.AllOffline) == multiplierType;
        string offlineString = isOffline ? "Offline" : string.Empty;

        string type = string.Format("Spell Type: {0}", multiplierType.ToString());
        if (isOnline || isOffline)
        {
            type += " - " + onlineString + " " + offlineString;
        }

        return string.Format("Multiplier: {0}\nMultiplier Now: {1}\n{2}\n{3}\nIsDone: {4}",
            string.Format("{0} ({1})", value.CurrencyToString(2, false, false), value.ToString("0.##")),
            string.Format("{0} ({1})", valueNow.CurrencyToString(2, false, false), valueNow.ToString("0.##")),
            type,
            timeRange,
            isDone);
    }

    /// <summary>
    /// Returns one formatted string per multiplier, in list order. An empty list gives an empty
    /// result.
    /// </summary>
    private static List<string> DebugMultipliersString(List<Clicker.Core.CurrencyGeneratorMultiplier> multipliers, double now)
    {
        List<string> strings = new List<string>();
        for (int multipliersIndex = 0; multipliersIndex < multipliers.Count; ++multipliersIndex)
        {
            var multiplier = multipliers[multipliersIndex];
            string timedMultiplierString = InboxManagerHelpers.DebugMultiplierString(multiplier, now);
            strings.Add(timedMultiplierString);
        }

        return strings;
    }

    /// <summary>
    /// Writes each timed value multiplier, then each timed speed multiplier, under a key made of
    /// the prefix, the kind, and a 1-based position out of the count. For example, two value
    /// multipliers under "Global" become "Global ValueMultiplier 1/2" and "Global ValueMultiplier
    /// 2/2". Only TimedMultipliers are read. Entries go in with container.Add, so each key must not
    /// already be present.
    /// </summary>
    private static void AddDebugMultipliers(Clicker.Core.MultiplierCollection valueMultipliers, Clicker.Core.MultiplierCollection speedMultipliers, string prefix, double now, IDictionary<string, string> container)
    {
        var timedValues = DebugMultipliersString(valueMultipliers.TimedMultipliers, now);
        for (int index = 0; index < timedValues.Count; ++index)
        {
            string key = string.Format("{0} ValueMultiplier {1}/{2}", prefix, index + 1, timedValues.Count);
            container.Add(key, timedValues[index]);
        }

        var timedSpeeds = DebugMultipliersString(speedMultipliers.TimedMultipliers, now);
        for (int index = 0; index < timedSpeeds.Count; ++index)
        {
            string key = string.Format("{0} SpeedMultiplier {1}/{2}", prefix, index + 1, timedSpeeds.Count);
            container.Add(key, timedSpeeds[index]);
        }
    }

    /// <summary>
    /// Takes a fresh snapshot and records the destination path as one more entry. It then
    /// serialises the dictionary with JsonUtility and overwrites the file at that path with the
    /// ASCII bytes. GetSavedGeneratorInfo decodes with the same encoding.
    /// </summary>
    public static void SaveGeneratorInfoLocally(string fileName)
    {
        GeneratorInfo info = GetCurrentGeneratorInfo();

        // Despite its name, message holds the full file path. It is used both as the "Save Path"
        // entry and as the write target.
        string message = GeneratorInfoSavePath(fileName);
        info.Add("Save Path", message);
        string infoJSON = JsonUtility.ToJson(info);
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(infoJSON);

        System.IO.File.WriteAllBytes(message, bytes);
        Debug.Log("Exported Generator Info to " + message);
    }

    /// <summary>
    /// Joins the directory and the name with a forward slash; fileName is not checked.
    /// GetSavedGeneratorInfo builds the same path inline, so a change here must be made there too.
    /// </summary>
    public static string GeneratorInfoSavePath(string fileName)
    {
        return Application.persistentDataPath + "/" + fileName;
    }

    /// <summary>
    /// Returns null when the file does not exist or when reading it throws an IOException. Other
    /// exceptions, such as those from JSON parsing, are not caught here.
    /// </summary>
    public static GeneratorInfo GetSavedGeneratorInfo(string fileName)
    {
        try
        {
            if (System.IO.File.Exists(Application.persistentDataPath + "/" + fileName))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + fileName);
                if (bytes != null)
                {
                    var ascii = System.Text.Encoding.ASCII;
                    string infoJSON = ascii.GetString(bytes);
                    GeneratorInfo info = JsonUtility.FromJson<GeneratorInfo>(infoJSON);
                    return info;
                }
            }
        }
        catch (System.IO.IOException)
        {

        }
        return null;
    }

    // ------------------------------------------------------------------------
    // Defence Message
    // ------------------------------------------------------------------------
    public static ClientOnlyInboxMessage FakeDefenceMessage(int defenceKeys)
    {
        // Client-only Raided message whose RaidedScore field carries defenceKeys. Like the other
        // client-only builders, it gets a fresh GUID, DefaultPriority, and an expiry seven days
        // after the current UTC time.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake Defense Message");
        messageData.Add(InboxManager.Fields.RaidedScore, defenceKeys);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.Raided, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    // ------------------------------------------------------------------------
    // Login Message
    // ------------------------------------------------------------------------
    public static ClientOnlyInboxMessage FakeDailyLoginMessage(string type)
    {
        // The event type string is stored as given, with no check against known event types.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake DailyLogin Message");
        messageData.Add(InboxManager.Fields.DailyLoginEventType, type);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.DailyLoginEvent, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    // ------------------------------------------------------------------------
    // Deeplink Message
    // ------------------------------------------------------------------------
    public static ClientOnlyInboxMessage FakeDeepLinkMessage(string link)
    {
        // The link is stored unmodified under the DeepLink field of an ExternalDeeplink message.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake DeepLink Message");
        messageData.Add(InboxManager.Fields.DeepLink, link);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.ExternalDeeplink, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    // ------------------------------------------------------------------------
    // Command Message - Example uses: Local PCubed Online State Save and Generator State Save
    // Note: can have one command per message. But you can also do more than 1 message. 
    // ------------------------------------------------------------------------
    public static IInboxMessage FakeExportKVSLocallyMessage()
    {
        // Unlike the client-only builders, this creates a LocalInboxMessage with SpecialOffer
        // priority, the User recipient type, and a 24-hour expiry. The command is stored as the
        // enum's int value. The auto-claim and remove-on-collect flags are stored as the
        // ToggleOn/ToggleOff field constants.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake Export KVS Message");
        messageData.Add(InboxManager.Fields.Command, (int)InboxManager.InboxMessageCommand.SaveKVSLocally);
        messageData.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
        messageData.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
        messageData.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
        {
            // The constructor takes no GUID, so a fresh one is assigned after construction.
            LocalInboxMessage message = new LocalInboxMessage(InboxMessageType.CommandMessage, ClientInboxMessagePriority.SpecialOffer, 0, messageData);
            message.RecipientType = MelriLor.PCubed.Services.Message.MessageRecipientType.User;
            message.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
            message.GUID = System.Guid.NewGuid().ToString();
            return message;
        }
    }

    public static IInboxMessage FakeExportGeneratorInfoLocallyMessage()
    {
        // Same shape as the KVS export message, except the command is SaveGeneratorInfoLocally.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake Export Generator Info Message");
        messageData.Add(InboxManager.Fields.Command, (int)InboxManager.InboxMessageCommand.SaveGeneratorInfoLocally);
        messageData.Add(InboxManager.Fields.AutoClaim, InboxManager.Fields.ToggleOn);
        messageData.Add(InboxManager.Fields.RemoveOnCollect, InboxManager.Fields.ToggleOff);
        messageData.Add(InboxManager.Fields.Body, "Press Collect to save Profile to device\nPress GO! to remove message from Inbox.\nSave Directory: " + UnityEngine.Application.persistentDataPath);
        {
            LocalInboxMessage message = new LocalInboxMessage(InboxMessageType.CommandMessage, ClientInboxMessagePriority.SpecialOffer, 0, messageData);
            message.RecipientType = MelriLor.PCubed.Services.Message.MessageRecipientType.User;
            message.SetExpiryDate(DKCTime.UtcNow.AddHours(24.0));
            message.GUID = System.Guid.NewGuid().ToString();
            return message;
        }
    }

    // ------------------------------------------------------------------------
    // Customer Support (Is like the RaidChest Deeplink - carry multiple items inside a single message)
    // ------------------------------------------------------------------------
    public static ClientOnlyInboxMessage FakeCustomerSupportMessage(double softCurrencySeconds = 0, int premiumCurrency = 0, int prestigeCurrency = 0, int raidKeysCurrency = 0, int poisonCurrency = 0, string chestID = "0", string defenderIDs = "0", string defenderTypes = "0", string defenderLevels = "0", string defenderDupes = "0", string assignType = "Add")
    {
        // Wrapper that fixes the title and forwards every other argument, defaults included.
        return ClientOnlyCustomerSupportMessage("Fake Customer Message", softCurrencySeconds, premiumCurrency, prestigeCurrency, raidKeysCurrency, poisonCurrency, chestID, defenderIDs, defenderTypes, defenderLevels, defenderDupes, assignType);
    }

    /// <summary>
    /// Stores every currency and defender field as given. The "0" defaults for the ID lists mean
    /// nothing is granted. GetChests ignores chest strings of one character or less, and
    /// CreateCharacterRewards does the same for defender IDs after trimming. The defender lists are
    /// separator-joined strings, for example defenderIDs "a,b" with defenderLevels "3".
    /// </summary>
    public static ClientOnlyInboxMessage ClientOnlyCustomerSupportMessage(string title, double softCurrencySeconds = 0, int premiumCurrency = 0, int prestigeCurrency = 0, int raidKeysCurrency = 0, int poisonCurrency = 0, string chestID = "0", string defenderIDs = "0", string defenderTypes = "0", string defenderLevels = "0", string defenderDupes = "0", string assignType = "Add")
    {
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, title);
        // SoftCurrency is a number of seconds, not an amount. The claim methods multiply it by the
        // current total output per second.
        messageData.Add(InboxManager.Fields.SoftCurrency, softCurrencySeconds);
        messageData.Add(InboxManager.Fields.PremiumCurrency, premiumCurrency);
        messageData.Add(InboxManager.Fields.PrestigeCurrency, prestigeCurrency);
        messageData.Add(InboxManager.Fields.RaidKeyCurrency, raidKeysCurrency);
        messageData.Add(InboxManager.Fields.PoisonCurrency, poisonCurrency);
        messageData.Add(InboxManager.Fields.ChestID, chestID);
        messageData.Add(InboxManager.Fields.DefenderId, defenderIDs);
        messageData.Add(InboxManager.Fields.DefenderType, defenderTypes);
        messageData.Add(InboxManager.Fields.DefenderLevel, defenderLevels);
        messageData.Add(InboxManager.Fields.DefenderAssignType, assignType);
        messageData.Add(InboxManager.Fields.DefenderDuplicates, defenderDupes);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    /// <summary>
    /// This overload carries only a title and a body. It attaches its chests through SetChest and
    /// expires daysDurat days from now.
    /// </summary>
    public static ClientOnlyInboxMessage ClientOnlyCustomerSupportMessage(string title, string body, string chestId, int daysDurat)
    {
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, title);
        messageData.Add(InboxManager.Fields.Body, body);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(daysDurat));
        message.SetChest(chestId);
        return message;
    }

    /// <summary>
    /// Uses the caller's dictionary as is, adding only the type, priority, GUID and seven-day
    /// expiry.
    /// </summary>
    public static ClientOnlyInboxMessage ClientOnlyCustomerSupportMessage(IDictionary<string, object> messageData)
    {
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    /// <summary>
    /// Same as the chest overload, but with MonthlyCardReward toggled on. Both claim methods check
    /// that field to switch the tracking context and mark the monthly card days as collected.
    /// </summary>
    public static ClientOnlyInboxMessage MonthlyCardMessage(string title, string body, string chestId, int daysDurat)
    {
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, title);
        messageData.Add(InboxManager.Fields.Body, body);
        messageData.Add(InboxManager.Fields.MonthlyCardReward, InboxManager.Fields.ToggleOn);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CustomerSupport, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(daysDurat));
        message.SetChest(chestId);
        return message;
    }

    /// <summary>
    /// Generic command builder. The parameter is stored as an object under CommandParameter, and
    /// the two booleans are mapped to the ToggleOn/ToggleOff constants.
    /// </summary>
    public static ClientOnlyInboxMessage FakeCommandMessage(InboxManager.InboxMessageCommand commandType, object parameter, bool autoClaim, bool removeOnCollect)
    {
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake Command Message");
        messageData.Add(InboxManager.Fields.Command, (int)commandType);
        messageData.Add(InboxManager.Fields.CommandParameter, parameter);
        messageData.Add(InboxManager.Fields.AutoClaim, autoClaim ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
        messageData.Add(InboxManager.Fields.RemoveOnCollect, removeOnCollect ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff);
        ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.CommandMessage, ClientInboxMessagePriority.DefaultPriority, messageData);
        message.SetExpiryDate(DKCTime.UtcNow.AddDays(7.0));
        return message;
    }

    // ------------------------------------------------------------------------
    // Limited Timer Offer
    // ------------------------------------------------------------------------
    public static ClientOnlyInboxMessage FakeLimitedTimeOfferMessage(DateTime endTime, string eventID, string productID)
    {
        // Expires at the caller's endTime rather than after seven days. It uses SpecialOffer
        // priority and the ClientOnly recipient type.
        IDictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add(InboxManager.Fields.Title, "Fake LimitedTimeOffer Message");
        messageData.Add(InboxManager.Fields.EventID, eventID);
        messageData.Add(InboxManager.Fields.ProductID, productID);
        {
            ClientOnlyInboxMessage message = new ClientOnlyInboxMessage(Guid.NewGuid().ToString(), InboxMessageType.LimitedTimeOffer, ClientInboxMessagePriority.SpecialOffer, messageData);
            message.RecipientType = MelriLor.PCubed.Services.Message.MessageRecipientType.ClientOnly;
            message.SetExpiryDate(endTime);
            message.GUID = System.Guid.NewGuid().ToString();
            return message;
        }
    }

    // ------------------------------------------------------------------------
    // Claim Reward Fake Messages
    // ------------------------------------------------------------------------
    public static bool AddPlayerXP(IInboxMessage message)
    {
        // A missing or empty parameter returns false without logging. Parsing uses the invariant
        // culture with thousands separators allowed, so "1,500.7" becomes 1500.7. The int cast
        // truncates toward zero, so 1500 XP is added.
        string commandParameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
        if (commandParameter.Length < 1)
        {
            return false;
        }

        double xp = 0.0;
        if (double.TryParse(commandParameter, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xp) == false)
        {
            DKCLog.Error("Can not parse " + commandParameter + " to double");
            return false;
        }

        var playerLevel = ManagerCollection.Get<PlayerLevel>();
        playerLevel.AddXP((int)xp);
        return true;
    }

    /// <summary>
    /// The integer part is the level and the fractional part is passed as progress. For example,
    /// "12.25" gives level 12 with 0.25. Truncation toward zero makes "-3.5" give -3 with -0.5.
    /// </summary>
    public static bool SetPlayerLevel(IInboxMessage message)
    {
        string commandParameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
        if (commandParameter.Length < 1)
        {
            return false;
        }

        double level = 0.0;
        if (double.TryParse(commandParameter, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out level) == false)
        {
            DKCLog.Error("Can not parse " + commandParameter + " to double");
            return false;
        }

        var playerLevel = ManagerCollection.Get<PlayerLevel>();
        int intLevel = (int)level;
        double percent = level - intLevel;
        playerLevel.SetLevel(intLevel, percent);
        return true;
    }

    /// <summary>
    /// Sets the soft currency balance outright with Set instead of adding to it. NumberStyles.Float
    /// accepts exponents, so "2.5e6" sets the balance to 2500000.
    /// </summary>
    public static bool SetSoftCurrency(IInboxMessage message)
    {
        string commandParameter = message.Get(InboxManager.Fields.CommandParameter, string.Empty);
        if (commandParameter.Length < 1)
        {
            return false;
        }

        double currency = 0.0;
        if (double.TryParse(commandParameter, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out currency) == false)
        {
            DKCLog.Error("Can not parse " + commandParameter + " to double");
            return false;
        }

        var profile = SingletonInstance<Profile>.Instance;
        var softCurrencyWallet = profile.GetWallet(Currency.SoftCurrency);
        softCurrencyWallet.Set(currency);
        return true;
    }

    // ------------------------------------------------------------------------
    // Manu Tools etc
    // ------------------------------------------------------------------------
    public static void ExportGeneratorInfo()
    {
        // Always writes to the fixed GeneratorInfoFileName inside the persistent data directory.
        InboxManagerHelpers.SaveGeneratorInfoLocally(GeneratorInfoFileName);
    }

    /// <summary>
    /// File name for the key-value storage export, placed in the same persistent data directory as
    /// the generator info.
    /// </summary>
    public const string KVSFileName = "KVS.data";
    public static void ExportKVS()
    {
        MelriLor.Core.Storage.KeyValueStorage.Instance.ExportToFile(Application.persistentDataPath + "/" + KVSFileName);

        DKCLog.Error("Saved to external Storage");
    }

    /// <summary>
    /// Coroutine that yields no values. The load step is compared by its underlying int, which
    /// relies on Complete following every earlier step in LoadStep. Each failed check, whether not
    /// fully loaded, not online, or no user state service, logs an error and ends with yield break.
    /// </summary>
    public static System.Collections.IEnumerator UploadKVS()
    {
        if ((int)App.CurrentLoadStep < (int)App.LoadStep.Complete)
        {
            DKCLog.Error("Require everything to be loaded first");
            yield break;
        }
        var manager = ManagerCollection.Get<OnlineServiceManager>();

        if (manager.State != OnlineServiceManager.OnlineState.Online)
        {
            DKCLog.Error("Must be online to upload state");
            yield break;
        }
        else
        {
            var privateUserStateService = manager.GetPCubedService<MelriLor.PCubed.Services.PrivateUserStateService>();

            if (privateUserStateService == null)
            {
                DKCLog.Error("Can not get PrivateUserStateService from PCubed");
                yield break;
            }
        }
    }

    // ------------------------------------------------------------------------
    // Claim Reward
    // ------------------------------------------------------------------------
    public static bool ClaimReward(IInboxMessage message)
    {
        // Builds one RewardContent from the message's currencies, chests, reward IDs and defender
        // lists. It wraps the content in a FakeChest and gives it to the ChestRewardManager.
        // Returns false, with nothing obtained, if the chest lookup or character parsing fails
        // first.
        RewardContent rewardContent = new RewardContent(0, 0, 0, 0, 0, null, null, null);
        // Soft currency is granted as seconds of online output. For example, 3600 seconds at 250
        // per second gives 900000.
        double oneSecondOffliePS = SingletonInstance<Clicker.Core.CurrencyGeneratorManager>.Instance.CalculateTotalMultipliedOutputPerSecond(Clicker.Core.MultiplierTypes.AllOnline);
        rewardContent.SoftCurrency = message.GetOrNull<double>(InboxManager.Fields.SoftCurrency) * oneSecondOffliePS;
        rewardContent.PremiumCurrency = message.GetOrNull<int>(InboxManager.Fields.PremiumCurrency);
        rewardContent.PrestigeCurrency = message.GetOrNull<int>(InboxManager.Fields.PrestigeCurrency);
        rewardContent.RaidKeysCurrency = message.GetOrNull<int>(InboxManager.Fields.RaidKeyCurrency);
        rewardContent.PoisonCurrency = message.GetOrNull<int>(InboxManager.Fields.PoisonCurrency);
        var rewardManager = ManagerCollection.Get<RewardManager>();
        // GiftBox and Inbox are kept when the message has no chests. Otherwise the first chest's
        // definition replaces them.
        var chestType = ChestType.GiftBox;
        var chestMode = ChestMode.Inbox;
        var chestIDs = new List<Chest>();

        // The message's chests, SetChest's included, are in its ChestID field.
        var chestID = message.Get(InboxManager.Fields.ChestID, string.Empty);
        // If any listed chest ID can't be made, GetChests returns null and the claim stops before
        // anything is granted.
        if (!string.IsNullOrEmpty(chestID))
        {
            chestIDs = GetChests(chestID);
            if (chestIDs == null)
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Something went wrong getting the chests", string.Empty);
                return false;
            }
        }

        for (int indx = 0; indx < chestIDs.Count; ++indx)
        {
            if (indx == 0)
            {
                // Need the type of first chest for the Context
                chestType = chestIDs[0].Definition.Type;
                chestMode = chestIDs[0].Definition.ChestMode;
            }
            var multiplierType = Clicker.Core.MultiplierTypes.OnlineSpellOrTrophy;
            var chestReward = rewardManager.CreateRewardContents(chestIDs[indx].Definition.RewardID, multiplierType);
            // A chest whose reward definition produces no contents adds nothing and is not treated
            // as an error.
            if (chestReward == null)
            {
                continue;
            }
            rewardContent.AddContents(chestReward);
        }

        var rewardIDs = new List<string>();

        // Reward IDs are split but not looked up here. Unknown ones are logged and skipped in the
        // loop below without failing the claim.
        var rewardID = message.Get(InboxManager.Fields.RewardID, string.Empty);
        if (!string.IsNullOrEmpty(rewardID))
        {
            rewardIDs = GetRewardIds(rewardID);
            if (rewardIDs == null)
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Something went wrong getting the rewards", string.Empty);
                return false;
            }
        }

        // Character and relic rewards are processed once the chest and reward lookups have
        // succeeded.
        bool WillClaimReward = CreateCharacterRewards(message, rewardContent);
        if (!WillClaimReward)
        {
            return false;
        }

        for (int indx = 0; indx < rewardIDs.Count; ++indx)
        {
            var multiplierType = Clicker.Core.MultiplierTypes.OnlineSpellOrTrophy;
            var reward = rewardManager.CreateRewardContents(rewardIDs[indx], multiplierType);
            if (reward == null)
            {
                Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Can not get RewardDefinition with id: '" + rewardIDs[indx] + "'", new System.Diagnostics.StackTrace(true));
                continue;
            }
            rewardContent.AddContents(reward);
        }

        var chestContext = EconomyTracking.Context.Inbox;

        // A monthly card message changes only the context stored on the chest. ObtainChest below
        // still receives the Inbox context as its second argument.
        if (message.IsBoolToggled(InboxManager.Fields.MonthlyCardReward))
        {
            chestContext = EconomyTracking.Context.Monthly_Card_Inbox_Message;
            ManagerCollection.Get<MonthlyGemCardManager>().DaysHaveBeenCollected = true;
            MelriLor.Core.Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.MonthlyCard, -1, 0, string.Empty, -1);
        }

        Chest chest = new FakeChest(rewardContent, chestContext, chestType, "InboxChest", chestMode);
        var manager = ManagerCollection.Get<ChestRewardManager>();
        manager.ObtainChest(chest, EconomyTracking.Context.Inbox);

        return true;
    }

    /// <summary>
    /// Each message is read the same way as in ClaimReward. A message whose chest lookup, reward
    /// split or character parsing fails is removed from the list in place, so afterwards the
    /// caller's list holds only the claimed messages. i advances only on success, because RemoveAt
    /// shifts the next message into slot i. For example, with [A,B,C] and B failing, the list
    /// becomes [A,C], i stays 1, and C is processed next.
    /// </summary>
    public static void ClaimMultipleRewards(ref List<IInboxMessage> messages)
    {
        // The output rate is sampled once and applied to every message's SoftCurrency seconds.
        double oneSecondOffliePS = SingletonInstance<Clicker.Core.CurrencyGeneratorManager>.Instance.CalculateTotalMultipliedOutputPerSecond(Clicker.Core.MultiplierTypes.AllOnline);
        var chestType = ChestType.GiftBox;
        var chestMode = ChestMode.Inbox;
        // chestRewardContents collects the per-message contents of monthly card messages only. The
        // totals are kept in two separate accumulators: ordinary and monthly card.
        var chestRewardContents = new List<RewardContent>();
        var totalChestContnent = new RewardContent(0, 0, 0, 0, 0, null, null, null);
        var monthlyCardContent = new RewardContent(0, 0, 0, 0, 0, null, null, null);

        // Going to build the rewards "additively".  That is why we have separate lists
        // that will need to be combined and accounted for so that the numbers show up correctly...

        for (int i = 0; i < messages.Count; )
        {
            IInboxMessage message = messages[i];
            var rewardContent = new RewardContent(0, 0, 0, 0, 0, null, null, null);
            rewardContent.SoftCurrency = message.GetOrNull<double>(InboxManager.Fields.SoftCurrency) * oneSecondOffliePS;
            rewardContent.PremiumCurrency = message.GetOrNull<int>(InboxManager.Fields.PremiumCurrency);
            rewardContent.PrestigeCurrency = message.GetOrNull<int>(InboxManager.Fields.PrestigeCurrency);
            rewardContent.RaidKeysCurrency = message.GetOrNull<int>(InboxManager.Fields.RaidKeyCurrency);
            rewardContent.PoisonCurrency = message.GetOrNull<int>(InboxManager.Fields.PoisonCurrency);
            var rewardManager = ManagerCollection.Get<RewardManager>();
            var chestIDs = new List<Chest>();
            var chestID = message.Get(InboxManager.Fields.ChestID, string.Empty);
            if (!string.IsNullOrEmpty(chestID))
            {
                chestIDs = GetChests(chestID);
                if (chestIDs == null)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Something went wrong getting the chests", string.Empty);
                    messages.RemoveAt(i);
                    continue;
                }
            }

            for (int indx = 0; indx < chestIDs.Count; ++indx)
            {
                // Chest type and mode come from the first chest of whichever message sits at index
                // 0. After a removal at index 0, the next message there can supply them. They are
                // set before that message's later checks, so a message removed afterwards can
                // still have set them. If the message at index 0 has no chests, later messages'
                // chests leave the defaults unchanged.
                if (i == 0 && indx == 0)
                {
                    // Need the type of first chest for the Context
                    chestType = chestIDs[0].Definition.Type;
                    chestMode = chestIDs[0].Definition.ChestMode;
                }
                var multiplierType = Clicker.Core.MultiplierTypes.OnlineSpellOrTrophy;
                var chestReward = rewardManager.CreateRewardContents(chestIDs[indx].Definition.RewardID, multiplierType);
                if (chestReward == null)
                {
                    continue;
                }
                rewardContent.AddContents(chestReward);
            }

            var rewardIDs = new List<string>();

            var rewardID = message.Get(InboxManager.Fields.RewardID, string.Empty);

            if (!string.IsNullOrEmpty(rewardID))
            {
                rewardIDs = GetRewardIds(rewardID);
                if (rewardIDs == null)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Something went wrong getting the rewards", string.Empty);
                    messages.RemoveAt(i);
                    continue;
                }
            }

            // As in ClaimReward, relic levels granted by this call are already applied even if the
            // message is then removed.
            bool WillClaimReward = CreateCharacterRewards(message, rewardContent);
            if (!WillClaimReward)
            {
                messages.RemoveAt(i);
                continue;
            }

            for (int indx = 0; indx < rewardIDs.Count; ++indx)
            {
                var multiplierType = Clicker.Core.MultiplierTypes.OnlineSpellOrTrophy;
                var reward = rewardManager.CreateRewardContents(rewardIDs[indx], multiplierType);
                if (reward == null)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Can not get RewardDefinition with id: '" + rewardIDs[indx] + "'", new System.Diagnostics.StackTrace(true));
                    continue;
                }

                rewardContent.AddContents(reward);
            }

            // A monthly card message's contents are recorded twice: as its own list entry and in
            // the monthlyCardContent sum. Other messages go only into totalChestContnent.
            if (message.IsBoolToggled(InboxManager.Fields.MonthlyCardReward))
            {
                chestRewardContents.Add(rewardContent);
                monthlyCardContent.AddContents(rewardContent);
                ManagerCollection.Get<MonthlyGemCardManager>().DaysHaveBeenCollected = true;
                MelriLor.Core.Singleton<Tracking>.Instance.SendFunnelEvent(FunnelData.FunnelType.MonthlyCard, -1, 0, string.Empty, -1);
            }
            else
            {
                totalChestContnent.AddContents(rewardContent);
            }

            ++i;
        }

        // fakeChest holds only the ordinary total. chest holds both totals, each under its own
        // tracking context. Both chests and the monthly list go to ObtainInboxMultipleRewards. If
        // every message was removed, all three are empty.
        Chest fakeChest = new FakeChest(totalChestContnent, EconomyTracking.Context.Inbox, chestType, "InboxChest", chestMode);

        FakeChest chest = new FakeChest(chestType, "InboxChest", chestMode);
        chest.AddContent(totalChestContnent, EconomyTracking.Context.Inbox);
        chest.AddContent(monthlyCardContent, EconomyTracking.Context.Monthly_Card_Inbox_Message);
        var manager = ManagerCollection.Get<ChestRewardManager>();
        manager.ObtainInboxMultipleRewards(chest, chestRewardContents, fakeChest);
    }

    /// <summary>
    /// Space, newline, tab, pipe and comma, used by GetChests, GetRewardIds and
    /// CreateCharacterRewards. Empty entries are dropped, so mixed input like "a, b|c" yields a, b
    /// and c.
    /// </summary>
    static char[] m_separators = { ' ', '\n', '\t', '|', ',' };
    /// <summary>
    /// A string of one character or less returns an empty list, which is how the "0" default means
    /// no chests. One unknown ID logs an exception and returns null, discarding every chest already
    /// made.
    /// </summary>
    static List<Chest> GetChests(string chestID)
    {
        List<Chest> chests = new List<Chest>();

        if (chestID.Length > 1)
        {
            string[] eachChestID = chestID.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
            for (int chestNum = 0; chestNum < eachChestID.Length; ++chestNum)
            {
                Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(eachChestID[chestNum]);
                if (chest == null)
                {
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Can not get chest with id: '" + eachChestID[chestNum] + "'", new System.Diagnostics.StackTrace(true));
                    return null;
                }
                chests.Add(chest);
            }
        }

        return chests;
    }

    /// <summary>
    /// Same split as GetChests but with no lookup, so it never returns null. For example, "r1,,r2"
    /// gives r1 and r2, and a single character gives an empty list.
    /// </summary>
    static List<string> GetRewardIds(string rewardID)
    {
        List<string> rewards = new List<string>();

        if (rewardID.Length > 1)
        {
            string[] eachChestID = rewardID.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);

            for (int chestNum = 0; chestNum < eachChestID.Length; ++chestNum)
            {
                rewards.Add(eachChestID[chestNum]);
            }
        }

        return rewards;
    }

    /// <summary>
    /// Splits the defender ID, level, duplicate and type lists and pads the shorter ones to the ID
    /// count. Each ID becomes a CharacterReward that is sorted into rewardContent's Characters,
    /// Spells or Traps, or applied at once as relic levels. Returns true when there is nothing to
    /// do, and false only for an unrecognised type.
    /// </summary>
    public static bool CreateCharacterRewards(IInboxMessage message, RewardContent rewardContent)
    {
        string defensiveId = message.Get(InboxManager.Fields.DefenderId, string.Empty).Trim();
        // A trimmed ID string of one character or less, such as the "0" default, counts as no
        // defenders and succeeds.
        if (defensiveId.Length <= 1)
        {
            // Nothing to do... So lets just say success, like everything else returns so far.
            return true;
        }

        // When a field is missing, the defaults are level "0", duplicates "0", and the plain
        // defender type.
        string defensiveLevel = message.Get(InboxManager.Fields.DefenderLevel, "0").Trim();
        string defensiveDuplicates = message.Get(InboxManager.Fields.DefenderDuplicates, "0").Trim();
        string defensiveTypes = message.Get(InboxManager.Fields.DefenderType, InboxManager.Fields.DefenderTypeDefender).Trim();

        string[] defenderIDs = defensiveId.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
        string[] defenderLevels = defensiveLevel.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
        string[] defenderDuplicates = defensiveDuplicates.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);
        string[] defenderTypes = defensiveTypes.Split(m_separators, StringSplitOptions.RemoveEmptyEntries);

        if (defenderIDs.Length == 0)
        {
            return true;
        }

        // Assuming all rewards are of the same type "defender" "spells", "traps" etc
        if (defenderTypes == null || defenderTypes.Length < defenderIDs.Length)
        {
            string[] temptypes = defenderTypes ?? new string[0];
            string defaultDefenderType = temptypes.Length > 0 ? temptypes[0] : InboxManager.Fields.DefenderTypeDefender;
            defenderTypes = new string[defenderIDs.Length];
            // Fill in ones we have
            for (var i = 0; i < temptypes.Length; i++)
            {
                defenderTypes[i] = temptypes[i];
            }
            // Fill in the remains
            for (var i = temptypes.Length; i < defenderIDs.Length; i++)
            {
                defenderTypes[i] = defaultDefenderType;
            }
        }

        // Assuming all rewards are of the same level
        if (defenderLevels == null || defenderLevels.Length < defenderIDs.Length)
        {
            string[] templevels = defenderLevels ?? new string[0];
            string defaultDefenderLevel = templevels.Length > 0 ? templevels[0] : "1";
            defenderLevels = new string[defenderIDs.Length];
            // Fill in ones we have
            for (var i = 0; i < templevels.Length; i++)
            {
                defenderLevels[i] = templevels[i];
            }
            // Fill in the remains
            for (var i = templevels.Length; i < defenderIDs.Length; i++)
            {
                defenderLevels[i] = defaultDefenderLevel;
            }
        }

        // Assuming all rewards have the same number of duplicates
        if (defenderDuplicates == null || defenderDuplicates.Length < defenderIDs.Length)
        {
            string[] tempdups = defenderDuplicates ?? new string[0];
            string defaultDefenderDupes = tempdups.Length > 0 ? tempdups[0] : "1";

            defenderDuplicates = new string[defenderIDs.Length];
            // Fill in ones we have
            for (var i = 0; i < tempdups.Length; i++)
            {
                defenderDuplicates[i] = tempdups[i];
            }
            // Fill in the remains
            for (var i = tempdups.Length; i < defenderIDs.Length; i++)
            {
                defenderDuplicates[i] = defaultDefenderDupes;
            }
        }

        string assignType = message.Get(InboxManager.Fields.DefenderAssignType, InboxManager.Fields.AssignTypeAdd);

        // Enum.Parse is case-sensitive and throws ArgumentException for a name that isn't in
        // RewardType. One assign type applies to every entry.
        var rewardType = (CharacterReward.RewardType)Enum.Parse(typeof(CharacterReward.RewardType), assignType);

        for (int rewardIndex = 0; rewardIndex < defenderIDs.Length; ++rewardIndex)
        {
            // IDs are lowercased before use. int.Parse throws FormatException for non-integer
            // levels or duplicates such as "2.5".
            CharacterReward characterReward = new CharacterReward(defenderIDs[rewardIndex].ToLower());
            // After padding, each list is at least as long as the ID list, so the Mathf.Min index
            // stays in range. Extra entries in longer lists are ignored.
            characterReward.Levels = int.Parse(defenderLevels[Mathf.Min(rewardIndex, defenderLevels.Length - 1)]);
            characterReward.Duplicates = int.Parse(defenderDuplicates[Mathf.Min(rewardIndex, defenderDuplicates.Length - 1)]);
            characterReward.Type = rewardType;

            string defenderType = defenderTypes[Mathf.Min(rewardIndex, defenderTypes.Length - 1)];
            // Types are matched against the Fields constants ignoring case, so "Trap" and "trap"
            // are treated the same.
            if (defenderType.Equals(InboxManager.Fields.DefenderTypeDefender, StringComparison.OrdinalIgnoreCase))
            {
                rewardContent.Characters.Add(characterReward);
            }
            else if (defenderType.Equals(InboxManager.Fields.DefenderTypeSpellCard, StringComparison.OrdinalIgnoreCase))
            {
                rewardContent.Spells.Add(characterReward);
            }
            else if (defenderType.Equals(InboxManager.Fields.DefenderTypeTrap, StringComparison.OrdinalIgnoreCase))
            {
                rewardContent.Traps.Add(characterReward);
            }
            else if (defenderType.Equals(InboxManager.Fields.DefenderTypeRelic, StringComparison.OrdinalIgnoreCase))
            {
                // Relics never go into rewardContent. The artifact is unlocked and levelled here,
                // before any chest is obtained.
                var artifactManager = ManagerCollection.Get<ArtifactManager>();
                Artifact artifact = artifactManager.GetArtifactByID(characterReward.ID);
                if (artifact == null)
                {
                    DKCLog.Error("Could not find Artifact with ID " + characterReward.ID);
                    continue;
                }

                // Zero levels skip the relic entirely, including the unlock.
                if (characterReward.Levels == 0)
                {
                    continue;
                }

                int originalLevel = artifact.Level;

                int newLevel = characterReward.Levels;

                // Add makes the target the current level plus Levels; for example, level 3 plus 2
                // gives 5, taking two LevelArtifact calls. For other types, Levels is an absolute
                // target. An artifact already at or above it is left unchanged and never lowered.
                if (rewardType == CharacterReward.RewardType.Add)
                {
                    newLevel += originalLevel;
                }

                // A locked artifact is unlocked first, even when no level-ups turn out to be
                // needed.
                if (!artifact.IsUnlocked)
                {
                    artifactManager.UnlockArtifact(artifact);
                }

                // Levelling stops at the first failed LevelArtifact call, leaving the artifact at
                // whatever level it reached.
                while (artifact.Level < newLevel)
                {
                    bool result = artifactManager.LevelArtifact(artifact);

                    if (result == false)
                    {
                        DKCLog.Error(String.Format("Could not upgrade artifact from {0} to {1}. Currently at {2}", originalLevel, newLevel, artifact.Level));
                        break;
                    }
                }
            }
            else
            {
                // An unknown type fails the whole message. Entries before it stay added to
                // rewardContent, and any relics already processed stay levelled.
                Fabric.Crashlytics.Crashlytics.RecordCustomException("CanNotClaimMessageException", "Unknown Defender Type '" + defenderType + "'", new System.Diagnostics.StackTrace(true));
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A message without RequiredVersion always passes. Otherwise the sign of the comparison result
    /// is checked against the comparison named in RequiredVersionParameter. A missing or
    /// unrecognised parameter passes, just like Any.
    /// </summary>
    public static bool MeetsRequiredVersion(IInboxMessage message)
    {
        string requiredVersion = message.GetOrNull(InboxManager.Fields.RequiredVersion);
        if (requiredVersion == null)
        {
            return true;
        }

        // The comparison runs once, before the parameter is read, and every branch below reuses
        // its result.
        int resultOfVersionCompare = MelriLor.Core.SingletonBehaviour<MelriLor.Core.Application>.Instance.CompareApplicationVersion(requiredVersion);

        string versionTypeString = message.GetOrNull(InboxManager.Fields.RequiredVersionParameter);

        if (versionTypeString == InboxManager.Fields.VersionTypeAny)
        {
            return true;
        }
        else if (versionTypeString == InboxManager.Fields.VersionTypeEqual)
        {
            return (resultOfVersionCompare == 0);
        }
        else if (versionTypeString == InboxManager.Fields.VersionTypeEqualOrGreater)
        {
            return (resultOfVersionCompare >= 0);
        }
        else if (versionTypeString == InboxManager.Fields.VersionTypeEqualOrLower)
        {
            return (resultOfVersionCompare <= 0);
        }
        else if (versionTypeString == InboxManager.Fields.VersionTypeGreater)
        {
            return (resultOfVersionCompare > 0);
        }
        if (versionTypeString == InboxManager.Fields.VersionTypeLower)
        {
            return (resultOfVersionCompare < 0);
        }
        return true;
    }

    public static bool MeetsRequiredCountry(IInboxMessage message)
    {
        // Only Global, OnlyChina and NotChina are handled, and any other value fails the message.
        // Both China cases depend on the restriction flag UseChineseInboxMessages.
        InboxManager.InboxMessageCountry countrySetting = (InboxManager.InboxMessageCountry)message.GetOrNull<int>(InboxManager.Fields.RequiredCountry);

        switch (countrySetting)
        {
            case InboxManager.InboxMessageCountry.Global:
                return true;

            case InboxManager.InboxMessageCountry.OnlyChina:
                return ManagerCollection.Get<RestrictionsManager>().Restrictions.UseChineseInboxMessages;

            case InboxManager.InboxMessageCountry.NotChina:
                return !ManagerCollection.Get<RestrictionsManager>().Restrictions.UseChineseInboxMessages;

            default:
                return false;
        }
    }

    /// <summary>
    /// The version is checked first and the country second. The country is not evaluated when the
    /// version check fails.
    /// </summary>
    public static bool MeetsRequirements(IInboxMessage message)
    {
        if (!MeetsRequiredVersion(message))
        {
            return false;
        }

        if (!MeetsRequiredCountry(message))
        {
            return false;
        }

        return true;
    }
}

/*
 * Keeps a bitmask of suspicious-behaviour flags for the player, saved in the profile and merged
 * into Parameters.SecurityScore. Listeners on the premium and prestige wallets check balances
 * after each addition, and OnTimeTravel records backward clock jumps. Any tripped flag is OR-ed
 * into the score and can trigger an upload of a public user state summary. DKCUserStateHelper
 * builds that summary as a CSV line of lifetime stats, or as JSON that also lists monster and
 * relic levels. Initialise must run before Shutdown, since Shutdown unsubscribes from the wallets
 * that Initialise stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Clicker.Core;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed.Services;
using System.Globalization;

public class SecurityScoreManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    /// <summary>
    /// Each member is a separate bit, so several flags combine in one int. Bits 5 to 9 are not used
    /// by any member.
    /// </summary>
    public enum CheaterFlag
    {
        BashInstalled                = 1 << 0,
        CanCreateProcess             = 1 << 1,
        RunningRoot                  = 1 << 2,
        CydiaInstalled               = 1 << 3,
        CopiedProfile                = 1 << 4,
        DebuggerAttached             = 1 << 10,
        IapVerificationFailed        = 1 << 11,
        StatManipulation             = 1 << 12,
        SuspiciousPremiumCurrency    = 1 << 13,
        SuspiciousSoftCurrency       = 1 << 14,
        ShippedDataTamperedWith      = 1 << 15,
        PayloadDataTamperedWith      = 1 << 16,
    }

    // If the user travels backwards this amount of time in seconds flag it as suspcious
    [SerializeField] double m_timeBackwardThreshold            = 1.0; 

    /// <summary>
    /// At the default of 0, any positive premium balance counts as too much.
    /// </summary>
    [SerializeField] double m_premiumCurrencyThreshold         = 0;

    [SerializeField] double m_prestigeCurrencyThreshold        = 0;

    private int m_securityScore;

    //Two thresholds for suspcious premium accounts
    //Checking if an amount they have is larger than threshold
	private Wallet m_prestigeWallet;
    private Wallet m_premiumWallet;

    private bool m_sentPublicUserState;
    private bool m_hasSentForSuspiciousUser;

    public int SecurityScore { get { return m_securityScore; } }

    /// <summary>
    /// Starts from the score already in Parameters. LoadProfile later replaces the field with the
    /// stored value.
    /// </summary>
    public void Initialise()
    {
        m_securityScore = Parameters.SecurityScore;

        //Listen for currency changes to validate purchases etc
        m_premiumWallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        // Only additions are watched. Spending does not trigger a check.
        m_premiumWallet.OnCurrencyAdded += OnPremiumChanged;

        m_prestigeWallet = Profile.Instance.GetWallet(Currency.PrestigeCurrency);
        m_prestigeWallet.OnCurrencyAdded += OnPrestigeChanged;
    }

    public void Shutdown()
    {
        m_premiumWallet.OnCurrencyAdded -= OnPremiumChanged;
        m_prestigeWallet.OnCurrencyAdded -= OnPrestigeChanged;
    }

    private void OnPremiumChanged(double delta)
    {
        CheckCurrency(Currency.PremiumCurrency, m_premiumWallet.Value);
    }

    private void OnPrestigeChanged(double delta)
    {
        CheckCurrency(Currency.PrestigeCurrency, m_prestigeWallet.Value);
    }

    /// <summary>
    /// Only backward moves are counted. Every backward move adds to the lifetime total, but only a
    /// move longer than m_timeBackwardThreshold seconds, 1.0 by default, trips a flag.
    /// </summary>
    public void OnTimeTravel(DateTime previousTime, DateTime now)
    {
        if(previousTime > now)
        {
            var backwardsCheck = previousTime - now;
            double totalSecondsTravelledBackwards = backwardsCheck.TotalSeconds;
            SingletonInstance<LifetimeStats>.Instance.AddSecondsTravelledBackwards(totalSecondsTravelledBackwards);

            if(totalSecondsTravelledBackwards > m_timeBackwardThreshold)
            {
                // A backward clock jump is recorded under SuspiciousSoftCurrency.
                UpdateSuspiciousUser(CheaterFlag.SuspiciousSoftCurrency);
            }
        }  
    }

    private void CheckCurrency(Currency type, double amount)
    {
        if(HasTooMuchCurrency(type, amount) || HasSpentMoreCurrencyThanEarned(type))
        {
            // Either currency, when it fails a check, trips the SuspiciousPremiumCurrency flag.
            UpdateSuspiciousUser(CheaterFlag.SuspiciousPremiumCurrency);
        }
    }

    private bool HasTooMuchCurrency(Currency type, double amount)
    {
        double threshold = 0;

        if(type == Currency.PremiumCurrency)
        {
            threshold = m_premiumCurrencyThreshold;
        }
        else if(type == Currency.PrestigeCurrency)
        {
            threshold = m_prestigeCurrencyThreshold; 
            return false; //Removed check for prestige, later users will have this problem
        }
        else
        {
            //Not tracking this currently no need to do anything, call this function otherwise
            return false;
        }

        // Strictly greater, so a balance equal to the threshold passes.
        bool flag = amount > threshold;
        return flag;
    }

    private bool HasSpentMoreCurrencyThanEarned(Currency type)
    {
        //currently unused
        return false;
    }

    private void UpdateSuspiciousUser(CheaterFlag flag)
    {
        DKCLog.Log("SecurityScore | Security score flag tripped: " + flag);

        // Bits only accumulate. For example, a score of 4 (RunningRoot) combined with
        // SuspiciousPremiumCurrency (8192) gives 8196.
        m_securityScore |= (int)flag;

        // Merged with OR, so Parameters keeps any bits it already had.
        Parameters.SecurityScore |= m_securityScore;

        DKCLog.Log("SecurityScore | Security score updated: " + m_securityScore);

        // Only the first flag tripped on this instance forces an upload. Later flags still change
        // the score, but UploadUser then finds the state already sent and sends nothing.
        bool forceSend = !m_hasSentForSuspiciousUser;

        UploadUser(forceSend);

        m_hasSentForSuspiciousUser = true;
    }

    /// <summary>
    /// Sends at most once per instance unless forced. It registers device information first, then
    /// sends the CSV summary when the state service and a current user both exist.
    /// </summary>
    public void UploadUser(bool forceSend = false)
    {
        if (!m_sentPublicUserState || forceSend)
        {
            // Set before the service checks, so a missing service or user still counts as sent.
            m_sentPublicUserState = true;
            var deviceService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<DeviceService>();
            if(deviceService != null)
            {
                deviceService.RegisterDeviceInformation();
            }

            DKCLog.Log("SecurityScore | Send public user state");
            string userData = DKCUserStateHelper.CreateCSV();
            var publicUserStateService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<PublicUserStateService>();
            var currentUser = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>().CurrentUser;
            if (publicUserStateService != null && currentUser != null)
            {
                DKCLog.Log("SecurityScore | Sending public user state: {0}", userData);
                publicUserStateService.SetCurrentUserState(userData, delegate(bool x) { DKCLog.Log("SecurityScore | Sent public user state: {0}", x); });
            }
        }    
    }

    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        // The whole bitmask is stored as one int under this key.
        KeyValueStorage.SetValue("dkc:ssm", m_securityScore);
        DKCLog.Log("SecurityScore | Security score saved: " + m_securityScore);
    }

    public void LoadProfile()
    {
        // A profile with no stored key gives 0. The loaded bits are also merged into Parameters.
        m_securityScore = (int)KeyValueStorage.GetValue("dkc:ssm", (int)0);
        Parameters.SecurityScore |= m_securityScore;
        DKCLog.Log("SecurityScore | Security score loaded: " + m_securityScore);
    }

    public void PostLoadProfile() {}
}

public static class DKCUserStateHelper
{
    public static string CreateJSON()
    {
        var dictionary = new Dictionary<string, object>();

        // Lifetime seconds are converted to hours. Purchases and the prestige count are stored
        // raw, while the currency values go through CurrencyToString.
        double totalHours = SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600;
        dictionary["lt:Hours"] = totalHours.CurrencyToString(0, true);

        dictionary["lt:Purchases"] = SingletonInstance<LifetimeStats>.Instance.LifetimePurchases;

        dictionary["lt:PrestigeCurrency"] = SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.CurrencyToString(0, true);

        dictionary["lt:PremiumCurrency"] = SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.CurrencyToString(0, true);

        dictionary["lt:PrestigeCount"] = SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges;

        dictionary["PrestigeCurrency"] = SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value.CurrencyToString(0, true);
        dictionary["PremiumCurrency"] = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value.CurrencyToString(0, true);

        // Each list entry is a dictionary with "Id" and "Lv" keys, which MiniJSON serializes as an
        // array of objects.
        dictionary["Monsters"] = CreateMonsterData();
        dictionary["Relics"] = CreateRelicData();

        string json = MiniJSON.Json.Serialize(dictionary);

        return json;
    }

    /// <summary>
    /// Builds eight comma-separated fields in this order: hours, purchases, prestige count,
    /// lifetime premium, premium removed, lifetime prestige, prestige removed, and seconds
    /// travelled backwards. There is no header and no trailing comma.
    /// </summary>
    public static string CreateCSV()
    {
        string userData = string.Empty;

        // The "e2" format with the invariant culture gives scientific notation with two decimals.
        // For example, 7200 seconds is 2 hours and is written as 2.00e+000.
        userData += (SingletonInstance<LifetimeStats>.Instance.TotalSeconds / 3600).ToString("e2", CultureInfo.InvariantCulture) + ",";
        userData += SingletonInstance<LifetimeStats>.Instance.LifetimePurchases + ",";
        userData += SingletonInstance<LifetimeStats>.Instance.LifetimePrestiges + ",";
        userData += SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";

        // This is the absolute gap between lifetime earnings and the current balance. For example,
        // a lifetime total of 500 and a balance of 120 give 380, written as 3.80e+002.
        double premiumCurrenyRemoved = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePremiumCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value);
        userData += premiumCurrenyRemoved.ToString("e2", CultureInfo.InvariantCulture) + ",";

        userData += SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency.ToString("e2", CultureInfo.InvariantCulture) + ",";

        var prestigeCurrenyRemoved = Math.Abs(SingletonInstance<LifetimeStats>.Instance.LifetimePrestigeCurrency - SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).Value);
        userData += prestigeCurrenyRemoved.ToString("e2", CultureInfo.InvariantCulture) + ",";

        userData += SingletonInstance<LifetimeStats>.Instance.TotalSecondsTravelledBackwards.ToString("e2", CultureInfo.InvariantCulture);
    
        return userData;
    }

    /// <summary>
    /// Lists every defender with its definition id and level, in the order CharacterManager holds
    /// them.
    /// </summary>
    private static List<Dictionary<string, object>> CreateMonsterData()
    {
        var listOfMonsters = new List<Dictionary<string, object>>();
        var defenders = ManagerCollection.Get<CharacterManager>().Defenders;

        for (int i = 0; i < defenders.Count; i++)
        {
            var monsterLevel = new Dictionary<string, object>();
            monsterLevel["Id"] = defenders[i].Definition.ID;
            monsterLevel["Lv"] = defenders[i].Level;

            listOfMonsters.Add(monsterLevel);
        }

        return listOfMonsters;
    }

    /// <summary>
    /// Lists every artifact in the same id and level form as the monster list.
    /// </summary>
    private static List<Dictionary<string, object>> CreateRelicData()
    {
        var listOfRelics = new List<Dictionary<string, object>>();
        var relics = ManagerCollection.Get<ArtifactManager>().Artifacts;

        for (int i = 0; i < relics.Count; i++)
        {
            var relicLevel = new Dictionary<string, object>();
            relicLevel["Id"] = relics[i].Definition.ID;
            relicLevel["Lv"] = relics[i].Level;

            listOfRelics.Add(relicLevel);
        }
        return listOfRelics;
    }
}

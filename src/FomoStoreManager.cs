/*
 * Keeps a rotating store of three collectable offers, one per rarity slot (Common, Rare, Epic),
 * and persists its state in the "FOMO" key-value dictionary. A server response supplies a seed and
 * an end timestamp, and a changed seed triggers GenerateNewOffers. That method seeds
 * System.Random, reads the cycle for the current or debug day of week, and fills each slot from
 * the character, trap or spell card managers. The lookups for seen and last-seen ids per type and
 * rarity are shared by generation, saving and loading. Awake must run before the profile methods,
 * Initialise must set the time service before generation or TimeRemaining, and PostLoadProfile
 * must fetch the collectable managers before offers are resolved or generated.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using AppServer;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;



/// <summary>
/// Records state of FOMO store between sessions
/// </summary>
public class FomoStoreManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    /// <summary>
    /// ItemPurchased fires only after a successful PurchaseOffer; NewBadgeCleared fires when the
    /// seen flag is set or reset; NewOffersGenerated fires at the end of a generation that got past
    /// both early returns.
    /// </summary>
    public event Action ItemPurchased;
    public event Action NewBadgeCleared;
    public event Action NewOffersGenerated;

    /// <summary>
    /// Server seed of the current offer set; GenerateNewOffers leaves it at -1 when it produced
    /// nothing, so a later response with a real seed differs and regenerates.
    /// </summary>
    private long m_seed;
    /// <summary>
    /// Server-supplied time at which the current offers expire, compared against the raw server
    /// time in TimeRemaining.
    /// </summary>
    private long m_resetTimestamp;
    /// <summary>
    /// Drives the "new" badge: cleared by each generation and set again by MarkNewOffersAsSeen.
    /// </summary>
    private bool m_hasSeenNewOffers;

    /// <summary>
    /// Always holds exactly OFFER_COUNT entries created in Awake; entries are cleared and refilled
    /// in place, never replaced.
    /// </summary>
    private List<FomoOffer> m_offers;

    private TrapManager m_trapManager;
    private SpellCardManager m_spellCardManager;
    private CharacterManager m_characterManager;

    private TimeService m_timeService;

    private FomoCycleDatabase m_fomoCycleDatabase;
    private FomoValues m_fomoValues;

    /// <summary>
    /// Created from the seed on each generation, so with the same seed and the same collectable
    /// data every random draw repeats in the same order.
    /// </summary>
    private System.Random m_random;

    /// <summary>
    /// When set, overrides the server day of week when choosing the cycle; persisted under
    /// "DebugDay".
    /// </summary>
    private DayOfWeek?                                              m_debugDayOfWeek;

    /// <summary>
    /// Ids already offered per type and rarity, saved as comma-joined strings and emptied once they
    /// cover every available collectable of that pair.
    /// </summary>
    private Dictionary<FomoOfferType, Dictionary<Rarity, List<string>>> m_seenOffersByTypeAndRarityLookup;
    /// <summary>
    /// The id offered most recently per type and rarity; FindCollectableForOfferMetaData skips it
    /// unless told it may reuse yesterday's offers.
    /// </summary>
    private Dictionary<FomoOfferType, Dictionary<Rarity, string      >> m_lastSeenOffersByTypeAndRarityLookup;

    /// <summary>
    /// Slot count; GenerateNewOffers pairs slot i with the i-th of its three rarity picks, so this
    /// must stay at three unless that list grows with it.
    /// </summary>
    private const int OFFER_COUNT = 3;

    public List<FomoOffer> Offers { get { return m_offers; } }
    public long            ResetTimestamp { get { return m_resetTimestamp; } }
    /// <summary>
    /// True while the reset timestamp still lies ahead of the current server time.
    /// </summary>
    public bool            IsTimerActive { get { return TimeRemaining > 0; } }
    public double          TimeRemaining
    {
        get
        {
            // Difference between the stored reset timestamp and the raw server time, clamped so it
            // never goes negative: reset 1000 and now 940 gives 60, now 1100 gives 0.
            var currentTimestamp = m_timeService.ComputedCurrentServerTimeRaw;
            var fTimestampDiff = (double)m_resetTimestamp - currentTimestamp;
            return Mathf.Clamp((float)fTimestampDiff, 0.0f, float.MaxValue);
        }
    }

    public FomoValues FomoValues { get { return m_fomoValues; } }
    public bool       HasSeenNewOffers { get { return m_hasSeenNewOffers; } }

    /// <summary>
    /// Builds the offer slots and pre-seeds every type and rarity key in both lookups, so later
    /// indexing by any pair in range finds an entry.
    /// </summary>
    void Awake()
    {
        m_offers = new List<FomoOffer>(OFFER_COUNT);
        for(int i = 0; i < OFFER_COUNT; ++i)
        {
            m_offers.Add(new FomoOffer());
        }

        m_seenOffersByTypeAndRarityLookup = new Dictionary<FomoOfferType, Dictionary<Rarity, List<string>>>();
        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            m_seenOffersByTypeAndRarityLookup[type] = new Dictionary<Rarity, List<string>>();
            for (var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                m_seenOffersByTypeAndRarityLookup[type].Add(rarity, new List<string>());
            }
        }

        m_lastSeenOffersByTypeAndRarityLookup = new Dictionary<FomoOfferType, Dictionary<Rarity, string>>();
        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            m_lastSeenOffersByTypeAndRarityLookup[type] = new Dictionary<Rarity, string>();
            for(var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                m_lastSeenOffersByTypeAndRarityLookup[type].Add(rarity, String.Empty);
            }
        }
    }

    /// <summary>
    /// The time service fetched here is needed by TimeRemaining and GenerateNewOffers, so neither
    /// may run before Initialise.
    /// </summary>
    public void Initialise()
    {
        m_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();

    }
    public void Shutdown() { }

    public String Id { get { return GetType().Name; } }

    /// <summary>
    /// Writes all state as one bulk operation that ends with FinishBulk; every key here must match
    /// what LoadProfile reads.
    /// </summary>
    public void SaveProfile()
    {
        var storageDictionary = KeyValueStorage.GrabDictionary("FOMO");
        storageDictionary.BulkSet("Seed", m_seed);
        storageDictionary.BulkSet("EndTimestamp", m_resetTimestamp);
        storageDictionary.BulkSet("SeenOffers", m_hasSeenNewOffers);

        // Each slot is stored under keys suffixed with its index, such as "OfferType0"; the id is
        // written only when the slot has a collectable.
        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            storageDictionary.BulkSet("OfferPurchaseCount" + i, m_offers[i].PurchaseCount);
            storageDictionary.BulkSet("OfferType" + i, (int) m_offers[i].Type);
            if ( m_offers[i].Collectable != null )
            {
                storageDictionary.BulkSet("OfferId" + i, m_offers[i].Collectable.Id);
            }
        }

        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            var seenDictionary = m_seenOffersByTypeAndRarityLookup[type];
            for (var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                // Joins the ids with commas and no trailing separator, for example ["a","b","c"]
                // becomes "a,b,c"; LoadProfile splits on the same character.
                var result = new StringBuilder();
                var offerList = seenDictionary[rarity];
                for (int i = 0; i < offerList.Count; i++)
                {
                    result.Append(offerList[i]);
                    if (i < offerList.Count - 1)
                    {
                        result.Append(",");
                    }
                }

                var resultStr = result.ToString();

                // The key combines the enum names, for example "SeenCharacterCommon".
                storageDictionary.BulkSet("Seen" + type + rarity, resultStr);
            }
        }

        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            var seenDictionary = m_lastSeenOffersByTypeAndRarityLookup[type];
            for (var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                storageDictionary.BulkSet("LastSeen" + type + rarity, seenDictionary[rarity]);
            }
        }

        // The debug day is stored only while set; otherwise the key is removed, so LoadProfile can
        // tell an unset day from Sunday (value 0).
        if ( m_debugDayOfWeek != null )
        {
            storageDictionary.BulkSet("DebugDay", m_debugDayOfWeek == null ? 0 : (int)m_debugDayOfWeek.Value);
        }
        else
        {
            storageDictionary.Remove("DebugDay");
        }
        storageDictionary.FinishBulk();
    }

    /// <summary>
    /// Restores saved state into the slots and lookups; only type and id are read here, and the
    /// collectables are resolved later in PostLoadProfile once the managers are fetched.
    /// </summary>
    public void LoadProfile()
    {
        var storageDictionary = KeyValueStorage.GrabDictionary("FOMO");
        m_seed = storageDictionary.Get<long>("Seed", m_seed);
        m_resetTimestamp = storageDictionary.Get<long>("EndTimestamp", m_seed);
        m_hasSeenNewOffers = storageDictionary.Get<bool>("SeenOffers", false);


        // Slots are cleared first so nothing from a previous set remains before the saved values
        // are applied.
        ClearOffers();

        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            m_offers[i].PurchaseCount       = storageDictionary.Get<int>("OfferPurchaseCount" + i);
            m_offers[i].Type           = (FomoOfferType)storageDictionary.Get<int>("OfferType" + i);
            m_offers[i].Id                  = storageDictionary.Get<string>("OfferId" + i);
        }

        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            var seenDictionary = m_seenOffersByTypeAndRarityLookup[type];
            for (var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                // An absent key falls back to an empty string; each list is cleared and refilled,
                // never appended to.
                var rawIds = storageDictionary.Get<string>("Seen" + type + rarity, String.Empty);
                var splitIds = rawIds.Split(new char[]{','});
                var idsToPopulate = m_seenOffersByTypeAndRarityLookup[type][rarity];
                idsToPopulate.Clear();
                for (var i = 0; i < splitIds.Length; i++)
                {
                    idsToPopulate.Add(splitIds[i]);
                }
            }
        }

        for (var type = FomoOfferType.Character; type < FomoOfferType.MAX; ++type)
        {
            for (var rarity = Rarity.Common; rarity < Rarity.MAX; ++rarity)
            {
                var lastSeenId = storageDictionary.Get<string>("LastSeen" + type + rarity, String.Empty);
                m_lastSeenOffersByTypeAndRarityLookup[type][rarity] = lastSeenId;
            }
        }

        // If the key is absent, the current debug day is left as it is.
        if ( storageDictionary.ContainsKey("DebugDay") )
        {
            int dayInt = storageDictionary.Get<int>("DebugDay", 0);
            m_debugDayOfWeek = (DayOfWeek)dayInt;
        }
    }

    /// <summary>
    /// Fetches the three collectable managers that GetColletableManagerFromType relies on, then
    /// turns each stored id back into a collectable.
    /// </summary>
    public void PostLoadProfile()
    {
        m_trapManager = ManagerCollection.Get<TrapManager>();
        m_spellCardManager = ManagerCollection.Get<SpellCardManager>();
        m_characterManager = ManagerCollection.Get<CharacterManager>();
        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            // Slots with type None or no id are skipped, so only Character, Trap and SpellCard
            // reach the manager lookup.
            if (m_offers[i].Type != FomoOfferType.None && !string.IsNullOrEmpty(m_offers[i].Id))
            {
                m_offers[i].Collectable = GetColletableFromId(m_offers[i].Type, m_offers[i].Id);
            }
        }
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load<FomoCycleDatabase>("Data/FomoCycleDatabase", ref m_fomoCycleDatabase);
        loader.Load<FomoValues>("Data/FomoValuesDatabase", ref m_fomoValues);
    }

    /// <summary>
    /// Reads response["store"]["offers"] and takes "seed" and "ts" from it, with -1 passed as the
    /// fallback for each; a missing "store" or "offers" entry returns without changes.
    /// </summary>
    public void ProcessStoreResponse(Request request)
    {
        long   newSeed     = 0;
        Int64   endTimestamp = 0;

        IDictionary<string, object> responseDescriptor;

        if (request.ResponseData == null || !request.ResponseData.ContainsKey("store"))
            return;

        responseDescriptor = request.ResponseData["store"] as IDictionary<string, object>;

        if (responseDescriptor == null || !responseDescriptor.ContainsKey("offers"))
            return;

        responseDescriptor = responseDescriptor["offers"] as IDictionary<string, object>;

        Helpers.TryGetTypedValue<long>(responseDescriptor, "seed", -1, out newSeed);
        Helpers.TryGetTypedValue<Int64>(responseDescriptor, "ts", -1, out endTimestamp);

        // Offers are regenerated only when the seed differs, so repeating the same response keeps
        // the current offers and their purchase counts.
        if (m_seed != newSeed)
        {
            GenerateNewOffers(newSeed, endTimestamp);
        }
    }

    /// <summary>
    /// Builds a new set of three offers from the seeded cycle and records what was offered; because
    /// every pick draws from m_random, the order of slot and fallback lookups decides which
    /// collectables a seed yields.
    /// </summary>
    private void GenerateNewOffers(long seed, Int64 endTimetamp)
    {
        // Returning here, before the seed is reset, leaves the previous offers and seed untouched.
        if ( m_fomoCycleDatabase == null )
        {
            return;
        }

        // Both values are invalidated up front, so an early return after this point leaves seed -1
        // and cleared slots, and the next changed seed tries again.
        m_seed = -1;
        m_resetTimestamp = -1;

        // The long seed is cast to int, which keeps only its low 32 bits.
        m_random = new System.Random((int) seed);

        ClearOffers();

        //Determine which day of the week it is UTC time based
        var dayOfWeek = m_timeService.ComputedCurrentServerTime.DayOfWeek;
        //Unless we set a debug one
        if (m_debugDayOfWeek != null )
        {
            dayOfWeek = (DayOfWeek)m_debugDayOfWeek;
        }

        // Without a cycle for the chosen day, generation stops with empty slots and no event.
        var cycle = m_fomoCycleDatabase.GetOffersForDayOfWeek(dayOfWeek);
        if ( cycle == null )
        {
            return;
        }

        // The order of these calls fixes slot 0 as Common, 1 as Rare and 2 as Epic, and also fixes
        // the order of the random draws.
        List<FomoOfferMetaData> offerMetaData = new List<FomoOfferMetaData>();
        offerMetaData.Add(GetOfferMetaDataForSlot(cycle, Rarity.Common));
        offerMetaData.Add(GetOfferMetaDataForSlot(cycle, Rarity.Rare));
        offerMetaData.Add(GetOfferMetaDataForSlot(cycle, Rarity.Epic));

        //Assign selected offers to actual offer slots
        for(var i = 0; i < m_offers.Count; i++)
        {
            // A slot whose pick is null or has no collectable keeps the state set by ClearOffers.
            var offer = m_offers[i];
            if (offerMetaData[i] != null && offerMetaData[i].Collectable != null)
            {
                offer.Collectable = offerMetaData[i].Collectable;
                offer.Type = offerMetaData[i].Type;
                offer.Id = offerMetaData[i].Collectable.Id;
            }
        }

        //Check that at least one of the offers is valid
        bool hasAnyValidOffers = false;
        // The loop stops at the first slot with a collectable, so one filled slot is enough to
        // accept the seed.
        for(var i = 0; i < m_offers.Count; i++)
        {
            hasAnyValidOffers = m_offers[i].Collectable != null;
            if ( hasAnyValidOffers )
            {
                break;
            }
        }

        //If none of the offers are valid, discard the seed so offers get regenerated
        if (!hasAnyValidOffers)
        {
            // Keeping -1 here makes the next response with a changed seed run generation again.
            m_seed = -1;
        }
        else
        {
            // The seed and expiry are committed only when at least one slot was filled.
            m_seed = seed;
            m_resetTimestamp = endTimetamp;

            //Record the offers generated in the seen collection so that they do not appear on the next refresh
            for(var i = 0; i < m_offers.Count; i++)
            {
                var offer = m_offers[i];
                if(String.IsNullOrEmpty(offer.Id) || offer.Collectable == null)
                {
                    continue;
                }

                // The id is added once per type and rarity, so repeated offers do not inflate the
                // count.
                if ( !m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Contains(offer.Id) )
                {
                    m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Add(offer.Id);
                }

                //If the seen collection now equals the amount available, just clear the list instead
                if (m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Count >= GetCollectableAvailabilityCountOfTypeAndRarity(offer.Type, offer.Collectable.Rarity))
                {
                    // Once the seen count reaches the number of currently available collectables,
                    // the list starts over; with 4 unlocked unmaxed commons, the 4th distinct id
                    // recorded empties the list.
                    m_seenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity].Clear();
                }

                // Overwritten each generation, so this always holds the latest offer of that type
                // and rarity.
                m_lastSeenOffersByTypeAndRarityLookup[offer.Type][offer.Collectable.Rarity] = offer.Id;
            }
        }

        if ( NewOffersGenerated != null )
        {
            NewOffersGenerated();
        }

        // Reset after the event so the "new" badge shows until MarkNewOffersAsSeen is called.
        m_hasSeenNewOffers = false;
    }

    /// <summary>
    /// A candidate offer for one rarity slot: the configured id and type, whether the id was a
    /// boolean, and the collectable finally chosen for it.
    /// </summary>
    public class FomoOfferMetaData
    {
        public string Id;
        public bool   IsBoolean;
        public FomoOfferType Type;
        public float  Weight;
        public Rarity Rarity;
        public ICollectable Collectable;
    }

    /// <summary>
    /// Builds one candidate per offer type configured for the slot and returns GetRandom over that
    /// list; entries with an empty id or "false" in any letter case produce no candidate.
    /// </summary>
    private FomoOfferMetaData GetOfferMetaDataForSlot(FomoCycleDefinition definition, Rarity rarity)
    {
        var offerIds = GetOfferIdsForRaritySlot(definition, rarity);
        var offerMetaData = new List<FomoOfferMetaData>();

        foreach (var offerIdEntry in offerIds)
        {
            var id = offerIdEntry.Value;

            //Don't even add an offer if there's no id, or it's deliberately set to false
            if (String.IsNullOrEmpty(id) || String.Compare(id, "false", true) == 0)
                continue;

            //Decide if this offer is boolean or not
            //If it is, find an appropriate offer id, else lookup the manager to see if it exists
            var metaData = new FomoOfferMetaData();
            metaData.Id = id;
            metaData.Type = offerIdEntry.Key;
            metaData.Weight = 1.0f;
            metaData.Rarity = rarity;

            bool isBool;
            // An id that parses as a boolean, in practice "true" since "false" was filtered out,
            // means any suitable collectable may be picked at random rather than looked up by id.
            metaData.IsBoolean = Boolean.TryParse(id, out isBool);
            ///Find a collectable from offer meta data
            ///If we cannot find a collectable:
            ///   try find a collectable based on preferring the same type, but not worrying if it was shown yesterday or the day before.
            ///   if this fails, go through the order of the offers and try find one from a different offer that we haven't seen in two days
            ///   if this fails, leave the collectable as null

            metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(metaData.Type), metaData, offerMetaData);
            if ( metaData.Collectable == null )
            {
                // The second attempt relaxes both checks, allowing yesterday's offer and ids
                // already in the current slots.
                metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(metaData.Type), metaData, offerMetaData, true, true);
            }

            //If we still don't have a valid offer, let's just pick another one
            //Look back through the list of offer types, skipping the one we're currently adding
            if (metaData.Collectable == null)
            {
                // Tries the other types, walking the enum downward from SpellCard and stopping
                // before None; only the yesterday check is relaxed here.
                for (var type = FomoOfferType.SpellCard; type > FomoOfferType.None; --type)
                {
                    if (metaData.Type == type)
                        continue;

                    metaData.Collectable = FindCollectableForOfferMetaData(GetColletableManagerFromType(type), metaData, offerMetaData, true);
                    // Type is overwritten on every attempt, so it ends as the type of the manager
                    // that returned a collectable or, if none did, the last one tried.
                    metaData.Type = type;
                    if ( metaData.Collectable != null )
                    {
                        break;
                    }
                }
            }
            
            // Candidates are added even when no collectable was found, and earlier candidates are
            // passed to later lookups so their ids are skipped.
            offerMetaData.Add(metaData);
        }

        return offerMetaData.GetRandom();
    }

    /// <summary>
    /// Maps each offer type to the id configured in the cycle for the given rarity; any rarity
    /// other than Common, Rare or Epic gives an empty map and so no candidates.
    /// </summary>
    private Dictionary<FomoOfferType, string> GetOfferIdsForRaritySlot(FomoCycleDefinition definition, Rarity raritySlot)
    {
        Dictionary<FomoOfferType, string> offerIds = new Dictionary<FomoOfferType, string>();
        if (raritySlot == Rarity.Common)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterCommonSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardCommonSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapCommonSlot);
        }
        else if (raritySlot == Rarity.Rare)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterRareSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardRareSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapRareSlot);
        }
        else if (raritySlot == Rarity.Epic)
        {
            offerIds.Add(FomoOfferType.Character, definition.CharacterEpicSlot);
            offerIds.Add(FomoOfferType.SpellCard, definition.SpellCardEpicSlot);
            offerIds.Add(FomoOfferType.Trap, definition.TrapEpicSlot);
        }

        return offerIds;
    }

    /// <summary>
    /// Returns the collectable named by a non-boolean id if the manager has it; otherwise picks at
    /// random among unlocked, non-limited-edition, unmaxed collectables of the requested rarity
    /// that pass the enabled exclusion checks, and returns null if none remain.
    /// </summary>
    private ICollectable FindCollectableForOfferMetaData(ICollectableManager collectableManager, FomoOfferMetaData offerMeta, List<FomoOfferMetaData> alreadySelectedOffers, bool canHaveOffersFromYesterday = false, bool canHaveOffersFromSameCycle = false )
    {
        ICollectable collectable = null;
        if ( !offerMeta.IsBoolean )
        {
            collectable = collectableManager.GetCollectableById(offerMeta.Id);
        }
        
        if (collectable == null)
        {
            //Open up a list of collectables which are unlocked, match this rarity, and haven't already been seen recently
            var availableCollectables = new List<ICollectable>();
            for(int i = 0; i < collectableManager.Collectables.Count; i++)
            {
                var collectableToCheck = collectableManager.Collectables[i];
                

                //Skip if it has already been selected this store refresh
                if (alreadySelectedOffers != null && alreadySelectedOffers.Count > 0)
                {
                    // Compares against the candidates' configured ids, so a collectable is skipped
                    // when another candidate in this slot named it directly.
                    bool hasBeenSelected = false;
                    for (int j = 0; j < alreadySelectedOffers.Count; j++)
                    {
                        if (collectableToCheck.Id == alreadySelectedOffers[j].Id)
                        {
                            hasBeenSelected = true;
                            break;
                        }
                    }

                    if (hasBeenSelected)
                        continue;
                }

                //Skip if it is any of our current offers (this is just a final sanity check, because this should never trigger)
                if ( !canHaveOffersFromSameCycle )
                {
                    bool hasAlreadyBeenOffered = false;
                    if ( m_offers != null && m_offers.Count > 0 )
                    {
                        for (int j = 0; j < m_offers.Count; j++)
                        {
                            if (m_offers[j] == null)
                                continue;
                            if ( collectableToCheck.Id == m_offers[j].Id )
                            {
                                hasAlreadyBeenOffered = true;
                                break;
                            }
                        }

                        if ( hasAlreadyBeenOffered )
                            continue;                        
                    }
                }

                /// Skip if it is available from yesterday (also should never trigger!)
                if ( !canHaveOffersFromYesterday )
                {
                    // The exclusion uses the type and rarity stored on the candidate at the time
                    // of the call.
                    var lastSeenOfferId = m_lastSeenOffersByTypeAndRarityLookup[offerMeta.Type][offerMeta.Rarity];
                    if( collectableToCheck.Id == lastSeenOfferId )
                    {
                        continue;
                    }
                }

                //Check for availability
                if (collectableToCheck.IsUnlocked && collectableToCheck.Rarity == offerMeta.Rarity && !collectableToCheck.IsLimitedEdition && !collectableToCheck.IsLevelMaxed())
                {
                    // Only collectables passing every check above reach this list, and one random
                    // draw is made from it.
                    availableCollectables.Add(collectableToCheck);
                }
            }

            if ( availableCollectables.Count > 0 )
            {
                // Next with an exclusive upper bound picks an index from 0 to Count - 1; this draw
                // advances the seeded sequence only when there is at least one candidate.
                var randomCollectableIndex = m_random.Next(0, availableCollectables.Count);
                collectable = availableCollectables[randomCollectableIndex];
            }
        }

        return collectable;
    }

    /// <summary>
    /// Counts unlocked, unmaxed collectables of the given type and rarity; it is the threshold at
    /// which the seen list for that pair is emptied.
    /// </summary>
    private int GetCollectableAvailabilityCountOfTypeAndRarity(FomoOfferType type, Rarity rarity)
    {
        var count = 0;
        var collectableManager = GetColletableManagerFromType(type);
        for (int i = 0; i < collectableManager.Collectables.Count; i++)
        {
            var collectableToCheck = collectableManager.Collectables[i];
            if ( collectableToCheck.IsUnlocked && collectableToCheck.Rarity == rarity && !collectableToCheck.IsLevelMaxed() )
            {
                count++;
            }
        }

        return count;
    }
    
    /// <summary>
    /// Character, Trap and SpellCard map to the managers fetched in PostLoadProfile; any other type
    /// gives null, so callers must pass one of those three.
    /// </summary>
    private ICollectableManager GetColletableManagerFromType(FomoOfferType type)
    {
        ICollectableManager collectableManager = null;
        if (type == FomoOfferType.Character)
        {
            collectableManager = m_characterManager;
        }
        else if (type == FomoOfferType.Trap)
        {
            collectableManager = m_trapManager;
        }
        else if (type == FomoOfferType.SpellCard)
        {
            collectableManager = m_spellCardManager;
        }

        return collectableManager;
    }

    /// <summary>
    /// Resolves a stored id back to a collectable; the type must be one that
    /// GetColletableManagerFromType maps to a manager.
    /// </summary>
    private ICollectable GetColletableFromId(FomoOfferType type, string id)
    {
        var collectableManager = GetColletableManagerFromType(type);
        return collectableManager.GetCollectableById(id);
    }

    /// <summary>
    /// Clears every slot in place, so references to the FomoOffer objects held elsewhere stay
    /// valid.
    /// </summary>
    private void ClearOffers()
    {
        for (int i = 0; i < OFFER_COUNT; ++i)
        {
            m_offers[i].Clear();
        }
    }


    public void OpenPurchaseConfirmation(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null)
    {
        StartCoroutine(OpenPurchaseConfirmationCoroutine(offer, offerOverride));
    }


    /// <summary>
    /// Waits for the confirmation popup to finish loading before fetching it, so Populate runs on
    /// the loaded instance.
    /// </summary>
    private System.Collections.IEnumerator OpenPurchaseConfirmationCoroutine( FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null)
    {
        SceneTransitionManager transitionManager = ManagerCollection.Get<SceneTransitionManager>();

        yield return transitionManager.StartCoroutine(transitionManager.LoadPopupAysnc(PopupType.ConfirmCollectablePurchase));

        ConfirmCollectablePurchasePopup popup = transitionManager.GetCurrentPopup<ConfirmCollectablePurchasePopup>();
        popup.Populate(offer, offerOverride);
    }

    /// <summary>
    /// Charges the raid key wallet, then grants the collectable, either as a duplicate if already
    /// owned or by adoption, and raises the purchase count; it returns false when the wallet cannot
    /// pay or no collectable is set.
    /// </summary>
    public bool PurchaseOffer(FomoOffer offer, LimitedTimeOfferFactory.FomoRewardOverride offerOverride = null )
    {
        var success = false;

        string monthDay = null;
        // For a tracked override the offer start time is formatted as six digits (two-digit year,
        // month and day) and passed with the spend and tracking calls.
        if (offerOverride != null && offerOverride.Offer != null && offerOverride.Offer.IsTracked )
        {
            var time = offerOverride.Offer.StartTime;
            monthDay = time.ToString("yyMMdd");
        }

        // An override collectable, when given, replaces the offer's own collectable for granting
        // and tracking.
        ICollectable collectable = null;
        if ( offerOverride != null && offerOverride.Collectable != null )
        {
            collectable = offerOverride.Collectable;
        }
        else
        {
            collectable = offer.Collectable;
        }

        if ( collectable != null )
        {
            EconomyTracking.AdditionalContextId = collectable.Id;
        }



        var wallet  = Profile.Instance.GetWallet(Currency.RaidKeyCurrency);

        // The price always comes from the slot offer, using its collectable's rarity and purchase
        // count, even when an override collectable is granted.
        if (!wallet.Spend(GetPriceForOffer(offer), EconomyTracking.Context.FOMO, monthDay))
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughRaidKeys);
            return(success);
        }

        if (collectable != null )
        {
            if (collectable.IsOwned)
            {  
                collectable.AddDuplicates(1);
            }
            else
            {
                collectable.Adopt();
            }
          
            // The tracking context joins the event id and the formatted day with a semicolon.
            if (offerOverride != null && offerOverride.Offer != null)
            {
                string additionalContext = offerOverride.Offer.EventID + ";" + monthDay;
                EconomyTracking.LTECollectableGained(collectable.Id, EconomyTracking.Context.FOMO_Purchase, additionalContext);

                if (offerOverride != null)
                {
                    int funnelVersion = LimitedTimeOffer.GetTrackingFunnelVersionOverride(offerOverride.Offer.StartTime);
                    Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEAcquire, collectable.CalculateTotalDuplicatesAcquired(), 0, collectable.Id, funnelVersion);
                    Tracking.Instance.SendFunnelEvent(FunnelData.FunnelType.LTEFOMO, collectable.CalculateTotalDuplicatesAcquired(), 0, collectable.Id, funnelVersion);
                }
            }

            // Raising the count raises the next price through GetPriceForOffer.
            offer.PurchaseCount += 1;

            

            success = true;
        }

        // A save is queued only after a successful purchase, and ItemPurchased fires after it.
        if (success)
        {
            Profile.Instance.QueueSave(this);
            if (ItemPurchased != null)
            {
                ItemPurchased();
            }
        }

        return(success);
    }

    /// <summary>
    /// Acts only on the first call after each generation or debug reset, so repeated calls do not
    /// queue extra saves or events.
    /// </summary>
    public void MarkNewOffersAsSeen()
    {
        if ( !m_hasSeenNewOffers )
        {
            m_hasSeenNewOffers = true;
            Profile.Instance.QueueSave(this);
            if ( NewBadgeCleared != null )
            {
                NewBadgeCleared();
            }
        }
    }

    /// <summary>
    /// Rarities other than Common, Rare and Epic cost 0.
    /// </summary>
    public int GetRarityCostForRarity(Rarity rarity)
    {
        int value = 0;
        switch (rarity)
        {
            case Rarity.Common:
                value = m_fomoValues.CostCommon;
                break;
            case Rarity.Rare:
                value = m_fomoValues.CostRare;
                break;
            case Rarity.Epic:
                value = m_fomoValues.CostEpic;
                break;
        }

        return value;
    }

    /// <summary>
    /// Rarities other than Common, Rare and Epic have a stock of 0.
    /// </summary>
    public int GetMaxStockForRarity(Rarity rarity)
    {
        int value = 0;
        switch (rarity)
        {
            case Rarity.Common:
                value = m_fomoValues.MaxCommon;
                break;
            case Rarity.Rare:
                value = m_fomoValues.MaxRare;
                break;
            case Rarity.Epic:
                value = m_fomoValues.MaxEpic;
                break;
        }

        return value;
    }

    /// <summary>
    /// The price grows linearly with purchases: with a rarity cost of 50 and 2 earlier purchases,
    /// the price is (2 + 1) × 50 = 150; the offer must have a collectable.
    /// </summary>
    public static int GetPriceForOffer(FomoOffer offer)
    {
        var fomoStoreManager = ManagerCollection.Get<FomoStoreManager>();
        var currentCost = fomoStoreManager.GetRarityCostForRarity(offer.Collectable.Rarity);
        var price = ( offer.PurchaseCount + 1 ) * currentCost;

        return price;
        
    }

    /// <summary>
    /// The offer must have a collectable, since its rarity picks the stock value.
    /// </summary>
    public static int GetMaxStockForOffer(FomoOffer offer)
    {
        var fomoStoreManager = ManagerCollection.Get<FomoStoreManager>();
        var stock = fomoStoreManager.GetMaxStockForRarity(offer.Collectable.Rarity);
        return stock;
    }

    /// <summary>
    /// Passes straight through to the limited time offer manager.
    /// </summary>
    public LimitedTimeOfferFactory.FomoRewardOverrides GetFomoRewardOverrides()
    {
        var limitedTimeOfferManager = ManagerCollection.Get<LimitedTimeOfferManager>();
        return limitedTimeOfferManager.GetFomoRewardOverrides();
    }
    

#region DebugFunctions
    public void DebugResetOffers()
    {
        StartCoroutine(ResetFomoOffersCoroutine());
    }

    /// <summary>
    /// Asks the server to reset the seed, waits with retries, and on success feeds the response to
    /// ProcessStoreResponse, which regenerates the offers because the seed changed.
    /// </summary>
    public System.Collections.IEnumerator ResetFomoOffersCoroutine()
    {
        var asyncOp = ManagerCollection.Get<OnlineServiceManager>().GetService<EventService>().ResetFomoSeed();

        yield return StartCoroutine(asyncOp.RetryableWait(true));

        if (asyncOp.IsSuccessful)
        {
            ManagerCollection.Get<FomoStoreManager>().ProcessStoreResponse(asyncOp.Request);
        }
    }

    /// <summary>
    /// The chosen day takes effect at the next generation and is saved at once, so it survives a
    /// restart.
    /// </summary>
    public void DebugSetDayOfWeek(bool useDebugDay, DayOfWeek day)
    {
        if ( useDebugDay )
        {
            m_debugDayOfWeek = day;
        }
        else
        {
            m_debugDayOfWeek = null;
        }

        Profile.Instance.QueueSave(this);
    }

    /// <summary>
    /// Shows the "new" badge again without regenerating offers, and saves the flag.
    /// </summary>
    public void DebugResetNewBadge()
    {
        m_hasSeenNewOffers = false;
        if (NewBadgeCleared != null)
        {
            NewBadgeCleared();
        }

        Profile.Instance.QueueSave(this);
    }
#endregion

}

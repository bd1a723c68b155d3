/*
 * Holds the Inspector-edited reward settings for one database entry and turns them into reward
 * options. Currency ranges are exposed as read-only min/max pairs. Monster, trap and spell-card
 * settings each have six rarity slots (chance, min, max) and two fixed-ID slots (id, min, max).
 * The three CreateListOf... methods turn each slot with a positive max into a
 * CharacterRewardOption tagged RewardOrigin.Definition. The GetEvent... methods instead build a
 * single option for a caller-supplied collectable ID and rarity, tagged LTEReward, and the
 * Minimum...CollectableRewards properties total the guaranteed counts from the rarity slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
    public class RewardDefinition : DatabaseDefinition  
    {
        /// <summary>
        /// Backing value for the ID override below. Unity stores serialized fields by name, so
        /// renaming this field or any other [SerializeField] here drops the values already saved in
        /// assets.
        /// </summary>
        [SerializeField] private string m_rewardId;

        /// <summary>
        /// Supplies the DatabaseDefinition identifier straight from m_rewardId, with no fallback
        /// when it is empty or null.
        /// </summary>
        public override string ID
        {
            get
            {
                return m_rewardId;
            }
        }

        // Currencies

        [Header("Currencies")]

        // Soft Currency
        [SerializeField] private double m_softCurrencyMin;
        [SerializeField] private double m_softCurrencyMax;

        /// <summary>
        /// A second double range for soft currency, separate from the amount range above and
        /// exposed through SoftCurrencyMinutesMin/Max; nothing in this class combines the two
        /// ranges.
        /// </summary>
        [SerializeField] private double m_softCurrencyMinutesMin;
        [SerializeField] private double m_softCurrencyMinutesMax;

        // Premium Currency
        [SerializeField] private int m_premiumCurrencyMin;
        [SerializeField] private int m_premiumCurrencyMax;

        // Prestige Currency
        [SerializeField] private int m_prestigeCurrencyMin;
        [SerializeField] private int m_prestigeCurrencyMax;

        // Keys Currency
        [SerializeField] private int m_raidKeysCurrencyMin;
        [SerializeField] private int m_raidKeysCurrencyMax;

        // Poison Currency
        [SerializeField] private int m_poisonMin;
        [SerializeField] private int m_poisonMax;

        
        /// <summary>
        /// Plain accessors only: no range is validated here, so a min above its max, or a negative
        /// value, reaches callers exactly as entered.
        /// </summary>
        public double SoftCurrencyMin { get { return m_softCurrencyMin; } }
        public double SoftCurrencyMax { get { return m_softCurrencyMax; } }

        public double SoftCurrencyMinutesMin { get { return m_softCurrencyMinutesMin; } }
        public double SoftCurrencyMinutesMax { get { return m_softCurrencyMinutesMax; } }

        public int PremiumCurrencyMin { get { return m_premiumCurrencyMin; } }
        public int PremiumCurrencyMax { get { return m_premiumCurrencyMax; } }

        public int PrestigeCurrencyMin { get { return m_prestigeCurrencyMin; } }
        public int PrestigeCurrencyMax { get { return m_prestigeCurrencyMax; } }

        public int RaidKeysCurrencyMin { get { return m_raidKeysCurrencyMin; } }
        public int RaidKeysCurrencyMax { get { return m_raidKeysCurrencyMax; } }

        public int PoisonCurrencyMin { get { return m_poisonMin; } }
        public int PoisonCurrencyMax { get { return m_poisonMax; } }

        // Collectables

        public int MinimumCollectableRewards
        {
            get
            {
                // Sums the guaranteed counts of the three collectable kinds; fixed-ID slots are
                // not part of this total. For example, monsters 2, traps 0 and spells 3 give 5.
                return MinimumMonsterCollectableRewards + MinimumTrapCollectableRewards + MinimumSpellCardCollectableRewards;
            }
        }

        /// <summary>
        /// Counts a rarity slot only when its chance is at least 1. FloorToInt turns a chance such
        /// as 0.75 into 0, which drops the slot, while 1.0 adds its min once. The floored chance is
        /// a multiplier, so a chance of 2.0 would count the min twice. Only min values are used,
        /// never max.
        /// </summary>
        public int MinimumMonsterCollectableRewards
        {
            get
            {
                // Example: common chance 1.0 with min 3 and common2 chance 0.5 with min 4 gives
                // 1*3 + 0*4 = 3 for the common part.
                int commonReward = Mathf.FloorToInt(m_MonsterCommonChance) * m_MonsterCommonMin + Mathf.FloorToInt(m_MonsterCommon2Chance) * m_MonsterCommon2Min;
                int rareReward = Mathf.FloorToInt(m_MonsterRareChance) * m_MonsterRareMin + Mathf.FloorToInt(m_MonsterRare2Chance) * m_MonsterRare2Min;
                int epicReward = Mathf.FloorToInt(m_MonsterEpicChance) * m_MonsterEpicMin + Mathf.FloorToInt(m_MonsterEpic2Chance) * m_MonsterEpic2Min;
                return commonReward + rareReward + epicReward ;
            }
        }

        /// <summary>
        /// Uses the same floor-and-multiply rule as the monster total, applied to the six trap
        /// slots; m_trapId and m_trapId2 are not counted.
        /// </summary>
        public int MinimumTrapCollectableRewards
        {
            get
            {
                int commonReward =  Mathf.FloorToInt(m_trapCommon) * m_trapCommonMin + Mathf.FloorToInt(m_trapCommon2) * m_trapCommon2Min;
                int rareReward = Mathf.FloorToInt(m_trapRare) * m_trapRareMin + Mathf.FloorToInt(m_trapRare2) * m_trapRare2Min;
                int epicReward = Mathf.FloorToInt(m_trapEpic) * m_trapEpicMin + Mathf.FloorToInt(m_trapEpic2) * m_trapEpic2Min;
                return commonReward + rareReward + epicReward;
            }
        }

        /// <summary>
        /// Applies the same rule to the spell-card rarity slots; the two fixed spell-card IDs are
        /// left out.
        /// </summary>
        public int MinimumSpellCardCollectableRewards
        {
            get
            {
                int commonReward = Mathf.FloorToInt(m_spellCardCommon) * m_spellCardCommonMin + Mathf.FloorToInt(m_spellCardCommon2) * m_spellCardCommon2Min;
                int rareReward = Mathf.FloorToInt(m_spellCardRare) * m_spellCardRareMin + Mathf.FloorToInt(m_spellCardRare2) * m_spellCardRare2Min;
                int epicReward = Mathf.FloorToInt(m_spellCardEpic) * m_spellCardEpicMin + Mathf.FloorToInt(m_spellCardEpic2) * m_spellCardEpic2Min;
                return commonReward + rareReward + epicReward;
            }
        }

        // Defenders (Monster)

        [Header("Defenders")]

        [SerializeField] private float    m_MonsterCommonChance;
        /// <summary>
        /// Each rarity slot is a chance/min/max triple. The chance is copied unchanged into options
        /// and is also floored by MinimumMonsterCollectableRewards. A max of 0 or less leaves the
        /// slot out of the option list.
        /// </summary>
        [SerializeField] private int      m_MonsterCommonMin;
        [SerializeField] private int      m_MonsterCommonMax;

        [SerializeField] private float    m_MonsterCommon2Chance;
        [SerializeField] private int      m_MonsterCommon2Min;
        [SerializeField] private int      m_MonsterCommon2Max;

        [SerializeField] private float    m_MonsterRareChance;
        [SerializeField] private int      m_MonsterRareMin;
        [SerializeField] private int      m_MonsterRareMax;

        [SerializeField] private float    m_MonsterRare2Chance;
        [SerializeField] private int      m_MonsterRare2Min;
        [SerializeField] private int      m_MonsterRare2Max;

        [SerializeField] private float    m_MonsterEpicChance;
        [SerializeField] private int      m_MonsterEpicMin;
        [SerializeField] private int      m_MonsterEpicMax;

        [SerializeField] private float    m_MonsterEpic2Chance;
        [SerializeField] private int      m_MonsterEpic2Min;
        [SerializeField] private int      m_MonsterEpic2Max;

        /// <summary>
        /// A fixed-ID slot names one specific collectable instead of a rarity. It is offered only
        /// when the ID is non-empty and its max is positive, and it is always given chance 1.
        /// </summary>
        [SerializeField] private string   m_MonsterId;
        [SerializeField] private int      m_MonsterIdMin;
        [SerializeField] private int      m_MonsterIdMax;

        [SerializeField] private string   m_MonsterId2;
        [SerializeField] private int      m_MonsterId2Min;
        [SerializeField] private int      m_MonsterId2Max;

        // Traps

        [Header("Traps")]

        [SerializeField] private float    m_trapCommon;
        /// <summary>
        /// Trap slots repeat the monster layout field for field. CreateListOfTrapRewardOptions and
        /// MinimumTrapCollectableRewards read them.
        /// </summary>
        [SerializeField] private int      m_trapCommonMin;
        [SerializeField] private int      m_trapCommonMax;

        [SerializeField] private float    m_trapCommon2;
        [SerializeField] private int      m_trapCommon2Min;
        [SerializeField] private int      m_trapCommon2Max;

        [SerializeField] private float    m_trapRare;
        [SerializeField] private int      m_trapRareMin;
        [SerializeField] private int      m_trapRareMax;

        [SerializeField] private float    m_trapRare2;
        [SerializeField] private int      m_trapRare2Min;
        [SerializeField] private int      m_trapRare2Max;

        [SerializeField] private float    m_trapEpic;
        [SerializeField] private int      m_trapEpicMin;
        [SerializeField] private int      m_trapEpicMax;

        [SerializeField] private float    m_trapEpic2;
        [SerializeField] private int      m_trapEpic2Min;
        [SerializeField] private int      m_trapEpic2Max;

        [SerializeField] private string   m_trapId;
        [SerializeField] private int      m_trapIdMin;
        [SerializeField] private int      m_trapIdMax;

        [SerializeField] private string   m_trapId2;
        [SerializeField] private int      m_trapId2Min;
        [SerializeField] private int      m_trapId2Max;

        // Spell Cards

        [Header("SpellCards")]

        [SerializeField] private float    m_spellCardCommon;
        [SerializeField] private int      m_spellCardCommonMin;
        [SerializeField] private int      m_spellCardCommonMax;

        [SerializeField] private float    m_spellCardCommon2;
        [SerializeField] private int      m_spellCardCommon2Min;
        [SerializeField] private int      m_spellCardCommon2Max;

        [SerializeField] private float    m_spellCardRare;
        [SerializeField] private int      m_spellCardRareMin;
        [SerializeField] private int      m_spellCardRareMax;

        [SerializeField] private float    m_spellCardRare2;
        [SerializeField] private int      m_spellCardRare2Min;
        [SerializeField] private int      m_spellCardRare2Max;

        [SerializeField] private float    m_spellCardEpic;
        [SerializeField] private int      m_spellCardEpicMin;
        [SerializeField] private int      m_spellCardEpicMax;

        [SerializeField] private float    m_spellCardEpic2;
        [SerializeField] private int      m_spellCardEpic2Min;
        [SerializeField] private int      m_spellCardEpic2Max;

        /// <summary>
        /// As with monsters and traps, these fixed spell-card IDs get chance 1 and are excluded
        /// from the minimum totals.
        /// </summary>
        [SerializeField] private string   m_spellCardId;
        [SerializeField] private int      m_spellCardIdMin;
        [SerializeField] private int      m_spellCardIdMax;

        [SerializeField] private string   m_spellCardId2;
        [SerializeField] private int      m_spellCardId2Min;
        [SerializeField] private int      m_spellCardId2Max;

        // EVENT DEFENDER REWARDS
        [Header("Event Defenders")]

        [SerializeField] private int      m_eventCardMonsterCommonMin;
        /// <summary>
        /// Event slots hold only a min/max per rarity, with no chance field. The GetEvent...
        /// methods give them chance 1, and a max of 0 or less makes that rarity return null.
        /// </summary>
        [SerializeField] private int      m_eventCardMonsterCommonMax;

        [SerializeField] private int      m_eventCardMonsterRareMin;
        [SerializeField] private int      m_eventCardMonsterRareMax;

        [SerializeField] private int      m_eventCardMonsterEpicMin;
        [SerializeField] private int      m_eventCardMonsterEpicMax;

        // EVENT TRAP REWARDS
        [Header("Event Traps")]

        [SerializeField] private int      m_eventCardTrapCommonMin;
        [SerializeField] private int      m_eventCardTrapCommonMax;

        [SerializeField] private int      m_eventCardTrapRareMin;
        [SerializeField] private int      m_eventCardTrapRareMax;

        [SerializeField] private int      m_eventCardTrapEpicMin;
        [SerializeField] private int      m_eventCardTrapEpicMax;

        // EVENT SPELL REWARDS
        [Header("Event SpellCards")]

        [SerializeField] private int      m_eventCardSpellCommonMin;
        [SerializeField] private int      m_eventCardSpellCommonMax;

        [SerializeField] private int      m_eventCardSpellRareMin;
        [SerializeField] private int      m_eventCardSpellRareMax;

        [SerializeField] private int      m_eventCardSpellEpicMin;
        [SerializeField] private int      m_eventCardSpellEpicMax;

        // Methods

        public List<CharacterRewardOption> CreateListOfCharacterRewardOptions()
        {
            // Options are appended in a fixed order: common, common2, rare, rare2, epic, epic2,
            // then the two fixed IDs. The list and its options are new on each call, and the list
            // is empty when no slot qualifies.
            List<CharacterRewardOption> rewardMonsterOptions = new List<CharacterRewardOption>();

            // Only max is tested. A slot with min 0 and max 5 is included, and one with min 2 and
            // max 0 is skipped.
            if (m_MonsterCommonMax > 0)
            {
                // The empty ID marks this as a rarity-only option, so HasSpecifiedCharacter is
                // false for it.
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_MonsterCommonMin, m_MonsterCommonMax, m_MonsterCommonChance, RewardOrigin.Definition));
            }

            if (m_MonsterCommon2Max > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_MonsterCommon2Min, m_MonsterCommon2Max, m_MonsterCommon2Chance, RewardOrigin.Definition));
            }

            if (m_MonsterRareMax > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_MonsterRareMin, m_MonsterRareMax, m_MonsterRareChance, RewardOrigin.Definition));
            }

            if (m_MonsterRare2Max > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_MonsterRare2Min, m_MonsterRare2Max, m_MonsterRare2Chance, RewardOrigin.Definition));
            }

            if (m_MonsterEpicMax > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_MonsterEpicMin, m_MonsterEpicMax, m_MonsterEpicChance, RewardOrigin.Definition));
            }

            if (m_MonsterEpic2Max > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_MonsterEpic2Min, m_MonsterEpic2Max, m_MonsterEpic2Chance, RewardOrigin.Definition));
            }

            // Both a non-empty ID and a positive max are required. An ID with max 0, or a positive
            // max with a null or empty ID, adds nothing.
            if (!string.IsNullOrEmpty(m_MonsterId) && m_MonsterIdMax > 0)
            {
                // Rarity.None together with chance 1f marks this as a named option rather than a
                // rarity roll.
                rewardMonsterOptions.Add(new CharacterRewardOption(m_MonsterId, Rarity.None, m_MonsterIdMin, m_MonsterIdMax, 1f, RewardOrigin.Definition));
            }

            if (!string.IsNullOrEmpty(m_MonsterId2) && m_MonsterId2Max > 0)
            {
                rewardMonsterOptions.Add(new CharacterRewardOption(m_MonsterId2, Rarity.None, m_MonsterId2Min, m_MonsterId2Max, 1f, RewardOrigin.Definition));
            }

            return rewardMonsterOptions;
        }

        /// <summary>
        /// Follows the same slot order and max &gt; 0 rule as CreateListOfCharacterRewardOptions
        /// but reads the trap fields. Trap options use the same CharacterRewardOption type.
        /// </summary>
        public List<CharacterRewardOption> CreateListOfTrapRewardOptions()
        {
            List<CharacterRewardOption> rewardTrapOptions = new List<CharacterRewardOption>();

            if (m_trapCommonMax > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_trapCommonMin, m_trapCommonMax, m_trapCommon, RewardOrigin.Definition));
            }

            if (m_trapCommon2Max > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_trapCommon2Min, m_trapCommon2Max, m_trapCommon2, RewardOrigin.Definition));
            }

            if (m_trapRareMax > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_trapRareMin, m_trapRareMax, m_trapRare, RewardOrigin.Definition));
            }

            if (m_trapRare2Max > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_trapRare2Min, m_trapRare2Max, m_trapRare2, RewardOrigin.Definition));
            }

            if (m_trapEpicMax > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_trapEpicMin, m_trapEpicMax, m_trapEpic, RewardOrigin.Definition));
            }

            if (m_trapEpic2Max > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_trapEpic2Min, m_trapEpic2Max, m_trapEpic2, RewardOrigin.Definition));
            }

            if (!string.IsNullOrEmpty(m_trapId) && m_trapIdMax > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(m_trapId, Rarity.None, m_trapIdMin, m_trapIdMax, 1f, RewardOrigin.Definition));
            }

            if (!string.IsNullOrEmpty(m_trapId2) && m_trapId2Max > 0)
            {
                rewardTrapOptions.Add(new CharacterRewardOption(m_trapId2, Rarity.None, m_trapId2Min, m_trapId2Max, 1f, RewardOrigin.Definition));
            }

            return rewardTrapOptions;
        }
        
        /// <summary>
        /// Spell-card counterpart of the two list builders above, with the same order and inclusion
        /// rules.
        /// </summary>
        public List<CharacterRewardOption> CreateListOfSpellRewardOptions()
        {
            List<CharacterRewardOption> rewardSpellOptions = new List<CharacterRewardOption>();

            if (m_spellCardCommonMax > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_spellCardCommonMin, m_spellCardCommonMax, m_spellCardCommon, RewardOrigin.Definition));
            }
        
            if (m_spellCardCommon2Max > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Common, m_spellCardCommon2Min, m_spellCardCommon2Max, m_spellCardCommon2, RewardOrigin.Definition));
            }

            if (m_spellCardRareMax > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_spellCardRareMin, m_spellCardRareMax, m_spellCardRare, RewardOrigin.Definition));
            }

            if (m_spellCardRare2Max > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Rare, m_spellCardRare2Min, m_spellCardRare2Max, m_spellCardRare2, RewardOrigin.Definition));
            }

            if (m_spellCardEpicMax > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_spellCardEpicMin, m_spellCardEpicMax, m_spellCardEpic, RewardOrigin.Definition));
            }

            if (m_spellCardEpic2Max > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(string.Empty, Rarity.Epic, m_spellCardEpic2Min, m_spellCardEpic2Max, m_spellCardEpic2, RewardOrigin.Definition));
            }
            
            if (!string.IsNullOrEmpty(m_spellCardId) && m_spellCardIdMax > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(m_spellCardId, Rarity.None, m_spellCardIdMin, m_spellCardIdMax, 1f, RewardOrigin.Definition));
            }

            if (!string.IsNullOrEmpty(m_spellCardId2) && m_spellCardId2Max > 0)
            {
                rewardSpellOptions.Add(new CharacterRewardOption(m_spellCardId2, Rarity.None, m_spellCardId2Min, m_spellCardId2Max, 1f, RewardOrigin.Definition));
            }

            return rewardSpellOptions;
        }

        /// <summary>
        /// Returns a new option only when the requested rarity's event range has a positive max;
        /// otherwise it returns null, including for Rarity.None. collectableId is stored as given,
        /// so an empty one yields an option with HasSpecifiedCharacter false.
        /// </summary>
        public CharacterRewardOption GetEventCharacterRewardOption(string collectableId, Rarity rarity)
        {
            // The rarity match picks the branch, and the max test decides whether that branch
            // returns. For example, rarity Rare with m_eventCardMonsterRareMax 0 returns null even
            // when the common range is positive.
            if (m_eventCardMonsterCommonMax > 0 && rarity == Rarity.Common)
            {
                return new CharacterRewardOption(collectableId, Rarity.Common, m_eventCardMonsterCommonMin, m_eventCardMonsterCommonMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardMonsterRareMax > 0 && rarity == Rarity.Rare)
            {
                return new CharacterRewardOption(collectableId, Rarity.Rare, m_eventCardMonsterRareMin, m_eventCardMonsterRareMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardMonsterEpicMax > 0 && rarity == Rarity.Epic)
            {
                return new CharacterRewardOption(collectableId, Rarity.Epic, m_eventCardMonsterEpicMin, m_eventCardMonsterEpicMax, 1f, RewardOrigin.LTEReward);
            }

            return null;
        }

        /// <summary>
        /// Trap version of GetEventCharacterRewardOption, with the same null cases.
        /// </summary>
        public CharacterRewardOption GetEventTrapRewardOption(string collectableId, Rarity rarity)
        {
            if (m_eventCardTrapCommonMax > 0 && rarity == Rarity.Common)
            {
                return new CharacterRewardOption(collectableId, Rarity.Common, m_eventCardTrapCommonMin, m_eventCardTrapCommonMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardTrapRareMax > 0 && rarity == Rarity.Rare)
            {
                return new CharacterRewardOption(collectableId, Rarity.Rare, m_eventCardTrapRareMin, m_eventCardTrapRareMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardTrapEpicMax > 0 && rarity == Rarity.Epic)
            {
                return new CharacterRewardOption(collectableId, Rarity.Epic, m_eventCardTrapEpicMin, m_eventCardTrapEpicMax, 1f, RewardOrigin.LTEReward);
            }

            return null;
        }

        /// <summary>
        /// Spell-card version of GetEventCharacterRewardOption, with the same null cases.
        /// </summary>
        public CharacterRewardOption GetEventSpellRewardOption(string collectableId, Rarity rarity)
        {
            if (m_eventCardSpellCommonMax > 0 && rarity == Rarity.Common)
            {
                return new CharacterRewardOption(collectableId, Rarity.Common, m_eventCardSpellCommonMin, m_eventCardSpellCommonMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardSpellRareMax > 0 && rarity == Rarity.Rare)
            {
                return new CharacterRewardOption(collectableId, Rarity.Rare, m_eventCardSpellRareMin, m_eventCardSpellRareMax, 1f, RewardOrigin.LTEReward);
            }

            if (m_eventCardSpellEpicMax > 0 && rarity == Rarity.Epic)
            {
                return new CharacterRewardOption(collectableId, Rarity.Epic, m_eventCardSpellEpicMin, m_eventCardSpellEpicMax, 1f, RewardOrigin.LTEReward);
            }

            return null;
        }

        /// <summary>
        /// One reward possibility: either a named collectable (non-empty ID) or a rarity bucket,
        /// together with a duplicate range, a chance and its origin. Its fields are public and
        /// mutable, so any holder can change them after construction.
        /// </summary>
        public class CharacterRewardOption
        {
            public string ID;
            public Rarity Rarity;
            /// <summary>
            /// Filled from quantityMin. The constructor neither orders nor clamps the min/max pair.
            /// </summary>
            public int MinDuplicates;
            public int MaxDuplicates;
            /// <summary>
            /// Copied unchanged. Rarity-slot options carry the configured chance, while fixed-ID
            /// and event options carry 1.
            /// </summary>
            public float Chance;
            public RewardOrigin Origin;

            public CharacterRewardOption(string id, Rarity rarity, int quantityMin, int quantityMax, float chance, RewardOrigin origin)
            {
                ID = id;
                Rarity = rarity;
                MinDuplicates = quantityMin;
                MaxDuplicates = quantityMax;
                Chance = chance;
                Origin = origin;
            }

            /// <summary>
            /// True for any non-null, non-empty ID; a whitespace-only ID still counts as specified.
            /// </summary>
            public bool HasSpecifiedCharacter
            {
                get
                {
                    return !string.IsNullOrEmpty(ID);
                }
            }
        }

        // Enums

        public enum RewardOrigin
        {
            /// <summary>
            /// Assigned to every option built by the three CreateListOf... methods.
            /// </summary>
            Definition,
            /// <summary>
            /// Assigned by the three GetEvent... methods.
            /// </summary>
            LTEReward,
            /// <summary>
            /// Not assigned anywhere in this class.
            /// </summary>
            Appended
        }
    }

using System;
using System.Collections.Generic;
using MelriLor.Core.Storage;

namespace Clicker.Core
{
    /// <summary>
    /// The rooms of every location, built from the generator table: they are bought and levelled
    /// with soft currency, earn it every frame while the game runs and for the time away when it
    /// starts again, and are saved through Profile.
    /// </summary>
    public class CurrencyGeneratorManager : SingletonInstance<CurrencyGeneratorManager>, IDataLoadable, IProfileDelegate, IUpdatable
    {
        private const string SaveKey = "CurrencyGenerators";

        private readonly List<CurrencyGeneratorGroup> m_groups = new List<CurrencyGeneratorGroup>();
        private readonly MultiplierCollection m_valueMultipliers = new MultiplierCollection();
        private readonly MultiplierCollection m_speedMultipliers = new MultiplierCollection();
        private CurrencyGeneratorDatabase m_database;

        /// <summary>
        /// Raised with the room and the number of units bought.
        /// </summary>
        public event Action<CurrencyGenerator, int> OnGeneratorPurchased;

        /// <summary>
        /// Raised with the location's index when its first room is bought.
        /// </summary>
        public event Action<int> OnGeneratorGroupPurchased;

        /// <summary>
        /// Raised with the room, its old and its new rarity when a level change moves its rarity.
        /// </summary>
        public event Action<CurrencyGenerator, CurrencyGeneratorRarity, CurrencyGeneratorRarity> OnRoomRarityChanged;

        public int MaxGeneratorGroups { get { return m_groups.Count; } }
        public int MaxGeneratorsPerGroup { get { return m_database != null ? m_database.GeneratorsPerGroup : 0; } }
        public MultiplierCollection ValueMultipliers { get { return m_valueMultipliers; } }
        public MultiplierCollection SpeedMultipliers { get { return m_speedMultipliers; } }

        /// <summary>
        /// The number of locations bought; the location at this index is the next one to buy.
        /// </summary>
        public int GeneratorGroupsUnlocked
        {
            get
            {
                int count = 0;
                for (int i = 0; i < m_groups.Count; i++)
                {
                    if (m_groups[i].IsPurchased)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// The number of rooms bought in all locations.
        /// </summary>
        public int GeneratorsUnlocked
        {
            get
            {
                int count = 0;
                for (int i = 0; i < m_groups.Count; i++)
                {
                    count += m_groups[i].CountUnlockedGenerators();
                }
                return count;
            }
        }

        public void LoadData(IDataLoader loader)
        {
            loader.Load(CurrencyGeneratorDatabase.ResourcesDataFile, ref m_database);
            m_groups.Clear();
            for (int g = 0; g < m_database.GroupCount; g++)
            {
                var group = new CurrencyGeneratorGroup(g);
                for (int i = 0; i < m_database.GeneratorsPerGroup; i++)
                {
                    var generator = new CurrencyGenerator(group, i, m_database[g * m_database.GeneratorsPerGroup + i], m_database);
                    generator.OnLevelChanged += (oldLevel, newLevel) => RoomLevelChanged(generator, oldLevel, newLevel);
                    group.Generators.Add(generator);
                }
                m_groups.Add(group);
            }
        }

        /// <summary>
        /// Null when groupIndex is not a location.
        /// </summary>
        public CurrencyGeneratorGroup GetCurrencyGeneratorGroup(int groupIndex)
        {
            return groupIndex >= 0 && groupIndex < m_groups.Count ? m_groups[groupIndex] : null;
        }

        /// <summary>
        /// Null when either index is outside the table.
        /// </summary>
        public CurrencyGenerator GetGenerator(int groupIndex, int generatorIndex)
        {
            var group = GetCurrencyGeneratorGroup(groupIndex);
            return group != null ? group.GetGenerator(generatorIndex) : null;
        }

        public bool IsGeneratorOwned(int groupIndex, int generatorIndex)
        {
            var generator = GetGenerator(groupIndex, generatorIndex);
            return generator != null && generator.IsPurchased;
        }

        /// <summary>
        /// Whether amount more units of the room may be bought: its location is bought or is the
        /// next one, and the room before it is bought. Gold is not checked here.
        /// </summary>
        public bool CanPurchaseGenerator(CurrencyGenerator generator, int amount)
        {
            if (amount < 1 || generator.List.Index > GeneratorGroupsUnlocked)
            {
                return false;
            }
            return generator.Index == 0 || generator.List.GetGenerator(generator.Index - 1).IsPurchased;
        }

        /// <summary>
        /// Buys amount units of the room with soft currency; without enough, or when the room may
        /// not be bought yet, nothing is spent and it returns false.
        /// </summary>
        public bool PurchaseGenerator(CurrencyGenerator generator, int amount)
        {
            if (!CanPurchaseGenerator(generator, amount))
            {
                return false;
            }
            var wallet = Profile.Instance.GetWallet(Currency.SoftCurrency);
            if (!wallet.Spend(generator.GetCost(amount), EconomyTracking.Context.None, generator.ID))
            {
                return false;
            }
            bool groupWasPurchased = generator.List.IsPurchased;
            generator.SetCount(generator.Count + amount, true);
            Profile.Instance.QueueSave(this);
            if (OnGeneratorPurchased != null)
            {
                OnGeneratorPurchased(generator, amount);
            }
            if (!groupWasPurchased && OnGeneratorGroupPurchased != null)
            {
                OnGeneratorGroupPurchased(generator.List.Index);
            }
            return true;
        }

        void RoomLevelChanged(CurrencyGenerator generator, CurrencyGeneratorLevelDefinition oldLevel, CurrencyGeneratorLevelDefinition newLevel)
        {
            if (oldLevel.Rarity != newLevel.Rarity && OnRoomRarityChanged != null)
            {
                OnRoomRarityChanged(generator, oldLevel.Rarity, newLevel.Rarity);
            }
        }

        /// <summary>
        /// Soft currency a second of every room now, with the multipliers whose types lie within
        /// types.
        /// </summary>
        public double CalculateTotalMultipliedOutputPerSecond(MultiplierTypes types)
        {
            return CalculateTotalOutputPerSecond(types, DKCTime.UtcNowTimestamp);
        }

        double CalculateTotalOutputPerSecond(MultiplierTypes types, double time)
        {
            double global = m_valueMultipliers.GetMultiplier(types, time) * m_speedMultipliers.GetMultiplier(types, time);
            double total = 0.0;
            for (int g = 0; g < m_groups.Count; g++)
            {
                var generators = m_groups[g].Generators;
                for (int i = 0; i < generators.Count; i++)
                {
                    total += generators[i].CalculateOutputPerSecond(types, time, global);
                }
            }
            return total;
        }

        /// <summary>
        /// The sum of every room's count.
        /// </summary>
        public int CalculateTotalRoomLevel()
        {
            int total = 0;
            ForEachGenerator(generator => total += generator.Count);
            return total;
        }

        /// <summary>
        /// Every room's count, by location, as the game server keeps them.
        /// </summary>
        public void SaveUserState(out int[][] roomLevels)
        {
            roomLevels = new int[m_groups.Count][];
            for (int g = 0; g < m_groups.Count; g++)
            {
                var generators = m_groups[g].Generators;
                roomLevels[g] = new int[generators.Count];
                for (int i = 0; i < generators.Count; i++)
                {
                    roomLevels[g][i] = generators[i].Count;
                }
            }
        }

        /// <summary>
        /// A new game: every room goes back to unbought.
        /// </summary>
        public void OnPrestige()
        {
            ForEachGenerator(generator => generator.SetCount(0, true));
            Profile.Instance.QueueSave(this);
        }

        void ForEachGenerator(Action<CurrencyGenerator> action)
        {
            for (int g = 0; g < m_groups.Count; g++)
            {
                var generators = m_groups[g].Generators;
                for (int i = 0; i < generators.Count; i++)
                {
                    action(generators[i]);
                }
            }
        }

        public void UpdateTime(double deltaTime)
        {
            double now = DKCTime.UtcNowTimestamp;
            RemoveDoneMultipliers(now);
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(CalculateTotalOutputPerSecond(MultiplierTypes.AllOnline, now) * deltaTime);
        }

        /// <summary>
        /// Pays the time away with the offline multipliers, split where a timed multiplier started
        /// or ended within it.
        /// </summary>
        public void AddTime(double deltaTime)
        {
            double now = DKCTime.UtcNowTimestamp;
            double from = now - deltaTime;
            var times = new List<double> { from, now };
            foreach (var multipliers in AllMultipliers())
            {
                multipliers.AddTimesBetween(from, now, times);
            }
            times.Sort();
            double earned = 0.0;
            for (int i = 1; i < times.Count; i++)
            {
                double span = times[i] - times[i - 1];
                earned += CalculateTotalOutputPerSecond(MultiplierTypes.AllOffline, times[i - 1] + span / 2.0) * span;
            }
            RemoveDoneMultipliers(now);
            if (earned > 0.0)
            {
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(earned);
                DKCLog.Log("Rooms earned {0} in {1} seconds away", earned.ToString("0.##"), deltaTime.ToString("0"));
            }
        }

        void RemoveDoneMultipliers(double now)
        {
            foreach (var multipliers in AllMultipliers())
            {
                multipliers.RemoveDone(now);
            }
        }

        IEnumerable<MultiplierCollection> AllMultipliers()
        {
            yield return m_valueMultipliers;
            yield return m_speedMultipliers;
            for (int g = 0; g < m_groups.Count; g++)
            {
                yield return m_groups[g].ValueMultipliers;
                yield return m_groups[g].SpeedMultipliers;
                foreach (var generator in m_groups[g].Generators)
                {
                    yield return generator.ValueMultipliers;
                    yield return generator.SpeedMultipliers;
                }
            }
        }

        public void SaveProfile()
        {
            var data = KeyValueStorage.GrabDictionary(SaveKey);
            data.BulkClear();
            ForEachGenerator(generator => data.BulkSet(generator.ID, generator.Count));
            data.FinishBulk();
        }

        public void LoadProfile()
        {
            DictionaryValue data;
            bool saved = KeyValueStorage.TryGetKeyValue(SaveKey, out data);
            ForEachGenerator(generator => generator.SetCount(saved ? data.Get(generator.ID, 0) : 0, false));
        }

        public void PostLoadProfile()
        {
        }
    }
}

using System.Collections.Generic;

namespace Clicker.Core
{
    /// <summary>
    /// The timed multipliers on one generator, one group or all of them.
    /// </summary>
    public class MultiplierCollection
    {
        private readonly List<CurrencyGeneratorMultiplier> m_timedMultipliers = new List<CurrencyGeneratorMultiplier>();

        public List<CurrencyGeneratorMultiplier> TimedMultipliers { get { return m_timedMultipliers; } }

        /// <summary>
        /// The product, at time, of every multiplier whose type lies wholly within types: a
        /// Spell | OnlyOnline multiplier counts for AllOnline but not for AllOffline.
        /// </summary>
        public double GetMultiplier(MultiplierTypes types, double time)
        {
            double total = 1.0;
            for (int i = 0; i < m_timedMultipliers.Count; i++)
            {
                var multiplier = m_timedMultipliers[i];
                if ((multiplier.Type & types) == multiplier.Type)
                {
                    total *= multiplier.GetValue(time);
                }
            }
            return total;
        }

        /// <summary>
        /// Drops the multipliers that have ended by time.
        /// </summary>
        public void RemoveDone(double time)
        {
            m_timedMultipliers.RemoveAll(multiplier => multiplier.IsDone(time));
        }

        /// <summary>
        /// Adds the start and end times that fall after from and before to, where the output
        /// changes.
        /// </summary>
        public void AddTimesBetween(double from, double to, List<double> times)
        {
            for (int i = 0; i < m_timedMultipliers.Count; i++)
            {
                var multiplier = m_timedMultipliers[i];
                if (multiplier.StartTime > from && multiplier.StartTime < to)
                {
                    times.Add(multiplier.StartTime);
                }
                if (multiplier.EndTime > from && multiplier.EndTime < to)
                {
                    times.Add(multiplier.EndTime);
                }
            }
        }
    }
}

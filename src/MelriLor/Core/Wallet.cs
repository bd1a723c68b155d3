using System;

namespace MelriLor.Core
{
    /// <summary>
    /// An amount of one currency: added to, set, and spent only when it can be afforded.
    /// </summary>
    public class Wallet
    {
        private double m_value;

        /// <summary>
        /// Raised with the change after every Add, Set or Spend.
        /// </summary>
        public event Action<double> OnCurrencyAdded;

        public double Value
        {
            get { return m_value; }
        }

        public bool CanAfford(double cost)
        {
            return m_value >= cost;
        }

        public virtual void Add(double amount)
        {
            m_value += amount;
            OnCurrencyAdded?.Invoke(amount);
        }

        public void Set(double value)
        {
            double delta = value - m_value;
            m_value = value;
            OnCurrencyAdded?.Invoke(delta);
        }

        /// <summary>
        /// Takes cost out and returns true; without enough, nothing is taken and it returns false.
        /// </summary>
        public virtual bool Spend(double cost)
        {
            if (!CanAfford(cost))
            {
                return false;
            }
            Add(-cost);
            return true;
        }
    }
}

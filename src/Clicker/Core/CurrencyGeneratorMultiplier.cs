namespace Clicker.Core
{
    /// <summary>
    /// A multiplier of a given type that holds its value from StartTime until EndTime (timestamps in
    /// seconds); outside that time it multiplies by 1.
    /// </summary>
    public class CurrencyGeneratorMultiplier
    {
        private readonly double m_value;
        private readonly double m_startTime;
        private readonly double m_endTime;
        private readonly MultiplierTypes m_type;

        public CurrencyGeneratorMultiplier(double value, double startTime, double endTime, MultiplierTypes type)
        {
            m_value = value;
            m_startTime = startTime;
            m_endTime = endTime;
            m_type = type;
        }

        public double StartTime { get { return m_startTime; } }
        public double EndTime { get { return m_endTime; } }
        public MultiplierTypes Type { get { return m_type; } }

        public double GetValue(double time)
        {
            return time >= m_startTime && time < m_endTime ? m_value : 1.0;
        }

        public bool IsDone(double time)
        {
            return time >= m_endTime;
        }
    }
}

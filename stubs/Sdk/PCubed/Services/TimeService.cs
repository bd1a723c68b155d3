// Part of the PCubed backend client stand-in: the backend's clock, as last told by the backend and
// run on by the local clock since.
using System;

namespace MelriLor.PCubed.Services
{
    public class TimeService
    {
        public enum Reliability
        {
            TimeUnreliable,
            TimeReliable
        }

        private DateTime m_serverTimeAtSync;
        private DateTime m_localTimeAtSync;

        public Reliability ServerTimeReliability { get; private set; }

        public DateTime ComputedCurrentServerTime
        {
            get
            {
                return ServerTimeReliability == Reliability.TimeReliable ? m_serverTimeAtSync + (DateTime.UtcNow - m_localTimeAtSync) : DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Seconds since the Unix epoch.
        /// </summary>
        public long ComputedCurrentServerTimeRaw
        {
            get { return (long)(ComputedCurrentServerTime - Helpers.EpochTimeStamp).TotalSeconds; }
        }

        internal void SetServerTime(double epochSeconds)
        {
            m_serverTimeAtSync = Helpers.EpochTimeStamp.AddSeconds(epochSeconds);
            m_localTimeAtSync = DateTime.UtcNow;
            ServerTimeReliability = Reliability.TimeReliable;
        }
    }
}
